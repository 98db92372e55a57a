/*
 * Builds a floor plan from a measurement's calculated edges and reports the result through the
 * measurement's floor plan events. SetEdges must run first: it gives each layer the edges tagged
 * with it and sets the flag that Apply checks. Apply then runs one shared builder through a fixed
 * sequence of steps, each followed by its FloorPlanPhases hook, and builds the plan before raising
 * ready. Compliance, open-shape and other failures are reported as separate failure reasons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model = SytaRia.Model;

using SytaRia.Logging;
using SytaRia.Exceptions;
class FloorPlanAction : LayerOperation
{
    public FloorPlanAction(Model.Measurement _measurement)
    {
        this.Measurement = _measurement;
    }

    /// <summary>
    /// Throws when the measurement or its layer list is missing or empty. Edges are matched to
    /// layers by reference on Edge.Layer, so an edge whose Layer is null or not in this measurement
    /// goes to no layer, and an empty input gives each layer an empty GuideEdges.
    /// </summary>
    public void SetEdges(List<Model.Outputs.Edge> _allShapeEdges)
    {
        //  Fail if there is no measurement or no layers.
        if ((this.Measurement?.Layers is null) || (this.Measurement.Layers.Count < 1))
        {
            throw new InvalidOperationException("No measurement or layers set");
        }

        // Ensure all Layers have edge data.
        foreach (var item in this.Measurement.Layers)
        {
            item.GuideEdges = _allShapeEdges.Where(e => e.Layer == item).ToList();
        }
        _edgesSet = true;
    }

    /// <summary>
    /// Set by SetEdges and never cleared, so a later Apply reuses the GuideEdges from the last
    /// SetEdges call.
    /// </summary>
    bool _edgesSet = false;
    public override void Apply()
    {

        base.Apply();

        // This check and the one below throw to the caller rather than sending a failure event,
        // because they run outside the try.
        if (this.Measurement == null)
        {
            throw new ArgumentNullException(nameof(this.Measurement));
        }


        // Ensure edge data has been provided via SetEdges().
        if (!_edgesSet)
        {
            Diagnostics.LogDetailed("Edges not set. Cannot create FloorPlan.");
            throw new InvalidOperationException("Edges not set.");
        }


        // Create the floor plan - multiple sequential steps.
        Model.Outputs.FloorPlan? _floorplan = null;
        try
        {
            // The using block disposes the builder before the ready event is raised, including
            // when a step throws.
            using (FloorPlanBuilder _fpContext = new(this.Measurement))
            {
                string _functionName = "ActionFloorPlan";
                Diagnostics.LogStarted("ActionFloorPlan", null);
                Diagnostics.LogVersion();

                PrintEdgeSummaries(_fpContext);

                var _fpStrategy = new InputStep();

                _fpStrategy.Validate(_fpContext);
                FloorPlanPhases.AfterInput(_fpContext);

                new FloorPlanComplianceValidator().Validate(_fpContext);
                FloorPlanPhases.AfterCompliance(_fpContext);

                var _fpUtility = new WallCentersStep();
                _fpUtility.Validate(_fpContext);
                FloorPlanPhases.AfterWallCenters(_fpContext);

                var _fpUtility2 = new ConsolidateWallsStep();
                _fpUtility2.Validate(_fpContext);
                FloorPlanPhases.AfterConsolidation(_fpContext);

                _floorplan = _fpContext.BuildFloorPlan();
                Diagnostics.LogCompleted(_functionName, null);
            }
        }
        catch (ComplianceException _ex)
        {
            this.Measurement?.SendFloorPlanFailed(Model.EventArgs.FloorPlanFailureReason.Compliance, _ex.Message);
            // Returning here keeps RaiseFloorPlanReady from running after a failure has been sent.
            return;
        }
        catch (OpenShapeException _ex)
        {
            this.Measurement?.SendFloorPlanFailed(Model.EventArgs.FloorPlanFailureReason.OpenShape, _ex.Message);
            return;
        }
        catch (Exception _ex)
        {
            Diagnostics.LogDetailed(_ex.Message);
            this.Measurement?.SendFloorPlanFailed(Model.EventArgs.FloorPlanFailureReason.Unknown, null);
            return;
        }

        this.Measurement.RaiseFloorPlanReady(_floorplan);
    }



    static void PrintEdgeSummaries(FloorPlanBuilder _fpContext)
    {
        Diagnostics.LogDetailed("---- Edge Summaries ----");
        foreach (var item in _fpContext.Rooms)
        {
            Diagnostics.LogDetailed($"-- {item.Name} ({item.Direction}) --");
            for (int i = 0; i < item.Edges.Count; i++)
            {
                var _edge = item.Edges[i];
                // Wall edges are labelled with their WallFeature; all other edges are labelled
                // with their Type.
                string _typeLabel = _edge.Type == Model.Outputs.Edge.EdgeType.Wall ? _edge.WallFeature.ToString() : _edge.Type.ToString();
                Diagnostics.LogDetailed($"Index: {i}, ID: {_edge.Id}, Type: {_typeLabel} ");
            }
        }
    }
}
