using System.Numerics;
using SytaRia.Model;
using SytaRia.Model.Core;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SytaRia.Settings;

/// <summary>
/// Edge helpers shared by the layer builder, the tools and the floor-plan steps: ids, lines,
/// directions, sides, walking direction and in-place moves.
/// </summary>
internal static class EdgeConverter
{
    /// <summary>
    /// Side of an edge's walking direction its normal lies on. Walking anticlockwise, a left normal
    /// faces into the room, which makes the edge convex.
    /// </summary>
    internal enum EdgeSide { Left, Right, Convex = Left, Concave = Right }

    /// <summary>
    /// Edges and core edges draw from one counter, so a wall that takes a layer entry's id never
    /// meets another wall with it.
    /// </summary>
    public static int NextEdgeId() => ++CoreEdge.NextId;

    public static void CleanseEdges() => EdgePool.TrimPool();

    public static void Assert(List<CoreEdge> entries)
    {
        if (entries == null || entries.Count == 0) throw new InvalidOperationException("The layer has no entries");
    }

    /// <summary>
    /// A layer with walls is locked to walls, and it is closed when every entry is a wall.
    /// </summary>
    public static (bool, bool) EvaluateLayerFlags(List<CoreEdge> entries)
    {
        var walls = entries.Count(e => e.EdgeKind == Edge.EdgeType.Wall);
        return (walls > 0, walls > 0 && walls == entries.Count);
    }

    public static bool EvaluateHiddenFlag(List<CoreEdge> entries) => entries.Any(e => e.EdgeKind == Edge.EdgeType.Hidden);

    /// <summary>
    /// The output edge of a non-wall layer entry, with its 2D points taken from the 3D ones.
    /// </summary>
    public static Edge CreateEdge(Measurement measurement, MeasurementLayer layer, CoreEdge entry)
    {
        var edge = new Edge { Measurement = measurement, Layer = layer, WallFeature = entry.WallFeature };
        edge.LoadFrom(entry);
        edge.StartXy = edge.StartXyz?.ToVector2();
        edge.EndXy = edge.EndXyz.ToVector2();
        edge.CurvePoints_XY = edge.CurvePoints_XYZ?.Select(p => p.ToVector2()).ToArray();
        return edge;
    }

    /// <summary>
    /// A wall sitting on its centre, with no length yet; the wall-path tools give it its ends.
    /// </summary>
    public static Edge CreateEdgeBoilerplates(int id, Vector3 centre, Vector3 normal) => new()
    {
        Id = id, Type = Edge.EdgeType.Wall, StartXyz = centre, EndXyz = centre, StartXy = centre.ToVector2(), EndXy = centre.ToVector2(), EdgeNormal = normal,
    };

    /// <summary>
    /// The point's requested feature when it outranks the current one, else the current one.
    /// </summary>
    public static FeatureType PickHighestPriorityType(FeatureType current, CorePoint point)
    {
        if (point.RequestedWallType is not { } requested) return current;
        var candidate = requested.ToWallFeatureType();
        var priorities = FloorPlanSettings.FeatureTypePriorities;
        return priorities[candidate] < priorities[current] ? candidate : current;
    }

    /// <summary>
    /// A flat copy of the wall for export: z dropped from its ends and normal.
    /// </summary>
    public static Edge ApplyIfcVector(Edge edge) => new(edge.Id, GetStart(edge).ToVector2(), edge.EndXy, edge.Type)
    {
        EdgeNormal = edge.EdgeNormal.FlattenZ(), WallFeature = edge.WallFeature,
    };

    /// <summary>
    /// The start, or the previous edge's end when there is none, or the edge's own end.
    /// </summary>
    public static Vector3 GetStart(Edge edge) => edge.StartXyz ?? edge.Previous?.EndXyz ?? edge.EndXyz;

    public static Vector3 Centroid(Edge edge) => (GetStart(edge) + edge.EndXyz) / 2;

    public static Vector2 ToDirection2D(Edge edge) => edge.EndXy - (edge.StartXy ?? GetStart(edge).ToVector2());

    public static LinearFunction ToLine(Edge edge) => new(edge.StartXy ?? GetStart(edge).ToVector2(), edge.EndXy);

    /// <summary>
    /// The wall surface the samples were taken on: through their centre, square to the normal.
    /// </summary>
    public static LinearFunction VecFromSurfaceSample(Edge edge) =>
        new(edge.SourcePoints is { Count: > 0 } points ? points.Select(p => p.XYZ.ToVector2()).Centroid2D() : edge.EndXy, edge.EdgeNormal);

    public static EdgeSide GetSide(Edge edge) =>
        SegmentGeometry.Cross(ToDirection2D(edge), edge.EdgeNormal.ToVector2()) > 0 ? EdgeSide.Left : EdgeSide.Right;

    /// <summary>
    /// Sets the normal square to the edge, on the side the old normal faced.
    /// </summary>
    public static void CalcEdgeNormal(Edge edge)
    {
        var d = ToDirection2D(edge);
        edge.EdgeNormal = Vector2.Normalize(new Vector2(-d.Y, d.X)).OrientLike(edge.EdgeNormal.ToVector2()).ToVector3();
    }

    /// <summary>
    /// Turn in radians, within (-π, π], from the first edge's normal to the second's.
    /// </summary>
    public static float RelativeYaw(Edge from, Edge to) => VectorExtensions.AngleBetweenXY(from.EdgeNormal, to.EdgeNormal);

    public static float ShortestDistanceToP1(Edge edge, Vector3 point)
    {
        var start = GetStart(edge);
        var d = edge.EndXyz - start;
        return d == Vector3.Zero ? (point - start).Length() : Vector3.Cross(point - start, d).Length() / d.Length();
    }

