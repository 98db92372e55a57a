/*
 * Checks a FloorPlanBuilder against four rules when compliance is enabled in settings: every room
 * edge lies flat in the XY plane, every room has a measurement direction, each room's edge normals
 * point inward for that direction, and door and window edges match the door and window wall
 * features in number. All checks run and their exceptions are gathered, so one ComplianceException
 * reports every failure at once, while a pass only logs. ExtractEdges pairs the room edges with
 * short normal stubs placed at each edge's centroid.
 */
using System.Numerics;
using SytaRia.Compliance;
using SytaRia.Exceptions;
using SytaRia.Logging;
using SytaRia.Model;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;

internal class FloorPlanComplianceValidator : IFloorPlanStage
{
    public FloorPlanStep Step => FloorPlanStep.SanitizeInput;
    
    public void Validate(FloorPlanBuilder layer)
    {
        // With compliance disabled the method returns before any check runs, and nothing is
        // logged.
        if (!SytaRia.Settings.FloorPlanSettings.ComplianceEnabled) { return; }

        var success = true;
        var exceptions = new List<Exception>();

        if (!EdgesAreParallelToAxes(layer))
        {
            exceptions.Add(new EdgesNotFlattenedException());
        }

        if (!AllSegmentsAreFourSided(layer, out var ses))
        {
            exceptions.AddRange(ses);
        }

        if (!EdgesAreVector(layer, out var evs))
        {
            exceptions.AddRange(evs);
        }

        if (!AllWallTypesAreKnown(layer))
        {
            exceptions.Add(new KnownWallTypesNotSetException());
        }

        success = exceptions.Count == 0;
        
        var fpvr = new ComplianceValidationResult(Step, success, exceptions);

        if (fpvr.Success)
        {
            Diagnostics
                .LogDetailed($"* Compliance validation passed for step {Step} *");
            return;
        }
        
        Diagnostics
            .LogDetailed($"* Compliance validation failed for step {Step} *");

        throw new ComplianceException(fpvr);
    }

    static bool EdgesAreParallelToAxes(FloorPlanBuilder layer)
    {
        return layer.Rooms.SelectMany(ls => ls.Edges)
            .All(IsFlatEdge);
    }

    static bool IsFlatEdge(Edge a)
    {
        // A start is flat when both start forms are null; if only one of them is set, or the 3D
        // start has a nonzero Z or differs from the 2D start, the edge fails. The end is always
        // checked.
        var startFlat = (a.StartXyz == null && a.StartXy == null) ||
                        (a.StartXyz?.Z == 0 && a.StartXyz?.ToVector2() == a.StartXy);
        var endFlat = a.EndXyz.Z == 0 && a.EndXyz.ToVector2() == a.EndXy;
        var normalFlat = a.EdgeNormal.Z == 0;

        return startFlat & endFlat & normalFlat;
    }

    /// <summary>
    /// Checks only that each room's Direction is not None, adding one exception named after each
    /// such room.
    /// </summary>
    static bool AllSegmentsAreFourSided(FloorPlanBuilder layer, out List<MeasurementDirectionNotSetException> exceptions)
    {
        exceptions = [];

        foreach (var ls in layer.Rooms)
        {
            if (ls.Direction == MeasurementDirection.None)
            {
                exceptions.Add(new MeasurementDirectionNotSetException(ls.Name));
            }
        }
        
        return exceptions.Count == 0;
    }
    
    static bool EdgesAreVector(FloorPlanBuilder layer, out List<OutwardNormalsException> exceptions)
    {
        exceptions = [];
        
        foreach (var ls in layer.Rooms)
        {
            if (!ls.Edges.AreNormalsInward(ls.Direction))
            {
                exceptions.Add(new OutwardNormalsException(ls.Name));
            }
        }

        return exceptions.Count == 0;
    }
    
    /// <summary>
    /// Only counts are compared: two door edges against one door feature and one window feature
    /// passes, since 2 equals 2.
    /// </summary>
    static bool AllWallTypesAreKnown(FloorPlanBuilder layer)
    {
        var edges = layer.Rooms
            .SelectMany(ls => ls.Edges)
            .Where(e => e.WallFeature is FeatureType.Door or FeatureType.Window).ToList();
        
        var features = layer.WallFeatures
            .Where(f => f.Value is FeatureType.Door or FeatureType.Window).ToList();

        return edges.Count == features.Count;
    }

    public (List<Vector2> startingVertices, List<Edge> centerLine, List<Edge> innerLine, List<Edge> outerLine) ExtractEdges(FloorPlanBuilder layer)
    {
        List<Edge> edges = layer.Rooms.SelectMany(ls => ls.Edges).ToList();
        // Each stub runs from the edge's centroid to the centroid plus its normal in 2D, so a
        // centroid of (2,0) with a normal of (0,1) gives a stub from (2,0) to (2,1).
        List<Edge> features = edges.Select(e => new Edge(
            EdgeConverter.Centroid(e).ToVector2(),
            EdgeConverter.Centroid(e).ToVector2() + e.EdgeNormal.ToVector2(),
            Edge.EdgeType.StraightLine)).ToList();

        // The starting vertices and the outer line are returned empty.
        return ([], edges, features, []);
    }
}
