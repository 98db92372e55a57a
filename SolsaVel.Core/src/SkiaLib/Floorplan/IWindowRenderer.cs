/*
 * Adds window handling to the shared floor detail renderer: drawing a window inside its room,
 * optionally dimmed, cycling its orientation, and getting or setting its feature type.
 */
using SolsaVel.Core.GarneRio.Post;
using SytaRia.Model.Outputs.Walls;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Floorplan;

public interface IWindowRenderer : IFloorDetailRenderer
{
    public void CycleWindowOrientation(Window window);
    public void RenderWindow(SKCanvas canvas, Window window, SytaRia.Model.Outputs.Room room, bool dim);
    public void SetWindowType(Window window, FloorPlanFeatureType type);
    public FloorPlanFeatureType? GetWindowType(Window window);
}
