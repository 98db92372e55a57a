/*
 * Draws a square marker at the result start point of each visible layer. Each marker is coloured
 * by the colour controller, using the point and the path whose first point has the same ID. The
 * shared point paint's colour and blend mode change for each marker and are restored once after
 * the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class StartPointDecoration(
    Func<int, bool> layerIsVisible = null,
    Func<List<SkiaLayerData>> getLayers = null) : RendererDecoration
{
    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        var layers = getLayers?.Invoke();
        if (layers?.Any() != true) return;

        var paint = theme.PointPaint;
        var oldColor = paint.Color;
        var oldBlendMode = paint.BlendMode;
        
        foreach (var layer in layers)
        {
            // A null visibility callback counts as not visible, so without it no layer is drawn.
            if (layerIsVisible?.Invoke(layer.LayerIndex) != true)
                continue;
            
            var point = layer?.Result?.StartPoint;
            
            if (point == null)
                continue;

            var path = layer?.Paths?.FirstOrDefault(x => x.FirstPoint?.ID == point?.ID);
            var xy = ProjectionController.GetProjection(point, camera, false, layer.LayerIndex);

            // Src blend replaces the pixels under the square instead of blending with them.
            paint.BlendMode = SKBlendMode.Src;
            paint.Color = ColourController.GetColor(point, path, layer, false);
            // The square is centred on the projected point, and each side is twice the node
            // radius.
            canvas.DrawRect(xy.X - theme.NodeRadius, xy.Y - theme.NodeRadius, theme.NodeRadius * 2,
                theme.NodeRadius * 2, theme.PointPaint);
            
        }
        
        paint.Color = oldColor;
        paint.BlendMode = oldBlendMode;
    }
}
