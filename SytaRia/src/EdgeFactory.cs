using System.Numerics;

/// <summary>
/// Node helpers for resolving features along a room outline.
/// </summary>
internal static class EdgeFactory
{
    /// <summary>
    /// True when the two nodes lie within threshold of each other.
    /// </summary>
    public static bool AreNear(ISegmentGroup a, ISegmentGroup b, float threshold) => Vector2.Distance(a.Position, b.Position) <= threshold;

    /// <summary>
    /// One position for two nodes that stand for the same place.
    /// </summary>
    public static Vector2 Midpoint(ISegmentGroup a, ISegmentGroup b) => (a.Position + b.Position) / 2;

    /// <summary>
    /// How far along the outline each node lies, measured from vertex startIndex (default 0) to the
    /// nearest outline point of the node. The outline closes on itself unless closed is false.
    /// </summary>
    public static Dictionary<ISegmentGroup, float> PositionsAlongOutline(List<ISegmentGroup> points, List<Vector2> outline, int? startIndex, bool? closed)
    {
        var ring = Enumerable.Range(0, outline.Count).Select(i => outline.WrapItem(i + (startIndex ?? 0))).ToList();
        if (closed ?? true) ring.Add(ring[0]);
        var result = new Dictionary<ISegmentGroup, float>();
        foreach (var point in points)
        {
            float run = 0, best = float.MaxValue, at = 0;
            for (var i = 1; i < ring.Count; i++)
            {
                var t = Math.Clamp(SegmentGeometry.LineParameter(point.Position, ring[i - 1], ring[i]), 0, 1);
                var distance = Vector2.Distance(point.Position, Vector2.Lerp(ring[i - 1], ring[i], t));
                var length = Vector2.Distance(ring[i - 1], ring[i]);
                if (distance < best) (best, at) = (distance, run + t * length);
                run += length;
            }
            result[point] = at;
        }
        return result;
    }

    /// <summary>
    /// True when every node of the feature lies between the two junctions along the outline; a span
    /// whose end lies before its start runs on through the outline's start.
    /// </summary>
    public static bool LiesBetween(PlanEdge feature, Dictionary<ISegmentGroup, float> positions, Junction start, Junction end)
    {
        float from = positions[start] - 1e-4f, to = positions[end] + 1e-4f;
        return feature.Nodes.All(n => positions.TryGetValue(n, out var p) && (from <= to ? p >= from && p <= to : p >= from || p <= to));
    }

    /// <summary>
    /// The section both nodes lie on, else the first node's own.
    /// </summary>
    public static FloorSection MakeFromNodes(ISegmentGroup a, ISegmentGroup b) => a.Segments.Intersect(b.Segments).FirstOrDefault() ?? a.Segments[0];
}
