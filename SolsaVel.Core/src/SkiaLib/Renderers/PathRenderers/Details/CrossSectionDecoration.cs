/*
 * Draws the cross-section line between the selection's edit start point and its selected point,
 * using the dashed paint in the theme's selected colour, and labels it with its 3D length. The
 * label text is cached in fields and rebuilt only when either endpoint changes. RenderEdgeLength
 * places the text at the line's midpoint, turned to follow the line.
 */
#nullable enable
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Camera;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Utilities;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class CrossSectionDecoration : RendererDecoration
{
    public override DetailLayer RenderAt => DetailLayer.InFront;

    /// <summary>
    /// These hold the endpoints of the last measured cross-section and decide when
    /// _crossSectionString must be recomputed.
    /// </summary>
    private BravodexPoint? _crossSectionStart;
    private BravodexPoint? _crossSectionEnd;
    private string _crossSectionString = string.Empty;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        var selectedLayer = SelectionController?.GetSelectedLayer();
        var crossSectionStart = SelectionController?.GetEditStartPoint();
        var crossSectionEnd = SelectionController?.GetSelectedPoint();

        // Without a selected layer and both points there is no cross-section, so the cached
        // endpoints are cleared and the next valid pair recomputes the text.
        if (crossSectionStart is null || crossSectionEnd is null || selectedLayer is null)
        {
            _crossSectionStart = null!;
            _crossSectionEnd = null!;
            return;
        }
        
        var crossSectionColour = theme.SelectedColor;
        var crossSectionRegionPaint = theme.DashedLinePaint;
        var existingColor = crossSectionRegionPaint.Color;
        crossSectionRegionPaint.Color = crossSectionColour;

        // If no projection controller is set, both ends fall back to the origin.
        var projectedStartPos = ProjectionController?.GetProjection(crossSectionStart, camera, layerIndex: selectedLayer.LayerIndex) ?? Vector2.Zero;
        var projectedEndPos = ProjectionController?.GetProjection(crossSectionEnd, camera, layerIndex: selectedLayer.LayerIndex) ?? Vector2.Zero;

        // A line that is off screen is not drawn; the paint colour is restored and the cached text
        // is left as it was.
        if (!EdgeOnScreen(projectedStartPos, projectedEndPos, camera))
        {
            crossSectionRegionPaint.Color = existingColor;
            return;
        }
        
        canvas.DrawLine(projectedStartPos.X, projectedStartPos.Y, projectedEndPos.X, projectedEndPos.Y, crossSectionRegionPaint);
        crossSectionRegionPaint.Color = existingColor;

        if (_crossSectionStart != crossSectionStart || _crossSectionEnd != crossSectionEnd)
        {
            _crossSectionStart = crossSectionStart;
            _crossSectionEnd = crossSectionEnd;
            // The distance is measured between the 3D positions, not between the projected screen
            // points.
            _crossSectionString =
                SkiaLibUtils.GetLengthText(SkiaLibUtils.Distance(crossSectionStart.ToVector3(), crossSectionEnd.ToVector3())); 
        }
            
        RenderEdgeLength(canvas, theme, camera, projectedStartPos, projectedEndPos);
    }
    
    private void RenderEdgeLength(SKCanvas canvas, SkiaTheme theme, SkiaCamera camera, Vector2 startPos, Vector2 endPos)
    {
        // The canvas restore undoes the scale, rotation and translation below once the label is
        // drawn.
        using (new SKAutoCanvasRestore(canvas))
        {
            var matrix = canvas.TotalMatrix;
            var scale = matrix.GetScale();

            var strokeWidth = (theme.LinePaint.StrokeWidth * scale) / 2;
            // A negative offset lifts the baseline above the line by half the scaled stroke width
            // plus the font descent.
            var offset = -strokeWidth - theme.LabelText.FontMetrics.Descent;

            var midPoint = startPos + ((endPos - startPos) / 2);
            var angleBetween = startPos.AngleBetween(endPos);

            // At or beyond ±π/2 the text would read upside down, so it is turned a half turn. The
            // offset then becomes positive, cap height plus the full stroke, which keeps the label
            // on the same screen side of the line.
            if (angleBetween is <= (float)-1.5707963267948966 or >= (float)1.5707963267948966)
            {
                angleBetween += MathF.PI;
                offset = theme.LabelText.FontMetrics.CapHeight + (strokeWidth * 2);
            }
            
            var existingTextColor = theme.LabelText.Color;
            theme.LabelText.AlphaPaintForSelectedUI(false);

            // Scaling by 1/scale around the midpoint cancels the canvas zoom, so the label keeps a
            // fixed size.
            canvas.Scale(1 / scale, 1 / scale, midPoint.X, midPoint.Y);
            canvas.RotateRadians(angleBetween, midPoint.X, midPoint.Y);
            canvas.Translate(0, offset);

            canvas.DrawText(_crossSectionString, midPoint.X, midPoint.Y, theme.LabelText);
            theme.LabelText.Color = existingTextColor;
        }
    }
}
