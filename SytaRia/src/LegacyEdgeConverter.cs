/*
 * Builds a layer's GuideEdges, one pooled edge per core entry, copying type, id and start point.
 * Only straight, trace and ignore lines also get their end point, timestamp and intermediate
 * points.
 */
using SytaRia.Model;
using SytaRia.Model.Outputs;
using System.Numerics;

[Obsolete]
internal static class LegacyEdgeConverter
{
    [Obsolete]
    public static void ConvertLayerEdges(Measurement measurement, MeasurementLayer layer)
    {
        // The list is replaced on each call, so the earlier guide edges are dropped from the
        // layer.
        layer.GuideEdges = new List<Edge>();
        int count = layer.LayerEntries.Count;
        for (int i = 0; i < count; i++)
        {
            var coreEdge = layer.LayerEntries[i];
            // Pooled edges are filled here and added to GuideEdges; they are not returned
            // to the pool.
            Edge edge = EdgePool.RentEdge();
            edge.Type = coreEdge.EdgeKind;
            edge.Id = coreEdge.Id;
            if(coreEdge.StartPoint != null)
                edge.StartXyz = coreEdge.StartPoint.XYZ;

            // Wall, Hidden and any other kinds keep only the type, id and start point set above.
            switch (coreEdge.EdgeKind)
            {
                case Edge.EdgeType.StraightLine:
                case Edge.EdgeType.TraceLine:
                case Edge.EdgeType.IgnoreLine:
                    {
                        LegacyEdgeConverter.CopyEdgeGeometry(coreEdge, edge);
                        break;
                    }
                case Edge.EdgeType.Wall:
                        break;
                case Edge.EdgeType.Hidden:
                        break;
            }
            layer.GuideEdges.Add(edge);
        }
    }
    [Obsolete]
    public static void CopyEdgeGeometry(CoreEdge source, Edge edge)
    {
        edge.EndXyz = source.EndPoint.XYZ;
        edge.Timestamp = source.EndPoint.Timestamp;
        if (source.IntermediatePoints != null)
        {
            edge.CurvePoints_XYZ = new Vector3[source.IntermediatePoints.Count];
            edge.CurvePoints_XY = new Vector2[source.IntermediatePoints.Count];
            for (int i = 0; i < source.IntermediatePoints.Count; i++)
            {
                edge.CurvePoints_XYZ[i] = source.IntermediatePoints[i].XYZ;
                edge.CurvePoints_XY[i] = Vector2.Zero;
            }
        }
    }
}
