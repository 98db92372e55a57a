/*
 * Moves one segment of a linked chain, where each segment is bounded by two ControlPoint objects
 * and carries a movement direction, Mirror constraints and child segments. Translate shifts both
 * ends along the direction. MoveAndClamp shifts them too, then replaces each end with the point
 * SegmentGeometry.LineIntersectionPoint finds against the neighbouring segment, when it finds one.
 * Both methods update every constraint only after the ends are final.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

internal class LinkedSegment
{
    private ControlPoint _start;
    private ControlPoint _end;
    private Vector2 _direction;
    private List<Mirror> _constraints;
    private List<LinkedSegment> _children;
    private LinkedSegment _previous;
    private LinkedSegment _next;

    public ControlPoint Start
    {
        get => _start;
        set => _start = value;
    }

    public ControlPoint End
    {
        get => _end;
        set => _end = value;
    }

    public Vector2 Direction
    {
        get => _direction;
        set => _direction = value;
    }

    public List<Mirror> Constraints
    {
        get => _constraints;
        set => _constraints = value;
    }

    public List<LinkedSegment> Children
    {
        get => _children;
        set => _children = value;
    }

    public LinkedSegment Previous
    {
        get => _previous;
        set => _previous = value;
    }

    public LinkedSegment Next
    {
        get => _next;
        set => _next = value;
    }

    public LinkedSegment(ControlPoint start, ControlPoint end, Vector2 direction)
    {
        Start = start;
        End = end;
        Direction = direction;
        Constraints = new List<Mirror>();
        Children = new List<LinkedSegment>();
    }

    public void Reset()
    {
        // Sets each end's Position from that point's Direction value, which discards the current
        // Position.
        Start.Position = Start.Direction;
        End.Position = End.Direction;
    }

    public void Translate(float factor)
    {
        // Direction is normalized, so factor is the distance moved; a zero Direction normalizes to
        // NaN.
        Vector2 additional = (Vector2.Normalize(Direction) * factor);
        Start.Position += additional;
        End.Position += additional;
        foreach (Mirror c in Constraints)
        {
            c.UpdateStartFromRay(Start, End);
        }
    }

    // Takes a vertex move it down the vector provided by the factor then fixes the values so they're still on the line
    public void MoveAndClamp(float factor)
    {
        //Move the vertices by the factor
        Vector2 additional = (Vector2.Normalize(Direction) * factor);

        //Store the new vertices
        Vector2 v0 = Start.Position + additional;
        Vector2 v1 = End.Position + additional;
        
        
        //Get the previous and next lines of the current edge
        if (Previous != null)
        {
            // The moved line is passed as v0 with direction v1 - v0, together with the previous
            // segment's start and direction; with no result, the start simply takes v0.
            Vector2? resultP0 =
                SegmentGeometry.LineIntersectionPoint(Previous.Start.Position, (Previous.End.Position - Previous.Start.Position), v0, (v1 - v0));
            if (resultP0.HasValue)
            {
                Start.Position = resultP0.Value;
            } else
            {
                Start.Position = v0;
            }
        } else
        {
            Start.Position = v0;
        }
        
        if (Next != null)
        {
            // For the end, the moved line is given from v1 toward v0; with no result, the end
            // takes v1. The neighbouring segments' own points are not moved.
            Vector2? resultP1 =
                SegmentGeometry.LineIntersectionPoint(Next.Start.Position, (Next.End.Position - Next.Start.Position), v1, v0 - v1);
            if (resultP1.HasValue)
            {
                End.Position = resultP1.Value;
            } else
            {
                End.Position = v1;
            }
        }
        else 
        {
            End.Position = v1;
        }

        foreach (Mirror c in Constraints)
        {
            c.UpdateStartFromRay(Start, End);
        }
    }

    internal float ComputeAngle(Func<ControlPoint, Vector2> degreeVector)
    {
        Vector2 first = degreeVector(Start);
        Vector2 second = degreeVector(End) - first;
        // Atan2 returns radians in (-π, π]; for example, ends mapped to (0,0) and (0,1) give π/2.
        return MathF.Atan2(second.Y, second.X);
    }
}
