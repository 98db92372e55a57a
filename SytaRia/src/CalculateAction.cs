/*
 * Turns a measurement's layers into edges, runs the measurement's tools over them, and projects
 * the edges' points into 2D before signalling that the calculation is ready. Apply works in a
 * fixed order: build raw edges per layer, reset the wall path tools, apply the tools per layer,
 * recompute the bounding box, clear the layer guides, then project with ApplyPlanView or
 * ApplyBestFit according to the projection mode. The layers carry state between these steps
 * through LeadEdges, TrailEdges and GuidePoints. The projection writes StartXy, EndXy and
 * CurvePoints_XY onto the same edge objects that are later passed to RaiseCalculationReady. An
 * exception anywhere in the run ends it with RaiseCalculationFailed instead.
 */
using System;
using System.Collections.Generic;
using Model = SytaRia.Model;

using SytaRia.Logging;
class CalculateAction : LayerOperation
{
    private bool _isDone = false;
    public bool IsDone { get { return _isDone; } set { _isDone = value; } }

    internal CalculateAction(Model.Measurement _measurement)
    {
        this.Measurement = _measurement;
    }

    /// <summary>
    /// With a null Measurement no event is raised at all: the body is skipped, and the catch uses a
    /// null-conditional call.
    /// </summary>
    public override void Apply()
    {

        var _functionName = "ActionCalculate";

        Diagnostics.LogStarted(_functionName, null);

        try
        {
            base.Apply();

            if (this.Measurement != null)
            {
                var allShapeEdges = new List<Model.Outputs.Edge>();

                EdgeConverter.CleanseEdges();

                // Holds each layer's edges as first built, paired with their layer, so that
                // ApplyTools for any one layer can see the edges of every layer; the second loop
                // does not update it.
                var _layerEdges = new List<(List<Model.Outputs.Edge> defaultEdgeList, List<Model.Outputs.Edge> ceilingEdgeList, Model.MeasurementLayer layer)>();

                for (int i = 0; i < this.Measurement.Layers.Count; i++)
                {
                    Diagnostics.LogDetailed($"Layer index: {i}");
                    var _layer = this.Measurement.Layers[i];

                    LayerEdgeBuilder.LinkOrphanedWarnings(_layer);

                    _layer.EvaluateAlignment();

                    (var layerShape_DefaultEdges, var layerShape_CeilingEdges) = LayerEdgeBuilder.BuildLayerEdges(this.Measurement, _layer);
                    allShapeEdges.AddRange(layerShape_DefaultEdges);
                    allShapeEdges.AddRange(layerShape_CeilingEdges);

                    // The built edges are stored on the layer because the tools loop below reads
                    // them back from LeadEdges and TrailEdges, not from local lists.
                    _layer.LeadEdges = layerShape_DefaultEdges;
                    _layer.TrailEdges = layerShape_CeilingEdges;
                    _layerEdges.Add((layerShape_DefaultEdges, layerShape_CeilingEdges, _layer));
                }
                // Reset the wall path tools before they are applied.
                foreach (IMeasurementTool tool in this.Measurement.GetWallpathTools())
                {
                    tool.Reset();
                }

                // Apply user specified transformations or analysis tools
                string _ttt = "Apply Tools";
                Diagnostics.LogStarted(_ttt, null);
                var _allShapesDefault = new List<Model.Outputs.Edge>();
                var _allShapesCeiling = new List<Model.Outputs.Edge>();
                for (int i = 0; i < this.Measurement.Layers.Count; i++)
                {
                    Diagnostics.LogDetailed($"Layer index: {i}");
                    var _layer = this.Measurement.Layers[i];
                    (var toolDefaultEdges, var toolCeilingEdges) = LayerEdgeBuilder.ApplyTools(this.Measurement, _layer, _layer.LeadEdges, _layer.TrailEdges, _layerEdges);
                    _layer.LeadEdges = toolDefaultEdges;
                    _layer.TrailEdges = toolCeilingEdges;
                    // Tagging each returned edge with its layer lets projection add guide points
                    // to the right layer, and lets FloorPlanAction.SetEdges group the edges by
                    // layer.
                    _layer.LeadEdges.ForEach(x => x.Layer = _layer);
                    _layer.TrailEdges.ForEach(x => x.Layer = _layer);
                    _allShapesDefault.AddRange(_layer.LeadEdges);
                    _allShapesCeiling.AddRange(_layer.TrailEdges);
                }
                // The combined list is rebuilt from the tool output with all default edges first
                // and then all ceiling edges; layers A and B give A-default, B-default, A-ceiling,
                // B-ceiling, and the edges gathered in the first loop are dropped.
                allShapeEdges = _allShapesDefault;
                allShapeEdges.AddRange(_allShapesCeiling);
                Diagnostics.LogCompleted(_ttt, null);

                var _allWallEdges2 = new List<Model.Outputs.Edge>();
                foreach (var item in allShapeEdges)
                {
                    if (item.Type == Model.Outputs.Edge.EdgeType.Wall)
                    {
                        if (item.StartXyz.HasValue)
                        {
                            _allWallEdges2.Add(EdgeConverter.ApplyIfcVector(item));
                        }
                    }
                }

                // The box is recomputed from the post-tool edges before projection, since
                // ApplyBestFit takes this BoundingBox.
                ApplyBoundingBox(this.Measurement, allShapeEdges);

                // Guides are cleared before projection, so the guide points it adds to the layers
                // are kept when ready is raised.
                foreach (var item in this.Measurement.Layers)
                {
                    item.ClearGuides();
                }

                // Any other projection mode leaves StartXy, EndXy and CurvePoints_XY as they were,
                // and ready is still raised.
                if (this.Measurement.ProjectionMode == Model.Measurement.ProjectionModeEnum.PlanView)
                {
                    ApplyPlanView(allShapeEdges);
                }
                else if (this.Measurement.ProjectionMode == Model.Measurement.ProjectionModeEnum.BestFit)
                {
                    ApplyBestFit(allShapeEdges, this.Measurement.BoundingBox);
                }

                Diagnostics.LogCompleted(_functionName, null);

                this.Measurement.RaiseCalculationReady(allShapeEdges);
            }
        }
        catch (Exception _exception)
        {

            // Only the exception message is logged; the failure event carries no details.
            Diagnostics.LogFailed(_functionName, _exception.Message, null);
            this.Measurement?.RaiseCalculationFailed();
        }



    }



