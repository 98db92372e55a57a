using SytaRia.Model;
using SytaRia.Model.Enums;
using SytaRia.Model.Outputs;

internal static class ShapeClassifier
{
    /// <summary>
    /// An edge whose walk turns towards the room both on the way in and on the way out bulges out
    /// of the room (convex); turning away both times bulges into it (concave); anything else is
    /// neither.
    /// </summary>
    public static FeatureShape SurfaceShape(Edge before, Edge edge, Edge after, MeasurementDirection direction)
    {
        var sign = direction == MeasurementDirection.Clockwise ? -1 : 1;
        var turnIn = sign * SegmentGeometry.Cross(EdgeConverter.ToDirection2D(before), EdgeConverter.ToDirection2D(edge));
        var turnOut = sign * SegmentGeometry.Cross(EdgeConverter.ToDirection2D(edge), EdgeConverter.ToDirection2D(after));
        if (turnIn > 0 && turnOut > 0) return FeatureShape.Convex;
        return turnIn < 0 && turnOut < 0 ? FeatureShape.Concave : FeatureShape.None;
    }
}
