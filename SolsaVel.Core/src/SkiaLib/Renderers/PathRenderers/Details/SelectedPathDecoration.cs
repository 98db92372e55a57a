/*
 * Redraws the edges of the selected path using the renderer chosen for its path type, while the
 * colour controller's selection flag is set. Nothing is drawn when no layer or path is selected,
 * when a point is selected, or when no renderer is returned.
 */
using System;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class SelectedPathDecoration(Func<BravodexPath.BravodexPathType, IPathRenderer> getPathRenderer) : RendererDecoration
{
    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        var layerData = SelectionController?.GetSelectedLayer();
        if (layerData is null)
            return;
        
        var point = SelectionController?.GetSelectedPoint();
        if (point is not null)
            return;

        var path = SelectionController?.GetSelectedPath();
        if (path is null)
            return;

        var renderer = getPathRenderer?.Invoke(path.PathType);
        if (renderer is null)
            return;

        // The flag is set only around this one call and cleared right after, so it does not stay
        // on for later drawing.
        ColourController.SelectionActive = true;
        renderer.RenderEdges(theme, camera, canvas, layerData, path);
        ColourController.SelectionActive = false;
    }
}
