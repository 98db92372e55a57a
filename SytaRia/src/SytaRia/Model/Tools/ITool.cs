/*
 * A named, prioritised tool whose internal Apply turns segments and features into edges and
 * ignored edges.
 */
using SytaRia.Model.Outputs;

namespace SytaRia.Model.Tools;

public interface ITool
{
    string Name { get; }
    int Priority { get; }
    
    internal (List<Edge> edges, List<Edge> ignoreEdges) Apply(List<Edge> segments, List<Edge> features, MeasurementLayer? layer = null);
}
