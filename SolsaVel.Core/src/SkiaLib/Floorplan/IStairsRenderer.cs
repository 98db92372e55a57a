/*
 * Adds stairs handling to the shared floor detail renderer: drawing a stair opening inside its
 * room, optionally dimmed, cycling its orientation, and getting or setting its feature type.
 */
using SytaRia.Model.Outputs.Walls;
using SkiaSharp;
using SolsaVel.Core.GarneRio.Post;

namespace SolsaVel.Core.SkiaLib.Floorplan;

public interface IStairsRenderer : IFloorDetailRenderer
{
    public void CycleStairsOrientation(StairOpening stairs);
    public void RenderStairs(SKCanvas canvas, StairOpening stairs, SytaRia.Model.Outputs.Room room, bool dim);
    public void SetStairsType(StairOpening stairs, FloorPlanFeatureType type);
    public FloorPlanFeatureType? GetStairsType(StairOpening stairs);
}
