/*
 * A gesture action takes an edge and returns an edge.
 */
using SytaRia.Model.Outputs;

namespace SytaRia.Model.Tools.Gestures.Actions;

public interface IGestureAction
{
    Edge Apply(Edge edge);
}
