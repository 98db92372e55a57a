/*
 * Highlights coach feedback warnings on top of the drawn paths. Render pulls the layers, the
 * warnings and the active warning through the injected delegates and walks each path's points. For
 * every point whose highest warning level is above Tip, it draws the node through the path's own
 * renderer and draws the edge back to the previous point via RenderWarningEdge. Four theme paints
 * are recoloured per point and put back once the walk ends, and the theme's HighlightWarnings flag
 * is cleared for the whole walk.
 */
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using BravaFen;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class CoachFeedbackDecoration : RendererDecoration
{
    /// <summary>
    /// A null isActive, getWarnings or getLayers makes Render return at once. A null
    /// getPathRenderers makes every path get skipped, and a null getActiveWarning just passes null
    /// on as the active warning.
    /// </summary>
    Func<bool> _isActive;
    Func<List<SkiaLayerData>> _getLayers;
    Func<List<IFeedbackItem>> _getWarnings;
    Func<IFeedbackItem> _getActiveWarning;
    Func<Dictionary<BravodexPath.BravodexPathType, IPathRenderer>> _getPathRenderers;

    public CoachFeedbackDecoration(Func<bool> isActive = null, Func<List<SkiaLayerData>> getLayers = null, Func<List<IFeedbackItem>> getWarnings = null, Func<IFeedbackItem> getActiveWarning = null, Func<Dictionary<BravodexPath.BravodexPathType, IPathRenderer>> getPathRenderers = null)
    {
        _isActive = isActive;
        _getLayers = getLayers;
        _getWarnings = getWarnings;
        _getActiveWarning = getActiveWarning;
        _getPathRenderers = getPathRenderers;
    }

    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        // ReSharper disable once InvertIf
        if (!theme.HighlightWarnings || (!_isActive?.Invoke() ?? true))
        {
            return;
        }

        var warnings = _getWarnings?.Invoke();
        if (warnings is not { Count: > 0 })
        {
            return;
        }

        var layers = _getLayers?.Invoke();
        if (layers is not { Count: > 0 })
        {
            return;
        }

        // The flag stays off while the warning nodes and edges are drawn and is set back to true
        // at the end, which is the value it must have had to get past the first check.
        theme.HighlightWarnings = false;

        var existingPointPaintColor = theme.WarningPointPaint.Color;
        var existingLinePaintColor = theme.LinePaint.Color;
        var existingDottedLineThickPaintColor = theme.DottedLineThickPaint.Color;
        var existingDashedLineLinePaintColor = theme.DashedLinePaint.Color;

        var warning = _getActiveWarning?.Invoke();
        // Both colours keep the warning paint's hue: alpha 255 (fully opaque) for points the
        // active warning applies to, and alpha 96 (about 38% opacity) for points under other
        // warnings.
        var activeWarningColor = theme.WarningPointPaint.Color.WithAlpha(255);
        var inactiveWarningColor = theme.WarningPointPaint.Color.WithAlpha(96);

        foreach (var layer in layers)
        {
            foreach (var path in layer.Paths)
            {
                // The renderer map is fetched for each path, and a path whose type has no renderer
                // is skipped entirely.
                if (_getPathRenderers?.Invoke()?.TryGetValue(path.PathType, out var pathRenderer) != true)
                {
                    continue;
                }

                BravodexPoint previousPoint = null;
                foreach (var point in path.m_PointsPause)
                {
                    var pointWarning = SkiaLibUtils.HighestWarningLevelForPoint(point, warnings);
                    // Points with no warning or only a tip are not drawn but still become the
                    // previous point, so the next warned point draws its edge back to them.
                    if (pointWarning is FeedbackLevel.None or FeedbackLevel.Tip)
                    {
                        previousPoint = point;
                        continue;
                    }

                    var warningApplies = SkiaLibUtils.DoesWarningApplyToPoint(point, warning, warnings);
                    // Node and edge share one colour, chosen by whether this point is covered by
                    // the active warning.
                    theme.WarningPointPaint.Color = warningApplies ? activeWarningColor : inactiveWarningColor;
                    theme.LinePaint.Color = warningApplies ? activeWarningColor : inactiveWarningColor;
                    theme.DottedLineThickPaint.Color = warningApplies ? activeWarningColor : inactiveWarningColor;
                    theme.DashedLinePaint.Color = warningApplies ? activeWarningColor : inactiveWarningColor;

                    var projectedPos = ProjectionController.GetProjection(point, camera, layerIndex: layer.LayerIndex);
                    pathRenderer?.RenderNode(canvas, projectedPos.X, projectedPos.Y,
                        theme.NodeRadius, theme.WarningPointPaint);

                    // The edge runs from the preceding point of the same path to this warned
                    // point, so the first point of a path has no incoming edge.
                    if (previousPoint != null)
                    {
                        RenderWarningEdge(previousPoint, point, layer, path, pathRenderer, theme, canvas, camera);
                    }
                    previousPoint = point;
                }

            }
        }

        // The original colours are restored so the shared theme paints look unchanged to whatever
        // draws after this decoration.
        theme.WarningPointPaint.Color = existingPointPaintColor;
        theme.LinePaint.Color = existingLinePaintColor;
        theme.DottedLineThickPaint.Color = existingDottedLineThickPaintColor;
        theme.DashedLinePaint.Color = existingDashedLineLinePaintColor;

        theme.HighlightWarnings = true;
    }

    /// <summary>
    /// Draws one highlighted edge in the style of its path type, using the paints Render has just
    /// recoloured.
    /// </summary>
    void RenderWarningEdge(BravodexPoint from, BravodexPoint to, SkiaLayerData layer, BravodexPath path, IPathRenderer renderer, SkiaTheme theme, SKCanvas canvas,
        SkiaCamera camera)
    {
        switch (path?.PathType)
        {
            // Point-only paths have no edges to highlight.
            case BravodexPath.BravodexPathType.Null or BravodexPath.BravodexPathType.PointsPath:
                return;
            // Arc and circle edges are drawn curved by the arc renderer; if the renderer is of
            // some other type the case does not match and the edge falls through to a straight
            // line.
            case BravodexPath.BravodexPathType.Arc or BravodexPath.BravodexPathType.Circle
                when renderer is ArcPathRenderer pathRenderer:
                pathRenderer.RenderSingleEdge(theme, camera, canvas,
                    new BravodexEdge { Start = from, End = to, Path = path });
                return;
            case BravodexPath.BravodexPathType.Trace or BravodexPath.BravodexPathType.SmoothTrace
                when renderer is TracePathRenderer pathRenderer:
                pathRenderer.RenderSingleEdge(theme, camera, canvas,
                    new BravodexEdge { Start = from, End = to, Path = path });
                return;
        }

        // Any other path type gets a straight segment between the two projected points in
        // LinePaint.
        var fromProj = ProjectionController.GetProjection(from, camera, layerIndex: layer.LayerIndex);
        var toProj = ProjectionController.GetProjection(to, camera, layerIndex: layer.LayerIndex);
        canvas.DrawLine(fromProj.X, fromProj.Y, toProj.X, toProj.Y, theme.LinePaint);
    }
}
