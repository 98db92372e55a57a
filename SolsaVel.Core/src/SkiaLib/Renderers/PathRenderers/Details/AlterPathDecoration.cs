/*
 * When the edit mode is Start and a layer and a point are selected, draws part of the selected
 * layer's paths in the theme's alter-path color. The drawn part runs from the layer result's start
 * point up to the selected point. Three shared theme paints are recolored first and restored at
 * the end. The method walks each path's m_PointsPause in order and draws a node for every point
 * from the start point onward. It then draws edges up to the selected point. Paths whose type has
 * no renderer in the map are skipped.
 */
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.ViewModels.Measurement;
using BravaFen;
using SkiaSharp;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class AlterPathDecoration : RendererDecoration
{
    /// <summary>
    /// Invoked on every render, so the map can change between frames. A null delegate or null map
    /// means no path is drawn.
    /// </summary>
    private readonly Func<Dictionary<BravodexPath.BravodexPathType, IPathRenderer>>? getPathRenderers;
    private readonly Func<EditMode>? getEditMode;

    public override DetailLayer RenderAt => DetailLayer.InFront;

    public AlterPathDecoration(Func<Dictionary<BravodexPath.BravodexPathType, IPathRenderer>>? getPathRenderers = null, Func<EditMode>? getEditMode = null)
    {
        this.getPathRenderers = getPathRenderers;
        this.getEditMode = getEditMode;
    }

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        // A null edit-mode delegate yields null, which is not equal to Start, so nothing is drawn.
        if (this.getEditMode?.Invoke() != EditMode.Start)
            return;

        SkiaLayerData? layer = this.SelectionController?.GetSelectedLayer();
        if (layer is null)
            return;

        BravodexPoint? selectedPoint = this.SelectionController?.GetSelectedPoint();
        if (selectedPoint is null)
            return;

        // These paints are shared with other renderers, so their colors are saved here and put
        // back after the loop.
        SKColor pointPaintColor = theme.PointPaint.Color;
        SKColor linePaintColor = theme.LinePaint.Color;
        SKColor dottedLinePaintColor = theme.DottedLineThickPaint.Color;

        theme.PointPaint.Color = theme.AlterPathColor;
        theme.LinePaint.Color = theme.AlterPathColor;
        theme.DottedLineThickPaint.Color = theme.AlterPathColor;

        // Both flags carry across paths. Once the start point is seen, later paths draw from their
        // first point. Once the selected point is reached, every loop stops.
        bool shouldRenderLine = false;
        bool shouldBreakRenderLoop = false;
        IPathRenderer? pathRenderer = null;
        foreach (BravodexPath path in layer.Paths)
        {
            if (this.getPathRenderers?.Invoke()?.TryGetValue(path.PathType, out pathRenderer) is not true)
                continue;

            foreach (BravodexPoint point in path.m_PointsPause)
            {
                // The |= keeps drawing on after the start point has passed. For example, with
                // points A, B, C and start B, A is skipped while B and C are drawn.
                shouldRenderLine |= point.ID == layer.Result?.StartPoint?.ID;
                if (!shouldRenderLine)
                    continue;

                // Without a projection controller the node is drawn at the origin.
                Vector2 projection = this.ProjectionController?.GetProjection(point, camera, false, layer.LayerIndex) ?? Vector2.Zero;
                pathRenderer.RenderNode(canvas, projection.X, projection.Y, theme.NodeRadius, theme.AlterPathPointPaint);

                shouldBreakRenderLoop |= point.ID == selectedPoint.ID;
                if (!shouldBreakRenderLoop)
                    continue;

                // Edges are drawn only up to the selected point's ID, then both loops end.
                pathRenderer.RenderEdgesUpTo(theme, camera, canvas, layer, path, point.ID);
                break;
            }

            if (shouldBreakRenderLoop)
                break;

            // Reached only when the selected point was not in this path. int.MaxValue is passed as
            // the limit ID for the path's edges, and the walk moves on to the next path.
            if (shouldRenderLine)
                pathRenderer.RenderEdgesUpTo(theme, camera, canvas, layer, path, int.MaxValue);
        }

        theme.PointPaint.Color = pointPaintColor;
        theme.LinePaint.Color = linePaintColor;
        theme.DottedLineThickPaint.Color = dottedLinePaintColor;
    }
}
