/*
 * Moves only the end of an edge, which MapGesturesToActions uses to cut a long wall back to where
 * an opening begins. The same edge is mutated and returned, with EdgeNormal recomputed from its
 * new direction.
 */
using System.Numerics;
using SytaRia.Model.Outputs;
using SytaRia.Model.Tools.Gestures.Actions;

internal class SetEndPointAction : IGestureAction
{
    public SetEndPointAction(Vector2 endPoint)
    {
        EndPoint = endPoint;
    }

    public Vector2 EndPoint { get; private init; }

    public Edge? Apply(Edge edge)
    {
        // The check is skipped when StartXy is null.
        if (edge.StartXy.HasValue && EndPoint.ApproximatelyEquals2D(edge.StartXy.Value))
            throw new InvalidOperationException("End point cannot be the same as the start point");
        
        edge.EndXyz = EndPoint.ToVector3(0f);
        edge.EndXy = EndPoint;

        var direction = EdgeConverter.ToLine(edge).UnitDirection.Normalized2D();
        direction = direction.OrientLike(edge.EdgeNormal.ToVector2());
        edge.EdgeNormal = direction.ToVector3(0f);

        return edge;
    }
}
