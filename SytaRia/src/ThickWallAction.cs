/*
 * Replaces an intrusion or extrusion edge with one straight wall from StartPoint to EndPoint and
 * records Thickness as its WallThicknessOffset. MapGesturesToActions removes the two bounding
 * edges and passes their outer endpoints, along with a thickness from SharedWallThickness. For
 * example, neighbours of length 0.2 and 0.4 give 0.3, which is negated to -0.3 for an extrusion.
 */
using System.Numerics;
using SytaRia.Model.Outputs;
using SytaRia.Model.Tools.Gestures.Actions;

internal class ThickWallAction : IGestureAction
{
    public ThickWallAction(Vector2 startPoint, Vector2 endPoint, float thickness)
    {
        StartPoint = startPoint;
        EndPoint = endPoint;
        Thickness = thickness;
    }

    public Vector2 StartPoint { get; private init; }

    public Vector2 EndPoint { get; private init; }

    public float Thickness { get; private init; }

    public Edge? Apply(Edge edge)
    {
        if (StartPoint.ApproximatelyEquals2D(EndPoint))
            throw new InvalidOperationException("Start point and end point cannot be the same");

        edge.StartXy = StartPoint;
        edge.StartXyz = StartPoint.ToVector3(0f);
        edge.EndXy = EndPoint;
        edge.EndXyz = EndPoint.ToVector3(0f);

        var direction = EdgeConverter.ToLine(edge).UnitDirection.Normalized2D();
        direction = direction.OrientLike(edge.EdgeNormal.ToVector2());
        edge.EdgeNormal = direction.ToVector3(0f);
        edge.WallThicknessOffset = Thickness;
        
        return edge;
    }
}
