using System.Numerics;
using SytaRia.Model.Outputs;

/// <summary>
/// A pipeline stage: Validate checks the builder, ExtractEdges turns it into lists.
/// </summary>
internal interface IFloorPlanStage
{
    void Validate(FloorPlanBuilder layer);

    (List<Vector2> externalPoints, List<Edge> edges, List<Edge> features, List<Edge> nodes) ExtractEdges(FloorPlanBuilder layer);
}
