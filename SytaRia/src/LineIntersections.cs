using System.Numerics;
using SytaRia.Model.Outputs;

/// <summary>
/// Geometry on LinearFunction lines, which are infinite through their two points.
/// </summary>
internal static class LineIntersections
{
    /// <summary>
    /// Crossing of the two lines; null when they are parallel.
    /// </summary>
    public static Vector2? Intersect(LinearFunction a, LinearFunction b)
    {
        var det = a.CoefficientA * b.CoefficientB - b.CoefficientA * a.CoefficientB;
        var scale = MathF.Sqrt((a.CoefficientA * a.CoefficientA + a.CoefficientB * a.CoefficientB) * (b.CoefficientA * b.CoefficientA + b.CoefficientB * b.CoefficientB));
        if (MathF.Abs(det) <= 1e-6f * scale) return null;
        return new Vector2(a.CoefficientB * b.CoefficientC - b.CoefficientB * a.CoefficientC, b.CoefficientA * a.CoefficientC - a.CoefficientA * b.CoefficientC) / det;
    }

    static float Distance(Vector2 p, LinearFunction line) =>
        MathF.Abs(line.CoefficientA * p.X + line.CoefficientB * p.Y + line.CoefficientC) / MathF.Sqrt(line.CoefficientA * line.CoefficientA + line.CoefficientB * line.CoefficientB);

    public static bool AreSameLine(LinearFunction a, LinearFunction b) => Intersect(a, b) == null && Distance((b.StartPoint + b.EndPoint) / 2, a) < 1e-4f;

    /// <summary>
    /// True when p lies on the line between its two points; exclusive leaves out the points
    /// themselves.
    /// </summary>
    public static bool IsOnLine(Vector2 p, LinearFunction line, bool exclusive)
    {
        var t = SegmentGeometry.LineParameter(p, line.StartPoint, line.EndPoint);
        var margin = exclusive ? 1e-4f : -1e-4f;
        return Distance(p, line) < 1e-3f && t > margin && t < 1 - margin;
    }

    /// <summary>
    /// One line for several nearly equal ones: the mean direction through the mean midpoint,
    /// spanning all their points. It runs the way the first line runs.
    /// </summary>
    public static LinearFunction FindCenterFunction(List<LinearFunction> lines)
    {
        var first = lines[0].EndPoint - lines[0].StartPoint;
        var direction = Vector2.Normalize(lines.Aggregate(Vector2.Zero, (sum, l) => sum + Vector2.Normalize(l.EndPoint - l.StartPoint).OrientLike(first)));
        var middle = lines.Select(l => (l.StartPoint + l.EndPoint) / 2).Centroid2D();
        var along = lines.SelectMany(l => new[] { l.StartPoint, l.EndPoint }).Select(p => Vector2.Dot(p - middle, direction)).ToList();
        return new LinearFunction(middle + direction * along.Min(), middle + direction * along.Max());
    }

    public static float ShortestDistance(LinearFunction a, LinearFunction b) =>
        (Distance((b.StartPoint + b.EndPoint) / 2, a) + Distance((a.StartPoint + a.EndPoint) / 2, b)) / 2;

    public static LinearFunction Mirror(LinearFunction line) => new(line.EndPoint, line.StartPoint);

    /// <summary>
    /// The line through the midpoint along UnitDirection, square to the given line.
    /// </summary>
    public static LinearFunction NormalLine(LinearFunction line)
    {
        var middle = (line.StartPoint + line.EndPoint) / 2;
        return new LinearFunction(middle, middle + line.UnitDirection);
    }

    /// <summary>
    /// Reverses line when it runs against reference.
    /// </summary>
    public static void OrientAlong(LinearFunction line, LinearFunction reference)
    {
        if (Vector2.Dot(line.EndPoint - line.StartPoint, reference.EndPoint - reference.StartPoint) < 0) line.Reverse();
    }

    public static Vector2 ProjectOnto(Vector2 p, LinearFunction line) =>
        Vector2.Lerp(line.StartPoint, line.EndPoint, SegmentGeometry.LineParameter(p, line.StartPoint, line.EndPoint));

    /// <summary>
    /// An edge between the line's points; without a normal it takes UnitDirection, so a flipped line
    /// gives the other side.
    /// </summary>
    public static Edge ToEdge(LinearFunction line, Edge.EdgeType type, Vector3? normal) =>
        new(line.StartPoint, line.EndPoint, type) { EdgeNormal = normal ?? line.UnitDirection.ToVector3() };
}
