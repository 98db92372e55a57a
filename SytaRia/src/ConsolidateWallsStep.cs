/*
 * Checks, when compliance is enabled, that the consolidated wall list is non-empty, and turns
 * those walls into center-line edges for diagnostics. Validate collects failures into a
 * ComplianceValidationResult and throws a ComplianceException holding it. ExtractEdges assumes
 * Walls is set and that each wall has a CenterFunction.
 */
using SytaRia.Compliance;
using SytaRia.Exceptions;
using SytaRia.Logging;
using SytaRia.Model.Outputs;
using System.Numerics;
using SytaRia.Settings;

internal class ConsolidateWallsStep : IFloorPlanStage
{
    public FloorPlanStep Step => FloorPlanStep.ConsolidateWalls;

    public void Validate(FloorPlanBuilder workingFloorPlan)
    {
        if (!FloorPlanSettings.ComplianceEnabled) return;

        var success = true;
        var exceptions = new List<Exception>();

        if (!ConsolidatedWallsIsPopulated(workingFloorPlan))
            exceptions.Add(new ConsolidatedWallsNotSetException());

        success = exceptions.Count == 0;
        var result = new ComplianceValidationResult(Step, success, exceptions);
        if (result.Success) Diagnostics.LogDetailed($"* Compliance validation passed for step {Step} *");


        else
        {
            Diagnostics.LogDetailed($"* Compliance validation failed for step {Step} *");
            throw new ComplianceException(result);
        }
    }

    /// <summary>
    /// A null Walls list makes the comparison false, so null and empty both fail.
    /// </summary>
    private bool ConsolidatedWallsIsPopulated(FloorPlanBuilder workingFloorPlan)
    {
        return workingFloorPlan.Walls?.Count > 0;
    }

    public (List<Vector2> startingVertices, List<Edge> centerLine, List<Edge> innerLine, List<Edge> outerLine) ExtractEdges(
        FloorPlanBuilder workingFloorPlan)
    {
        // Only the center line is produced; the starting vertices and the inner and outer lines
        // come back as empty lists.
        var centerLine = workingFloorPlan.Walls!
            .Select(edge => LineIntersections.ToEdge(edge.CenterFunction!, Edge.EdgeType.Wall, null))
            .ToList();

        return (new List<Vector2>(), centerLine, new List<Edge>(), new List<Edge>());
    }
}
