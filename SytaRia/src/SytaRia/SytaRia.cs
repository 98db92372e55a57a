/*
 * Public entry points: create or parse a Measurement, and forward edge recycling, pool statistics
 * and pool clearing to EdgePool.
 */
using SytaRia.Model;
using SytaRia.Model.Outputs;

namespace SytaRia;

public static class SytaRia
{
    public static Measurement CreateNewMeasurement()
    {
        return new Measurement();
    }

    public static Measurement ImportMk3Json(string json)
    {
        return MeasurementParser.ParseMeasurement(json);
    }

    /// <summary>
    /// RecycleEdges leaves the passed list empty; ReduceMemoryNow drops free pooled edges, not
    /// rented ones.
    /// </summary>
    public static void RecycleEdges(System.Collections.Generic.List<Edge> edges) => EdgePool.ReturnEdges(edges);
    public static void RecycleEdge(Edge edge) => EdgePool.ReturnEdge(edge);
    public static (int totalEverCreated, int inUse, int totalReturned, int freeInPool, int itemsTrimmed, int trimRuns) GetEdgeFactoryStats() => EdgePool.ReadStats();
    public static void ReduceMemoryNow() => EdgePool.ClearPool();
}
