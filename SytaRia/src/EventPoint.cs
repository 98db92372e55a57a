using System.Numerics;

/// <summary>
/// A sweep event at a location with the segments that start, end or cross there.
/// </summary>
internal class EventPoint
{
    public Vector2 Location;
    public bool IsAt(Vector2 p)
    {
        // Squared distance under 1e-10, roughly 1e-5 apart, counts as the same point.
        var distance = (Location - p).LengthSquared();
        return distance < 1e-10f; // epsilon-ish
    }
    
    // Adjacent elements in the tree.
    public List<LineSegment2> Intersections = [];

    // Elements that have p as an end point.
    public List<LineSegment2> SegmentsEndingHere = [];

    // Elements that have p as a start point.
    public List<LineSegment2> SegmentsStartingHere = [];
}
