/*
 * Draws the selected point of the selected layer. Colours come from the edit mode: Start mode uses
 * the alter-path colour, other modes use the layer colour with theme fallbacks, and Paths mode
 * also adjusts them for the selected path. These colours are written into shared theme paints.
 * With the selection flag set, the node is drawn by the renderer for the point's kind and then a
 * selected-radius circle is drawn on top; in Free3D projection with no edit mode, trace points
 * also get a rise line and ground dot. All changed paint colours and the flag are reset at the
 * end.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.ViewModels.Measurement;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

/// <summary>
/// Renders the node that the user has selected.
/// </summary>
public class SelectedPointDecoration(
    Func<ProjectionModeEnum?> getCurrentProjection = null,
    Func<System.Collections.Generic.Dictionary<BravodexPath.BravodexPathType, IPathRenderer>> getPathRenderers = null,
    Func<EditMode> getEditMode = null) : RendererDecoration
{
    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        var layerData = SelectionController?.GetSelectedLayer();
        if (layerData is null)
            return;
        
        var point = SelectionController?.GetSelectedPoint();
        if (point is null)
            return;
        
        var xy = ProjectionController.GetProjection(point, camera,
            false, layerData.LayerIndex);

        var oldPointColor = theme.PointPaint.Color;
        var oldIgnorePointColor = theme.IgnorePointPaint.Color;
        var oldSelectedLineColor = theme.SelectedLinePaint.Color;
        var oldDottedLineColor = theme.DottedLinePaint.Color;
        var selectedPointRenderer = GetSelectedPointRenderer();

        // Set edge colours to a base that has resolved the opacity problem and is part of this layer
        // The SelectionActive flag tells the iterator to alpha paint the correct selected colour.
        var pointColor = getEditMode?.Invoke() == EditMode.Start
            ? theme.AlterPathColor
            : layerData.Colour ?? theme.SkiaColor;
        // The ignore-point colour follows the same rule as the point colour. The selected colour
        // differs only in falling back to the theme's selected colour when the layer has no
        // colour.
        var ignorePointColor = getEditMode?.Invoke() == EditMode.Start
            ? theme.AlterPathColor
            : layerData.Colour ?? theme.SkiaColor;
        var selectedColor = getEditMode?.Invoke() == EditMode.Start
            ? theme.AlterPathColor
            : layerData.Colour ?? theme.SelectedColor;

        // In Paths mode the three colours are adjusted for the selected path, if there is one. In
        // other modes the values above stand.
        if (getEditMode?.Invoke() == EditMode.Paths)
        {
            var selectedPath = SelectionController?.GetSelectedPath();
            if (selectedPath is not null)
            {
                ColourController.ApplyMultiPathColour(ref pointColor, selectedPath);
                ColourController.ApplyMultiPathColour(ref ignorePointColor, selectedPath);
                ColourController.ApplyMultiPathColour(ref selectedColor, selectedPath);
            }
        }

        // These paints are shared theme state, which is why their old colours were saved above and
        // are written back at the end.
        theme.PointPaint.Color = pointColor;
        theme.IgnorePointPaint.Color = ignorePointColor;
        theme.SelectedLinePaint.Color = selectedColor;
        theme.DottedLinePaint.Color = selectedColor;
        ColourController.SelectionActive = true;
        
        // Special case: rise lines for path modes.
        // Render a ground dot for an extra reference.
        if (getCurrentProjection?.Invoke() == ProjectionModeEnum.Free3D && getEditMode?.Invoke() == EditMode.None) // Only in none mode...
        {
            // The point's path type is the type of the first path in the layer that contains it.
            // Rise lines are drawn only for the two trace types.
            var pathType = PathTypeForPoint(point);
            if (pathType is BravodexPath.BravodexPathType.SmoothTrace or BravodexPath.BravodexPathType.Trace)
            {
                selectedPointRenderer?.RenderRiseLineAndGroundDot(point, canvas, theme, camera);
            }
        }
            
        var borderPaint = theme.PointPaint;
        var selectedPaint = theme.SelectedLinePaint;
        // The node is drawn first and the selected circle after, so the circle sits on top. A null
        // renderer skips the node, but the circle is still drawn.
        selectedPointRenderer?.RenderNode(canvas, xy.X, xy.Y, theme.NodeRadius, borderPaint);
        canvas.DrawCircle(xy.X, xy.Y, theme.NodeSelectedRadius, selectedPaint);

        ColourController.SelectionActive = false;

        theme.PointPaint.Color = oldPointColor;
        theme.IgnorePointPaint.Color = oldIgnorePointColor;
        theme.SelectedLinePaint.Color = oldSelectedLineColor;
        theme.DottedLinePaint.Color = oldDottedLineColor;
    }

    /// <summary>
    /// Chooses the renderer that draws the node: wall points use the wall renderer, arc or centre
    /// points use the arc renderer, and other points use the renderer for their containing path's
    /// type. Returns null when there is no renderer map, selected point, selected layer or
    /// containing path. A type absent from the map makes the indexer throw KeyNotFoundException.
    /// </summary>
    private IPathRenderer GetSelectedPointRenderer()
    {
        var renderers = getPathRenderers?.Invoke();
        if (renderers is null)
            return null;
        
        var pt = SelectionController?.GetSelectedPoint();
        if (pt is null)
            return null;

        if (pt.IsWallPoint())
            return renderers[BravodexPath.BravodexPathType.Wall];
        
        if (pt.IsArcOrCenterPoint()) // hijack arc edit point types to look like start/end dots
            return renderers[BravodexPath.BravodexPathType.Arc];

        var layerData = SelectionController?.GetSelectedLayer();
        if (layerData is null) 
            return null;
            
        var type = PathTypeForPoint(pt);
        return type is not null ? renderers[type.Value] : null;
    }
    
    /// <summary>
    /// Null when no layer is selected, the layer has no paths, or no path contains the point.
    /// </summary>
    private BravodexPath.BravodexPathType? PathTypeForPoint(BravodexPoint point)
    {
        var layerData = SelectionController?.GetSelectedLayer();
        return layerData?.Paths?.FirstOrDefault(path => path.ContainsPoint(point))?.PathType;
    }
}
