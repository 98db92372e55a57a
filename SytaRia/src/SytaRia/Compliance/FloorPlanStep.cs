/*
 * Names the floor plan pipeline steps; the compliance validator reports under SanitizeInput.
 */
namespace SytaRia.Compliance;

public enum FloorPlanStep
{
    None,
    Input,
    SanitizeInput,
    CalculateWallCenters,
    ConsolidateWalls,
    CalculateWallBoundaries,
    Output
}
