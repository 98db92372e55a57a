/*
 * Moves only the start of an edge, which MapGesturesToActions uses to begin a long wall where an
 * opening ends. The same edge is mutated and returned, with EdgeNormal recomputed from its new
 * direction.
 */
using System.Numerics;
using SytaRia.Model.Outputs;
using SytaRia.Model.Tools.Gestures.Actions;

internal class SetStartPointAction : IGestureAction
{
    public SetStartPointAction(Vector2 startPoint)
    {
        StartPoint = startPoint;
    }

    public Vector2 StartPoint { get; private init; }

    public Edge? Apply(Edge edge)
    {
        // EndXy is not nullable, so no null check is needed.
        if (StartPoint.ApproximatelyEquals2D(edge.EndXy))
            throw new InvalidOperationException("Start point cannot be the same as the end point");
        
        edge.StartXyz = StartPoint.ToVector3(0f);
        edge.StartXy = StartPoint;

        var direction = EdgeConverter.ToLine(edge).UnitDirection.Normalized2D();
        direction = direction.OrientLike(edge.EdgeNormal.ToVector2());
        edge.EdgeNormal = direction.ToVector3(0f);

        return edge;
    }
}
