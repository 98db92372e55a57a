using SytaRia.Model.Outputs;

namespace SytaRia.Model.Tools;

/// <summary>
/// Interpolate heights of curved edges based on straight edges linked to them
/// </summary>
public class InterpZTool : ITool
{
    /// <summary>
    /// The name of the interp tool
    /// </summary>
    public string Name => "InterpZ";
    /// <summary>
    /// The priority of interp tool
    /// </summary>
    public int Priority => 1400;
    /// <summary>
    /// Applies the tool
    /// </summary>
    /// <param name="edges">List of edges to be analized</param>
    /// <param name="ignoreEdges">List of edges to ignore</param>
    /// <param name="layer">Layer of the measurement</param>
    /// <returns>A tuple of just the input data</returns>
    public (List<Edge>, List<Edge>) Apply(List<Edge> edges, List<Edge> ignoreEdges, MeasurementLayer layer)
    {
        foreach (Edge edge in edges)
        {
            // Only curves with at least one point are changed, which also keeps the step from
            // dividing by one with no points to set.
            if (edge.Type != Edge.EdgeType.Curve ||
                edge.CurvePoints_XYZ == null ||
                edge.CurvePoints_XYZ.Length == 0) { continue; }

            float z0 = InterpZTool.ZOfStart(edge);
            float z1 = InterpZTool.ZOfEnd(edge);
            // The curve points are spread evenly between the ends, excluding the endpoints: with
            // z0 = 0, z1 = 4 and 3 points, the step is 1 and the heights become 1, 2 and 3.
            float dif = (z1 - z0) / (edge.CurvePoints_XYZ.Length + 1);
            for (int i = 0; i < edge.CurvePoints_XYZ.Length; i++)
            {
                int j = i + 1;
                // Only Z is replaced; X and Y of each curve point keep their values.
                edge.CurvePoints_XYZ[i] = edge.CurvePoints_XYZ[i] with { Z = z0 + dif * j };
            }
        }

        return (edges, ignoreEdges);
    }
    /// <summary>
    /// Helper to find the Z value of the start of an edge
    /// </summary>
    /// <param name="edge">Edge to find start of</param>
    /// <returns>Z value</returns>
    internal static float ZOfStart(Edge edge)
    {
        // Falls back to the first curve point, then to 0, when the start has no 3D position.
        if (edge.StartXyz.HasValue) { return edge.StartXyz.Value.Z; }
        if (edge.CurvePoints_XYZ != null && edge.CurvePoints_XYZ.Length != 0) { return edge.CurvePoints_XYZ[0].Z; }
        return 0;
    }
    /// <summary>
    /// Helper to find the Z value of the end of an edge
    /// </summary>
    /// <param name="edge">Edge to find end of</param>
    /// <returns>Z value</returns>
    internal static float ZOfEnd(Edge edge) { return edge.EndXyz.Z; }
}
