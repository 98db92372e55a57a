/*
 * Adds door handling to the shared floor detail renderer: drawing a door inside its room,
 * optionally dimmed, cycling its orientation, and getting or setting its feature type.
 */
using SytaRia.Model.Outputs.Walls;
using SkiaSharp;
using SolsaVel.Core.GarneRio.Post;

namespace SolsaVel.Core.SkiaLib.Floorplan;

public interface IDoorRenderer : IFloorDetailRenderer
{
    public void CycleDoorOrientation(Door door);
    public void RenderDoor(SKCanvas canvas, Door door, SytaRia.Model.Outputs.Room room, bool dim);
    public void SetDoorType(Door door, FloorPlanFeatureType type);
    public FloorPlanFeatureType? GetDoorType(Door door);
}
