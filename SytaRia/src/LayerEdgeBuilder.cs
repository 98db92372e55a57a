/*
 * Converts a measurement layer's core entries into output edges, split into kept edges and
 * ignored-point edges. BuildLayerEdges first sets the layer's lock, closed and hidden flags. It
 * then creates the edges, links kept edges to their neighbours by id and, for hidden layers, fits
 * runs of curve or circle edges into single curves. Finally it recomputes the layer bounding box
 * from the kept edges. LinkOrphanedWarnings attaches loose warnings to core points by timestamp.
 * ApplyTools sorts the layer's tools by priority and passes the edge lists through each tool in
 * turn.
 */
using SytaRia.Logging;
using SytaRia.Model;
using SytaRia.Model.Core;
using SytaRia.Model.Outputs;
using GarvoLix;
using System.Data.Common;
using System.Numerics;
using System.Security.Cryptography.X509Certificates;

internal static class LayerEdgeBuilder
{
    /// <summary>
    /// Only warnings that are not layer warnings and have no point yet are handled. Each one is
    /// attached to the last core point whose timestamp is within 0.001 of its own, and gets a back
    /// reference to that point. Warnings with no matching point stay unlinked. Every warning scans
    /// all core points.
    /// </summary>
    internal static void LinkOrphanedWarnings(MeasurementLayer layer)
    {
        TimeSpan? timeSpan = default;
        string text = "LinkOrphanedWarningsToCorePoints";
        Diagnostics.LogStarted(text, timeSpan);
        List<Warning> list = layer.StoredWarningList.FindAll((Warning candidate) => !candidate.LayerWarning && candidate.Point == null);
        for (int i = 0; i < list.Count; i++)
        {
            Warning warning = list[i];
            CorePoint corePoint = layer.CorePoints.FindLast((CorePoint point) => NullableComparison.ApproximatelyEqual(warning.Timestamp, point.Timestamp, 0.001f));
            if (corePoint != null)
            {
                // The point's warning list is created on the first attach.
                if (corePoint.Warnings == null)
                {
                    corePoint.Warnings = new List<Warning> { warning };
                }
                else
                {
                    corePoint.Warnings.Add(warning);
                }
                warning.Point = corePoint;
            }
        }
        Diagnostics.LogCompleted(text, timeSpan);
    }

    /// <summary>
    /// Returns (kept edges, ignored-point edges). Wall entries may expand into several edges
    /// through EdgeBuilder.CreateEdges, whose third value counts the extra entries those edges
    /// consumed. Every other entry yields exactly one edge, which goes to one of the two lists.
    /// </summary>
    internal static (List<Edge>, List<Edge>) BuildLayerEdges(Measurement measurement, MeasurementLayer layer)
    {
        int i = 0;
        (List<Edge>, List<Edge>) result = (new List<Edge>(), new List<Edge>());
        // Both locals refer to the same layer. The tuple from EvaluateLayerFlags fills IsLocked
        // and IsClosed before any edge is built.
        MeasurementLayer measurementLayer = layer;
        MeasurementLayer measurementLayer2 = layer;
        (bool, bool) tuple = EdgeConverter.EvaluateLayerFlags(layer.LayerEntries);
        (measurementLayer.IsLocked, measurementLayer2.IsClosed) = tuple;
        // IsHidden is set before the loop because it later decides whether curve runs are merged.
        layer.IsHidden = EdgeConverter.EvaluateHiddenFlag(layer.LayerEntries);
        for (i = 0; i < layer.LayerEntries.Count; i++)
        {

            CoreEdge coreEdge = layer.LayerEntries[i];
            if (coreEdge.EdgeKind == Edge.EdgeType.Wall)
            {
                (List<Edge>, List<Edge>, int) tuple2 = EdgeBuilder.CreateEdges(measurement, layer, coreEdge);
                List<Edge> item = tuple2.Item1;
                List<Edge> item2 = tuple2.Item2;
                int item3 = tuple2.Item3;
                Diagnostics.LogDetailed($"All edges in layer are walls: {layer.IsClosed}");
                item.ForEach(delegate (Edge created)
                {
                    created.Layer = layer;
                });
                item2.ForEach(delegate (Edge created)
                {
                    created.Layer = layer;
                });
                result.Item1.AddRange(item);
                result.Item2.AddRange(item2);
                // Skips the entries already consumed by the wall, on top of the loop's own
                // increment. Example: at i = 4 with item3 = 2, the next pass runs at i = 7, so
                // entries 5 and 6 are not visited again.
                i += item3;
                continue;
            }
            Edge edge = EdgeConverter.CreateEdge(measurement, layer, coreEdge);
            // The end point's warnings are copied onto the edge. When the layer has an alignment
            // issue, IndoorGPS warnings are left off.
            if (coreEdge.EndPoint.Warnings != null)
            {
                foreach (Warning warning in coreEdge.EndPoint.Warnings)
                {
                    if (!layer.HasAlignmentIssue || warning.WarningType != WarningTypes.WarningTypesEnum.IndoorGPS)
                    {
                        edge.AddWarning(warning);
                    }
                }
            }
            // IgnorePoint edges go to the second list, so they are not linked, merged or counted
            // in the bounding box.
            if (edge.Type != Edge.EdgeType.IgnorePoint)
            {
                result.Item1.Add(edge);
            }
            else
            {
                result.Item2.Add(edge);
            }

        }
        // Linking must come before merging, because MergeCurveSegments walks the Next references
        // set here.
        LinkEdges(ref result.Item1);
        if (layer.IsHidden)
        {
            result.Item1 = MergeCurveSegments(result.Item1);
        }

        // The box is recomputed from kept edges only, on a local copy that is then assigned back
        // to the layer.
        var _boundingBox = layer.BoundingBox;
        _boundingBox.RecalculateFromListEdges(result.Item1);
        layer.BoundingBox = _boundingBox;
        return result;
    }

