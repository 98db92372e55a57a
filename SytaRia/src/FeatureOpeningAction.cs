/*
 * Turns an edge into a wall feature opening of the given FeatureType between two points that
 * MapGesturesToActions takes from, or cuts into, the neighbouring walls. Apply mutates and returns
 * the same edge, never null, setting both its 2D and 3D endpoints at zero height and rebuilding
 * EdgeNormal from the new direction.
 */
using System.Numerics;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SytaRia.Model.Tools.Gestures.Actions;

/// <summary>
/// Gesture action denoting a feature opening.
/// </summary>
internal class FeatureOpeningAction : IGestureAction
{
    public FeatureOpeningAction(Vector2 startPoint, Vector2 endPoint, FeatureType feature)
    {
        StartPoint = startPoint;
        EndPoint = endPoint;
        Feature = feature;
    }

    public Vector2 StartPoint { get; private init; }

    public Vector2 EndPoint { get; private init; }

    public FeatureType Feature { get; private init; }

    public Edge? Apply(Edge edge)
    {
        // A zero-length edge has no direction to derive a normal from, so it is rejected.
        if (StartPoint.ApproximatelyEquals2D(EndPoint))
            throw new InvalidOperationException("Start point and end point cannot be the same");

        edge.StartXy = StartPoint;
        edge.StartXyz = StartPoint.ToVector3(0f);
        edge.EndXy = EndPoint;
        edge.EndXyz = EndPoint.ToVector3(0f);

        var direction = EdgeConverter.ToLine(edge).UnitDirection.Normalized2D();
        direction = direction.OrientLike(edge.EdgeNormal.ToVector2());
        edge.EdgeNormal = direction.ToVector3(0f);
        edge.WallFeature = Feature;

        return edge;
    }
}
