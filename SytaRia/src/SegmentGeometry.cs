using System.Numerics;

/// <summary>
/// Lines and segments given by points and direction vectors.
/// </summary>
internal static class SegmentGeometry
{
    public static float Cross(Vector2 a, Vector2 b) => a.X * b.Y - a.Y * b.X;

    /// <summary>
    /// Crossing of the line through p along r with the line through q along s; null when parallel.
    /// </summary>
    public static Vector2? LineIntersectionPoint(Vector2 p, Vector2 r, Vector2 q, Vector2 s)
    {
        var d = Cross(r, s);
        return MathF.Abs(d) < 1e-9f ? null : p + r * (Cross(q - p, s) / d);
    }

    /// <summary>
    /// Where p falls along a to b: 0 at a, 1 at b.
    /// </summary>
    public static float LineParameter(Vector2 p, Vector2 a, Vector2 b) => Vector2.Dot(p - a, b - a) / (b - a).LengthSquared();

    /// <summary>
    /// The parameters along both segments and the crossing of their lines; no crossing when parallel.
    /// </summary>
    public static (float, float, Vector2?) SegmentIntersection(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
    {
        Vector2 r = a2 - a1, s = b2 - b1;
        var d = Cross(r, s);
        if (d == 0) return (float.NaN, float.NaN, null);
        var t = Cross(b1 - a1, s) / d;
        return (t, Cross(b1 - a1, r) / d, a1 + r * t);
    }

    public static bool SegmentsIntersect(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
    {
        var (t, u, p) = SegmentIntersection(a1, a2, b1, b2);
        return p.HasValue && t >= 0 && t <= 1 && u >= 0 && u <= 1;
    }
}
