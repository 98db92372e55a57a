/*
 * Contract for drawing a path's geometry. Edges and nodes are either rendered straight onto a
 * canvas or appended into an SKPath for the caller to draw, and rise lines with ground dots are
 * handled the same way. Every call is given the theme or camera and layer it needs, and the
 * renderer is disposable.
 */
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;
using System;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers;

public interface IPathRenderer : IDisposable
{
    public void AppendRiseAndGroundLines(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path);
    public void RenderRiseLineAndGroundDot(BravodexPoint point, SKCanvas canvas, SkiaTheme theme, SkiaCamera camera);
    public void RenderEdges(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path);
    /// <summary>
    /// The pending ignore point lets the appended edges treat one point specially; it matches
    /// ISkiaSelectableRenderer.PendingIgnorePoint.
    /// </summary>
    public void AppendEdges(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path, BravodexPoint pendingIgnorePoint);
    /// <summary>
    /// Like RenderEdges, but limited by the to index instead of covering the whole path.
    /// </summary>
    public void RenderEdgesUpTo(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path, int to);
    public void RenderNodes(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path);
    /// <summary>
    /// Takes raw coordinates, radius and paint, so a node can be drawn without any path, layer or
    /// camera.
    /// </summary>
    public void RenderNode(SKCanvas canvas, float x, float y, float radius, SKPaint paint);
}