    /// <summary>
    /// A negative startCoreId or endCoreId means there is no link. The adjacent list entry is
    /// checked first, then the whole list is searched by Id. An id with no match leaves Previous or
    /// Next as it was.
    /// </summary>
    private static void LinkEdges(ref List<Edge> edges)
    {
        for (int i = 0; i < edges.Count; i++)
        {
            Edge edge = edges[i];
            if (edge.startCoreId >= 0)
            {
                if (i > 0 && edge.startCoreId == edges[i - 1].Id)
                {
                    edge.Previous = edges[i - 1];
                }
                else
                {
                    Edge edge2 = edges.Find((Edge candidate) => candidate.Id == edge.startCoreId);
                    if (edge2 != null)
                    {
                        edge.Previous = edge2;
                    }
                }
            }
            if (edge.endCoreId >= 0)
            {
                if (i < edges.Count - 1 && edge.endCoreId == edges[i + 1].Id)
                {
                    edge.Next = edges[i + 1];
                }
                else
                {
                    Edge edge3 = edges.Find((Edge candidate) => candidate.Id == edge.endCoreId);
                    if (edge3 != null)
                    {
                        edge.Next = edge3;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects a run for each curve or circle edge by following Next while the type and SegmentId
    /// stay the same. The run's points are its first start point, if any, plus every end point. The
    /// index then jumps by the run length, so the chained edges are taken to be the next entries in
    /// the list. All other edges pass through unchanged.
    /// </summary>
    internal static List<Edge> MergeCurveSegments(List<Edge> edges)
    {
        List<Edge> list = new List<Edge>();
        for (int i = 0; i < edges.Count; i++)
        {
            Edge edge = edges[i];
            if (edge.Type == Edge.EdgeType.Curve || edge.Type == Edge.EdgeType.Circle)
            {
                List<Edge> list2 = new List<Edge>();
                List<Vector3> list3 = new List<Vector3>();
                list2.Add(edge);
                bool isCircle = edge.Type == Edge.EdgeType.Circle;
                int num = i;
                int num2 = i;
                if (edge.StartXyz.HasValue)
                {
                    list3.Add(edge.StartXyz.Value);
                }
                list3.Add(edge.EndXyz);
                while (edge.Next != null && edge.Next.Type == edge.Type && edge.Next.SegmentId == edge.SegmentId)
                {
                    list2.Add(edge.Next);
                    list3.Add(edge.Next.EndXyz);
                    edge = edge.Next;
                    num2++;
                }
                i = num2;
                // A run needs at least 3 points to fit. Example: one edge with a start point gives
                // 2 points and is kept as is, while two chained edges with a start give 3 points
                // and are fitted.
                if (list3.Count >= 3)
                {
                    try
                    {
                        // The points are rotated into the plane through the first point, the last
                        // point and the centroid, then fitted in 2D.
                        Vector3 centroid = VectorExtensions2.Centroid3D(list3);
                        Quaternion quaternion = VectorExtensions.PlaneFromPoints(list3.First(), list3.Last(), centroid).Item2;
                        List<Vector2> list4 = new List<Vector2>();
                        foreach (Vector3 item in list3)
                        {
                            Vector3 xYZ_R = VectorExtensions2.RotateBy(item, quaternion);
                            list4.Add(VectorExtensions2.ToVector2(xYZ_R));
                        }
                        CurvePoints ef = new CurvePoints();
                        // A failed fit or a thrown exception keeps the run's edges as they
                        // are.
                        if (ef.FitPoints(list4, quaternion, isCircle))
                        {
                            // The run's neighbours are found by list position and become the
                            // merged edge's Previous and Next.
                            Edge edge2 = ((num > 0) ? edges[num - 1] : null);
                            Edge edge3 = ((num2 < edges.Count - 1) ? edges[num2 + 1] : null);
                            Edge edge4 = list2.First();
                            // The merged edge spans from the run's first start to its last end,
                            // and takes timestamp, measurement and layer from the last edge. Its
                            // type is Curve even for circle runs, it gets a fresh id, and its
                            // curve points are the fit samples.
                            Edge edge5 = new Edge
                            {
                                Type = Edge.EdgeType.Curve,
                                Id = EdgeConverter.NextEdgeId(),
                                endCoreId = edge3?.Id ?? (-1),
                                Next = edge3,
                                startCoreId = edge2?.Id ?? (-1),
                                Previous = edge2,
                                Timestamp = edge.Timestamp,
                                Measurement = edge.Measurement,
                                Layer = edge.Layer,
                                StartXyz = edge4.StartXyz,
                                StartXy = edge4.StartXy,
                                EndXyz = edge.EndXyz,
                                EndXy = edge.EndXy,
                                CurvePoints_XYZ = ef.Samples.ToArray()
                            };
                            // Warnings from every edge in the run are gathered onto the merged
                            // edge.
                            edge5.Warnings = new List<Warning>();
                            foreach (Edge item2 in list2)
                            {
                                if (item2.Warnings != null)
                                {
                                    edge5.Warnings.AddRange(item2.Warnings);
                                }
                            }
                            list.Add(edge5);
                            continue;
                        }
                        list.AddRange(list2);
                    }
                    catch (Exception)
                    {
                        list.AddRange(list2);
                        continue;
                    }
                }
                else
                {
                    list.AddRange(list2);
                }
                list2.Clear();
                list3.Clear();
            }
            else
            {
                list.Add(edge);
            }
        }
        return list;
    }

    /// <summary>
    /// Tools are sorted by priority first. A tool that is also an IMeasurementTool receives every
    /// layer group before its Apply call. Each tool's output lists feed the next tool, and with no
    /// tools the input lists come back unchanged.
    /// </summary>
    internal static (List<Edge>, List<Edge>) ApplyTools(Measurement measurement, MeasurementLayer layer, List<Edge> edges, List<Edge> ignoredEdges, List<(List<Edge>, List<Edge>, MeasurementLayer)> layerGroups)
    {
        LayerUtilities(layer);
        foreach (SytaRia.Model.Tools.ITool tool in layer.Tools)
        {
            if (tool is IMeasurementTool measurementTool)
            {
                measurementTool.ApplyLayers(layerGroups);
            }
            var helper = tool.Apply(edges, ignoredEdges, layer);
            edges = helper.Item1;
            ignoredEdges = helper.Item2;
        }
        return (edges, ignoredEdges);
    }

    /// <summary>
    /// Replaces Tools with a new list in ascending Priority. OrderBy is stable, so tools with equal
    /// priority keep their order.
    /// </summary>
    internal static void LayerUtilities(MeasurementLayer measurementLayer)
    {
        var layer = measurementLayer;
        var list = new List<SytaRia.Model.Tools.ITool>();
        list.AddRange(measurementLayer.Tools.OrderBy((SytaRia.Model.Tools.ITool tool) => tool.Priority));
        layer.Tools = list;
    }
}
