/*
 * Marks each visible layer's finish point by drawing it through the renderer of the path that ends
 * there. The theme's point paint is recoloured to LastPointColor for the whole pass and restored
 * at the end. It runs only when the theme asks for last points to be highlighted and at least one
 * layer exists.
 */
#nullable enable
using BravaFen;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class FinishPointDecoration : RendererDecoration
{
    Func<int, bool>? _layerIsVisible;
    Func<List<SkiaLayerData>>? _getLayers;
    Func<Dictionary<BravodexPath.BravodexPathType, IPathRenderer>>? _getPathRenderers;

    public FinishPointDecoration(Func<int, bool>? layerIsVisible = null, Func<List<SkiaLayerData>>? getLayers = null, Func<Dictionary<BravodexPath.BravodexPathType, IPathRenderer>>? getPathRenderers = null)
    {
        _layerIsVisible = layerIsVisible;
        _getLayers = getLayers;
        _getPathRenderers = getPathRenderers;
    }

    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        if (!theme.HighlightLastPoints)
        {
            return;
        }
        
        var layers = _getLayers?.Invoke();
        if (layers is not { Count: > 0 })
        {
            return;
        }

        var pointPaint = theme.PointPaint;

        var existingColor = pointPaint.Color;
        pointPaint.Color = theme.LastPointColor;

        foreach (var layer in layers)
        {
            // A missing visibility delegate skips every layer.
            if(_layerIsVisible?.Invoke(layer.LayerIndex) != true)
            {
                continue;
            }
            
            if (layer.Colour.HasValue)//If the layer is set to a single colour, no special points should display.
            {
                continue;
            }

            var point = layer?.Result?.FinishPoint ?? null;
            if (point is null)
            {
                continue;
            }

            // The finish point is matched to a path by ID, and the first path whose last point has
            // that ID is used.
            var path = layer?.Paths?.FirstOrDefault(x => x.LastPoint?.ID == point?.ID);
            // A layer is skipped when no path ends at its finish point or when that path's type
            // has no renderer.
            if(path is null || _getPathRenderers?.Invoke()?.TryGetValue(path.PathType, out var pathRenderer) != true)
            {
                continue;
            }

            var projectedPos = ProjectionController.GetProjection(point, camera, layerIndex: layer!.LayerIndex);
            pathRenderer?.RenderNode(canvas, projectedPos.X, projectedPos.Y, 
                theme.NodeRadius, pointPaint);
        }
        
        pointPaint.Color = existingColor;
    }
}
