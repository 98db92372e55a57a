/*
 * Drops its edge: ExecuteActions omits any edge whose action returns null.
 */
using SytaRia.Model.Outputs;
using SytaRia.Model.Tools.Gestures.Actions;

internal class RemoveEdgeAction : IGestureAction
{
    public Edge? Apply(Edge edge) => null;
}
