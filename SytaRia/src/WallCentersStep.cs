/*
 * Checks, when compliance is enabled, that every room wall has a center function and that each
 * wall's center start point does not give a negative result against its source edge's normal, then
 * exposes center and mirrored center lines for diagnostics. Validate gathers both checks' failures
 * before throwing one ComplianceException. ExtractEdges assumes every CenterFunction is set, which
 * the first check enforces when compliance is on.
 */
using System.Numerics;
using SytaRia.Compliance;
using SytaRia.Exceptions;
using SytaRia.Logging;
using SytaRia.Model.Outputs;
using SytaRia.Settings;

internal class WallCentersStep : IFloorPlanStage
{
    public FloorPlanStep Step => FloorPlanStep.CalculateWallCenters;

    public void Validate(FloorPlanBuilder workingFloorPlan)
    {
        if (!FloorPlanSettings.ComplianceEnabled) return;

        var success = true;
        var exceptions = new List<Exception>();

        if (!EdgesHaveCenterFunction(workingFloorPlan)) exceptions.Add(new CenterFunctionNotSetException());
        // Each offending wall contributes its own OutwardNormalsException, so the result can list
        // several.
        if (!FirstVertexIsInsideShape(workingFloorPlan, out var outwardFacingExceptions))
            exceptions.AddRange(outwardFacingExceptions);

        success = exceptions.Count == 0;
        var result = new ComplianceValidationResult(Step, success, exceptions);
        if (result.Success) Diagnostics.LogDetailed($"* Compliance validation passed for step {Step} *");
        else
        {
            Diagnostics.LogDetailed($"* Compliance validation failed for step {Step} *");
            throw new ComplianceException(result);
        }
    }

    private bool EdgesHaveCenterFunction(FloorPlanBuilder workingFloorPlan)
    {
        foreach (var edge in workingFloorPlan.RoomWalls)
        {
            // Stops at the first wall without a center function.
            if (edge.CenterFunction is null) return false;
        }

        return true;
    }

    private static bool FirstVertexIsInsideShape(FloorPlanBuilder workingFloorPlan, out List<OutwardNormalsException> outwardFacingExceptions)
    {
        outwardFacingExceptions = new List<OutwardNormalsException>();
        foreach (var edge in workingFloorPlan.RoomWalls)
        {
            // Walls missing either part are skipped here; a missing CenterFunction is already
            // reported by the other check.
            if (edge.CenterFunction is null || edge.SourceEdge is null) continue;
            var start = edge.CenterFunction.StartPoint;
            var normal = VectorExtensions2.ToVector2(edge.SourceEdge.EdgeNormal);

            // The start point is used as a vector from the origin; a result below zero records an
            // exception with no shape name, so its message is the default one.
            var cosineSimilarity = VectorExtensions2.CosineSimilarity2D(start, normal);

            if (cosineSimilarity < 0)
            {
                outwardFacingExceptions.Add(new OutwardNormalsException());
            }
        }

        return outwardFacingExceptions.Count == 0;
    }

    public (List<Vector2> startingVertices, List<Edge> centerLine, List<Edge> innerLine, List<Edge> outerLine) ExtractEdges(
        FloorPlanBuilder workingFloorPlan)
    {
        var centerLine = workingFloorPlan.RoomWalls
            .Select(edge => LineIntersections.ToEdge(edge.CenterFunction!, Edge.EdgeType.Wall, null))
            .ToList();

        // The inner line is each center function passed through LineIntersections.Mirror and
        // converted to a wall edge; starting vertices and the outer line stay empty.
        var innerLine = workingFloorPlan.RoomWalls
            .Select(edge =>
                LineIntersections.ToEdge(LineIntersections.Mirror(edge.CenterFunction!), Edge.EdgeType.Wall, null))
            .ToList();

        var startingVertices = new List<Vector2>();

        return (startingVertices, centerLine, innerLine, new List<Edge>());
    }
}
