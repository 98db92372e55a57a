/*
 * Validates the raw room input and exposes its edges for diagnostics. When compliance is enabled,
 * Validate runs all three checks before deciding, so one ComplianceException carries every failure
 * found. ExtractEdges flattens every room's edges into the center line and pairs each with a
 * segment along its normal.
 */
using System.Numerics;
using SytaRia.Compliance;
using SytaRia.Exceptions;
using SytaRia.Logging;
using SytaRia.Model;
using SytaRia.Model.Outputs;
using SytaRia.Settings;

internal class InputStep : IFloorPlanStage
{
    public FloorPlanStep Step => FloorPlanStep.Input;

    public void Validate(FloorPlanBuilder workingFloorPlan)
    {
        if (!FloorPlanSettings.ComplianceEnabled) return;

        var success = true;
        var exceptions = new List<Exception>();

        if (!FloorPlanIsPopulated(workingFloorPlan)) exceptions.Add(new EmptyFloorPlanException());
        if (!EdgeTypesAreValid(workingFloorPlan)) exceptions.Add(new InvalidEdgeTypeException());
        if (!IdsAreUnique(workingFloorPlan)) exceptions.Add(new DuplicateIdException());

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
    /// True when at least one room has a non-null, non-empty edge list; other rooms without edges
    /// do not make it fail.
    /// </summary>
    private static bool FloorPlanIsPopulated(FloorPlanBuilder workingFloorPlan)
    {
        return workingFloorPlan.Rooms.Count(room=> room.Edges != null && room.Edges.Count > 0) > 0;
    }

    private static bool EdgeTypesAreValid(FloorPlanBuilder workingFloorPlan)
    {
        return workingFloorPlan.Rooms
            .SelectMany(room => room.Edges!)
            .All(edge => edge.Type is Edge.EdgeType.Wall or Edge.EdgeType.Gap);
    }

    private static bool IdsAreUnique(FloorPlanBuilder workingFloorPlan)
    {
        var allIds = workingFloorPlan.Rooms
            .SelectMany(room => room.Edges!)
            .Select(edge => edge.Id);
        // Compares the total count with the distinct count: ids 1, 2, 2 give 3 against 2, so any
        // repeated id fails.
        return allIds.Count() == allIds.Distinct().Count();
    }

    public (List<Vector2> startingVertices, List<Edge> centerLine, List<Edge> innerLine, List<Edge> outerLine)
        ExtractEdges(FloorPlanBuilder workingFloorPlan)
    {
        var centerLine = workingFloorPlan.Rooms!
            .SelectMany(edge => edge.Edges!)
            .ToList();

        // Each inner edge runs from the source edge's start to that start plus its normal, so
        // start (2,3) with normal (0,1) gives a segment ending at (2,4); its length is the
        // normal's length.
        var innerLine = centerLine
            .Select(edge => new Edge(VectorExtensions2.ToVector2(EdgeConverter.GetStart(edge)),
                VectorExtensions2.ToVector2(EdgeConverter.GetStart(edge)) + VectorExtensions2.ToVector2(edge.EdgeNormal),
                Edge.EdgeType.StraightLine))
            .ToList();


        return (new List<Vector2>(), centerLine, innerLine, new List<Edge>());
    }
}