    /// <summary>
    ///     Recalculates the measurement's bounding box from the given edges.
    /// </summary>
    /// <param name="_Measurement"></param>
    /// <param name="_allShapeEdges"></param>
    internal static void ApplyBoundingBox(Model.Measurement _Measurement, List<Model.Outputs.Edge> _allShapeEdges)
    {
        // The box is read, recalculated and assigned back, so the result is kept even if
        // BoundingBox is a value type whose getter returns a copy.
        var _bb = _Measurement.BoundingBox;
        _bb.RecalculateFromListEdges(_allShapeEdges);
        _Measurement.BoundingBox = _bb;
    }

    /// <summary>
    /// Converts each edge's 3D points to 2D without rotation, writing StartXy, EndXy and
    /// CurvePoints_XY in place, and adds every converted point to the edge's layer GuidePoints,
    /// tagged with the edge Id. Edges with no Layer still get their 2D points but add no guide
    /// points.
    /// </summary>
    internal static void ApplyPlanView(List<Model.Outputs.Edge> _edges)
    {
        foreach (var item in _edges)
        {

            if (item.StartXyz.HasValue)
            {
                var newVal = VectorExtensions2.ToVector2(item.StartXyz.Value);
                item.StartXy = newVal;
                item.Layer?.GuidePoints.Add((newVal, item.Id));
            }

            // EndXyz has no HasValue check, so every edge gets an EndXy, while StartXy is set only
            // when StartXyz exists.
            item.EndXy = VectorExtensions2.ToVector2(item.EndXyz);
            item.Layer?.GuidePoints.Add((item.EndXy, item.Id));

            // A null CurvePoints_XYZ leaves CurvePoints_XY untouched; otherwise a new array of the
            // same length replaces it, so a 3-point curve gives 3 XY points and 3 guide points.
            if (item.CurvePoints_XYZ != null)
            {
                item.CurvePoints_XY = new System.Numerics.Vector2[item.CurvePoints_XYZ.Length];
                for (int i = 0; i < item.CurvePoints_XYZ.Length; i++)
                {
                    var newVal = VectorExtensions2.ToVector2(item.CurvePoints_XYZ[i]);
                    item.CurvePoints_XY[i] = newVal;
                    item.Layer?.GuidePoints.Add((newVal, item.Id));
                }
            }
        }
    }

    /// <summary>
    /// Same steps as ApplyPlanView, but each point goes through ToVector2Rotated with one
    /// quaternion. That quaternion is computed once from the box's PlaneFitNormalVector and the +Z
    /// axis (0,0,1), and every edge shares it.
    /// </summary>
    internal static void ApplyBestFit(List<Model.Outputs.Edge> _edges, Model.Outputs.BoundingBox bb)
    {

        var q = QuaternionExtensions.RotationBetweenVectors(bb.PlaneFitNormalVector, new System.Numerics.Vector3(0, 0, 1));
        foreach (var item in _edges)
        {

            if (item.StartXyz.HasValue)
            {
                var newVal = VectorExtensions.ToVector2Rotated(item.StartXyz.Value, q);
                item.StartXy = newVal;
                item.Layer?.GuidePoints.Add((newVal, item.Id));
            }

            item.EndXy = VectorExtensions.ToVector2Rotated(item.EndXyz, q);
            item.Layer?.GuidePoints.Add((item.EndXy, item.Id));

            if (item.CurvePoints_XYZ != null)
            {
                item.CurvePoints_XY = new System.Numerics.Vector2[item.CurvePoints_XYZ.Length];
                for (int i = 0; i < item.CurvePoints_XYZ.Length; i++)
                {
                    var newVal = VectorExtensions.ToVector2Rotated(item.CurvePoints_XYZ[i], q);
                    item.CurvePoints_XY[i] = newVal;
                    item.Layer?.GuidePoints.Add((newVal, item.Id));
                }
            }
        }
    }
}
