/*
 * Models a mirror as a line from StartPoint to EndPoint, linked to laser segments.
 * GetDistanceToIntercept measures where the Next segment's line meets it. LaserOptimizerContext
 * compares that distance with Offset and weights the difference by Scale. UpdateStartFromRay can
 * move StartPoint to where a ray through two control points crosses the mirror line.
 */
using System;
using System.IO;
using System.Numerics;

class Mirror
{
    private System.Numerics.Vector2 _startPoint;
    
    private System.Numerics.Vector2 _endPoint;
    
    private float _offset;
    
    private float _scale;
    
    private bool _isFixed;
    
    private LinkedSegment _pointMath;
    
    private LinkedSegment _next;

    public System.Numerics.Vector2 StartPoint
    {
        get => _startPoint;
        set => _startPoint = value;
    }

    public System.Numerics.Vector2 EndPoint
    {
        get => _endPoint;
        set => _endPoint = value;
    }
    
    public float Offset
    {
        get => _offset;
        set => _offset = value;
    }

    public float Scale
    {
        get => _scale;
        set => _scale = value;
    }

    public bool IsFixed
    {
        get => _isFixed;
        set => _isFixed = value;
    }

    public LinkedSegment PointMath
    {
        get => _pointMath;
        set => _pointMath = value;
    }

    public LinkedSegment Next
    {
        get => _next;
        set => _next = value;
    }

    public Mirror() { }

    public Mirror(float p0x, float p0y, float p1x, float p1y, float offset, float scale, bool isFixed, LinkedSegment pointMath, LinkedSegment next)
    {
        StartPoint = new Vector2(p0x, p0y);
        EndPoint = new Vector2(p1x, p1y);
        Offset = offset;
        Scale = scale;
        IsFixed = isFixed;
        PointMath = pointMath;
        Next = next;
    }

    /// <summary>
    /// The ray starts at v1 and points toward v0. If LineIntersectionPoint returns no value,
    /// StartPoint stays where it was.
    /// </summary>
    public void UpdateStartFromRay(ControlPoint v1, ControlPoint v0)
    {
        var temp = SegmentGeometry.LineIntersectionPoint(v1.Position, v0.Position - v1.Position, StartPoint, EndPoint - StartPoint);
        if (temp.HasValue)
        {
            // Moving StartPoint changes the direction EndPoint - StartPoint, and later intercept
            // distances are measured from the new StartPoint.
            StartPoint = temp.Value;
        }
    }

    /// <summary>
    /// Distance along the mirror from StartPoint to where the Next segment's line crosses it.
    /// </summary>
    public float GetDistanceToIntercept()
    {
        // Next must be set before LaserOptimizerContext.Evaluate calls this, or it throws.
        if (Next == null)
        {
            throw new NullReferenceException("Wall2 cannot be null here");
        }

        var temp = SegmentGeometry.LineIntersectionPoint(StartPoint, EndPoint - StartPoint, Next.Start.Position, Next.End.Position - Next.Start.Position);
        if (!temp.HasValue)
        {
            throw new InvalidDataException("Intercept could be calculated");
        }

        // Length is unsigned, so an intercept behind StartPoint gives the same value as one the
        // same distance ahead; an intercept at StartPoint + (3,4) gives 5.
        return (temp.Value - StartPoint).Length();
    }
}
