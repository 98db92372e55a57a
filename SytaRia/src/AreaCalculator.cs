using System.Numerics;
using SytaRia.Model.Outputs;

/// <summary>
/// Polygon areas by the shoelace formula; a ring closes on its own.
/// </summary>
internal static class AreaCalculator
{
    /// <summary>
    /// Area inside the outline, or inside the room's own outline when none is given.
    /// </summary>
    public static float RoomArea(Room room, List<Vector2> outline) => MathF.Abs(SignedArea(outline ?? room.Outline ?? []));

    /// <summary>
    /// Positive for an anticlockwise ring, negative for a clockwise one.
    /// </summary>
    public static float SignedArea(IList<Vector2> ring)
    {
        var sum = 0f;
        for (var i = 0; i < ring.Count; i++) sum += SegmentGeometry.Cross(ring[i], ring[(i + 1) % ring.Count]);
        return sum / 2;
    }
}
