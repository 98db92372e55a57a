/*
 * Draws radius lines behind the paths for every Circle and Arc path in the visible layers. Each
 * line runs from the arc's centre point to its first arc point. A Circle also gets a second line
 * to its last arc point. All drawing goes through the arc path renderer returned by the delegate;
 * without that renderer, or without any layers, nothing is drawn.
 */
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class ArcRadiiDecoration : RendererDecoration
{
    private readonly Func<List<SkiaLayerData>>? getLayers;
    /// <summary>
    /// Called with a layer index. A layer is drawn only when this returns true, so a null delegate
    /// skips every layer.
    /// </summary>
    private readonly Func<int, bool>? layerIsVisible;
    private readonly Func<ArcPathRenderer>? arcPathRenderer;

    public override DetailLayer RenderAt => DetailLayer.Behind;

    public ArcRadiiDecoration(Func<List<SkiaLayerData>>? getLayers = null, Func<int, bool>? layerIsVisible = null, Func<ArcPathRenderer>? arcPathRenderer = null)
    {
        this.getLayers = getLayers;
        this.layerIsVisible = layerIsVisible;
        this.arcPathRenderer = arcPathRenderer;
    }

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        ArcPathRenderer? pathRenderer = arcPathRenderer?.Invoke();
        if (pathRenderer is null)
            return;

        List<SkiaLayerData>? layers = this.getLayers?.Invoke();
        if (layers?.Any() is not true)
            return;

        foreach (SkiaLayerData? layer in layers)
        {
            if (layerIsVisible?.Invoke(layer.LayerIndex) is not true)
                continue;

            foreach (var path in layer.Paths.Where(x => x.PathType is BravodexPath.BravodexPathType.Circle or BravodexPath.BravodexPathType.Arc))
            {
                // Start and end are the first and last points of the path's computed arc result.
                BravodexPoint? startPoint = path.ArcResult?.ArcPoints?.FirstOrDefault();
                BravodexPoint? endPoint = path.ArcResult?.ArcPoints?.LastOrDefault();
                BravodexPoint? centrePointPoint = path.ArcResult?.CentrePoint;

                // A single edge object is reused. It is drawn from centre to start first, then its
                // End is replaced by the last arc point for the second line.
                BravodexPoint tempEndPoint = endPoint;
                BravodexEdge edge = new()
                {
                    Start = centrePointPoint,
                    End = startPoint,
                    Path = path,
                    Layer = layer.LayerIndex
                };

                pathRenderer.RenderRadiiEdge(theme, camera, canvas, layer, path, edge);
                // Arcs get only the start radius; circles get both.
                if (path.PathType is not BravodexPath.BravodexPathType.Circle)
                    continue;

                edge.End = tempEndPoint;
                pathRenderer.RenderRadiiEdge(theme, camera, canvas, layer, path, edge);
            }
        }
    }
}
