/*
 * A floor plan stage validates a builder, then returns starting vertices and centre, inner and
 * outer edges.
 */
using System.Numerics;
using SytaRia.Model.Outputs;

internal interface IFloorPlanStage
{
    void Validate(FloorPlanBuilder layer);

    (List<Vector2> startingVertices, List<Edge> centerLine, List<Edge> innerLine, List<Edge> outerLine) ExtractEdges(FloorPlanBuilder layer);
}
