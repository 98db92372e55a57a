/*
 * Draws the selected edge of the selected layer in front of other content. The edge is tinted with
 * the layer's colour, or keeps the current line colour when the layer has none, and is
 * alpha-adjusted for selected UI. Arc and circle edges go to the arc renderer and trace edges to
 * the trace renderer. Any other type is drawn as a straight line between the projected start and
 * end points.
 */
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;
using System.Diagnostics;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class SelectedEdgeDecoration(
    ArcPathRenderer arcRenderer,
    TracePathRenderer traceRenderer) : RendererDecoration
{
    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        var layerData = SelectionController?.GetSelectedLayer();
        if (layerData is null)
            return;
        
        var edge = SelectionController?.SelectedEdgeData;
        // An index of -1 counts as no selection, even when edge data is still present.
        if (edge is null || SelectionController?.SelectedEdge == -1)
            return;

        var oldColor = theme.LinePaint.Color;
        theme.LinePaint.Color = layerData.Colour ?? theme.LinePaint.Color;
        theme.LinePaint.AlphaPaintForSelectedUI(false);
        
        switch (edge.Path?.PathType)
        {
            case BravodexPath.BravodexPathType.Arc or BravodexPath.BravodexPathType.Circle:
                // If the matching renderer is null, nothing is drawn for this edge.
                arcRenderer?.RenderSingleEdge(theme, camera, canvas, edge);
                break;
            case BravodexPath.BravodexPathType.SmoothTrace or BravodexPath.BravodexPathType.Trace:
                traceRenderer?.RenderSingleEdge(theme, camera, canvas, edge);
                break;
            default:
            {
                var p1 = ProjectionController.GetProjection(edge.Start, camera, false, layerData.LayerIndex);
                var p2 = ProjectionController.GetProjection(edge.End, camera, false, layerData.LayerIndex);
                canvas.DrawLine(p1.X, p1.Y, p2.X, p2.Y, theme.LinePaint);
                break;
            }
        }

        // The line paint is shared theme state, so its colour is put back here to keep later
        // drawing from inheriting the selection tint.
        theme.LinePaint.Color = oldColor;
    }
}
