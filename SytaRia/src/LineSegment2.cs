/*
 * Holds a 2D segment whose Endpoints are sorted left to right and then bottom to top, the same
 * order EventPointComparer uses, so Endpoints[0] is the endpoint the sweep meets first.
 * OriginalStart and OriginalEnd keep the direction the caller gave. The ==, !=, Equals and
 * IsSameAs members look only at Id.
 */
using System.Numerics;

internal struct LineSegment2
{
    public Vector2[] Endpoints;
    public Vector2 OriginalStart;
    public Vector2 OriginalEnd;
    public int Id;
    public int Layer;
    public LineSegment2(Vector2 start, Vector2 end, int edgeIndex, int index)
    {
        // Start (3,1) with end (1,5) gives Endpoints (1,5),(3,1); a vertical start (2,4) with end
        // (2,0) gives (2,0),(2,4).
        Endpoints = new Vector2[2];
        // Order by X, then by Y if X values are identical.
        if (start.X < end.X)
        {
            Endpoints[0] = start;
            Endpoints[1] = end;
        }
        else if (start.X == end.X)
        {
            if (start.Y < end.Y)
            {
                Endpoints[0] = start;
                Endpoints[1] = end;
            }
            else
            {
                Endpoints[0] = end;
                Endpoints[1] = start;
            }
        }
        else
        {
            Endpoints[0] = end;
            Endpoints[1] = start;
        }

        // Id comes from index and Layer from edgeIndex, so swapping the two arguments changes
        // which segments count as equal.
        Id = index;
        Layer = edgeIndex;
        OriginalStart = start;
        OriginalEnd = end;
    }
    
    public static bool operator ==(LineSegment2 left, LineSegment2 right)
    {
        return left.Id == right.Id;
    }
    
    public static bool operator !=(LineSegment2 left, LineSegment2 right)
    {
        return !(left.Id == right.Id);
    }
    
    /// <summary>
    /// Returns null when the Ids differ by less than 2, which includes the same Id: Ids 4 and 5 are
    /// skipped, while 4 and 6 are tested. Otherwise the sorted endpoints go to IntersectPoints.
    /// </summary>
    public Vector2? Intersect(LineSegment2 other)
    {
        // Consecutive lines will always "intersect" at their joining point because they are adjacent.

        if (Math.Abs(Id - other.Id) < 2)
        {
            return null;
        }
    
        return IntersectPoints(Endpoints[0], Endpoints[1], other.Endpoints[0], other.Endpoints[1]);
    }

    /// <summary>
    /// Returns null unless SegmentGeometry.SegmentsIntersect accepts the pair; otherwise returns
    /// the third item of SegmentIntersection's result.
    /// </summary>
    public static Vector2? IntersectPoints(Vector2 l1p1, Vector2 l1p2, Vector2 l2p1, Vector2 l2p2)
    {
        if (!SegmentGeometry.SegmentsIntersect(l1p1, l1p2, l2p1, l2p2))
        {
            return null;
        }
        
        return SegmentGeometry.SegmentIntersection(
            l1p1, l1p2, l2p1, l2p2).Item3;
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        // Any other type is unequal, and endpoints and Layer are ignored, so List.Contains and
        // Remove find a segment by its Id alone.
        if (obj is not LineSegment2 other) return false;
        {
            return Id == other.Id;
        }
    }

    /// <summary>
    /// A null argument never counts as the same segment.
    /// </summary>
    public bool IsSameAs(LineSegment2? other)
    {
        if (other == null)
        {
            return false;
        }

        return Id == other.Value.Id;
    }

    public override int GetHashCode()
    {
        return Id ^ Layer ^ Endpoints[0].GetHashCode() ^ Endpoints[1].GetHashCode();
    }

    public override string ToString()
    {
        return $"LS{Id}:{Endpoints[0]}-{Endpoints[1]}";
    }
}
