/*
 * Maps a path point to 2D canvas coordinates through the camera, optionally as its ground point
 * and for a chosen layer.
 */
using SolsaVel.Core.SkiaLib.Camera;
using BravaFen;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.State;

public interface IProjectionController
{
    public int CurrentLayer { get; set; }
    public void PrerenderSetup();
    /// <summary>
    /// With layerIndex left at -1 the call names no layer, unlike any real index, which is zero or
    /// more.
    /// </summary>
    public Vector2 GetProjection(BravodexPoint point, SkiaCamera camera, bool groundPoint = false, int layerIndex = -1);
}