    public static Vector2 PointAtOffsetFromStart(Edge edge, float distance) => (edge.StartXy ?? GetStart(edge).ToVector2()) + ToDirection2D(edge).Normalized2D() * distance;

    public static Vector2 PointAtOffsetFromEnd(Edge edge, float distance) => edge.EndXy - ToDirection2D(edge).Normalized2D() * distance;

    /// <summary>
    /// Positive area of the walked outline (each edge's start, then the last end) is anticlockwise;
    /// no area gives None.
    /// </summary>
    public static MeasurementDirection GetMeasurementDirection(List<Edge> edges)
    {
        var area = AreaCalculator.SignedArea(edges.Select(e => e.StartXy ?? GetStart(e).ToVector2()).Append(edges.LastOrDefault()?.EndXy ?? default).ToList());
        if (MathF.Abs(area) < 1e-6f) return MeasurementDirection.None;
        return area > 0 ? MeasurementDirection.AntiClockwise : MeasurementDirection.Clockwise;
    }

    public static MeasurementDirection GetOpposite(this MeasurementDirection direction) => direction switch
    {
        MeasurementDirection.Clockwise => MeasurementDirection.AntiClockwise,
        MeasurementDirection.AntiClockwise => MeasurementDirection.Clockwise,
        _ => direction,
    };

    /// <summary>
    /// True when the last edge ends where the first starts.
    /// </summary>
    public static bool IsMeasurementClosed(List<Edge> edges) =>
        edges.Count > 0 && (edges[0].StartXy ?? GetStart(edges[0]).ToVector2()).ApproximatelyEquals2D(edges[^1].EndXy, 0.001f);

    /// <summary>
    /// Links the edges in list order as an open chain.
    /// </summary>
    public static void LinkEdges(List<Edge> edges)
    {
        for (var i = 0; i < edges.Count; i++)
        {
            edges[i].Previous = i > 0 ? edges[i - 1] : null;
            edges[i].Next = i < edges.Count - 1 ? edges[i + 1] : null;
        }
    }

    /// <summary>
    /// Joins each straight edge with the next when it carries on in the same direction with the same
    /// type and feature; the joined edge keeps both sets of samples.
    /// </summary>
    public static void CollapseColinearEdges(List<Edge> edges)
    {
        for (var i = edges.Count - 1; i > 0; i--)
        {
            Edge a = edges[i - 1], b = edges[i];
            if (a.Type != b.Type || Edge.IsCurved(a.Type) || a.WallFeature != b.WallFeature || b.StartXy is not { } bStart || !a.EndXy.ApproximatelyEquals2D(bStart, 0.001f)) continue;
            Vector2 da = ToDirection2D(a).Normalized2D(), db = ToDirection2D(b).Normalized2D();
            if (!(MathF.Abs(SegmentGeometry.Cross(da, db)) < 1e-3f && Vector2.Dot(da, db) > 0)) continue;
            (a.EndXy, a.EndXyz, a.Next) = (b.EndXy, b.EndXyz, b.Next);
            if (b.Next != null) b.Next.Previous = a;
            if (b.SourcePoints != null) (a.SourcePoints ??= []).AddRange(b.SourcePoints);
            edges.RemoveAt(i);
        }
    }

    /// <summary>
    /// The run at the start of an overlapping walk, and the run at its end that covers it again.
    /// </summary>
    public static List<Edge> ForwardEdges(List<Edge> edges) => [edges[0]];

    public static List<Edge> BackwardEdges(List<Edge> edges) => [edges[^1]];

    public static Edge TerminalEdge(List<Edge> run, bool last) => last ? run[^1] : run[0];

    /// <summary>
    /// Turns the edge, its curve and sample points and its normal by rotation about origin.
    /// </summary>
    public static void RotateEdge(Edge edge, Vector2 origin, Quaternion rotation)
    {
        edge.StartXyz = edge.StartXyz?.RotateAroundPoint3D(origin, rotation);
        edge.StartXy = edge.StartXy?.RotateAroundPoint2D(origin, rotation);
        edge.EndXyz = edge.EndXyz.RotateAroundPoint3D(origin, rotation);
        edge.EndXy = edge.EndXy.RotateAroundPoint2D(origin, rotation);
        edge.EdgeNormal = edge.EdgeNormal.RotateBy(rotation);
        edge.CurvePoints_XYZ = edge.CurvePoints_XYZ?.Select(p => p.RotateAroundPoint3D(origin, rotation)).ToArray();
        edge.CurvePoints_XY = edge.CurvePoints_XY?.Select(p => p.RotateAroundPoint2D(origin, rotation)).ToArray();
        for (var i = 0; i < edge.SourcePoints?.Count; i++) edge.SourcePoints[i] = edge.SourcePoints[i].Rotate(origin, rotation);
    }

    public static void TranslateEdge(Edge edge, Vector3 translation)
    {
        var flat = translation.ToVector2();
        edge.StartXyz += translation;
        edge.StartXy += flat;
        edge.EndXyz += translation;
        edge.EndXy += flat;
        edge.CurvePoints_XYZ = edge.CurvePoints_XYZ?.Select(p => p + translation).ToArray();
        edge.CurvePoints_XY = edge.CurvePoints_XY?.Select(p => p + flat).ToArray();
        for (var i = 0; i < edge.SourcePoints?.Count; i++)
        {
            var point = edge.SourcePoints[i];
            point.Translate(translation);
            edge.SourcePoints[i] = point;
        }
    }
}
