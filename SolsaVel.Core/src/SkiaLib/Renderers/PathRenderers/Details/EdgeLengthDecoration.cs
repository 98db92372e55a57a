/*
 * Draws a label on each edge reported by the edge label controller, showing either its 1-based
 * side number or its dimension text depending on the line label setting. Each label is drawn
 * inside its own canvas save, rotated to follow the edge and kept upright. A label is skipped when
 * its layer is not visible or the edge is off screen, and, for edges other than the selected one,
 * when the text does not fit. The label colour comes from the layer's colour and is faded
 * according to the selection state.
 */
#nullable enable
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Camera;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class EdgeLengthDecoration : RendererDecoration
{
    Func<bool>? _isExporting;
    Func<int, bool>? _layerIsVisible;
    Func<int, bool>? _isLayerIndexSelected;
    Func<int, SkiaLayerData>? _getLayerData;
    /// <summary>
    /// The controller supplies the labels read on each render; with no controller or no labels
    /// nothing is drawn.
    /// </summary>
    IEdgeLabelController? _edgeLabelController;

    public EdgeLengthDecoration(
        IEdgeLabelController edgeLabelController,
        Func<bool>? isExporting = null,
        Func<int, bool>? layerIsVisible = null,
        Func<int, bool>? isLayerIndexSelected = null,
        Func<int, SkiaLayerData>? getLayerData = null)
    {
        _edgeLabelController = edgeLabelController;
        _isExporting = isExporting;
        _isLayerIndexSelected = isLayerIndexSelected;
        _getLayerData = getLayerData;
        _layerIsVisible = layerIsVisible;
    }

    public override DetailLayer RenderAt => DetailLayer.InFront;

    // Labels on unselected edges are skipped when the text is longer than this fraction of the edge (compared as squared lengths).
    const float _dimLineFactor = .75f;


    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        var lineLabelSetting = MeasurementModeOptionSettings.MMO_Line_Label_Format;
        
        // ReSharper disable once MergeSequentialChecks
        if (!theme.RenderText || lineLabelSetting <= MeasurementModeOptionSettings.LineLabels.None || _edgeLabelController?.ReadOnlyEdgeLabels is not { Count: > 0 })
        {
            return;
        }

        var labels = _edgeLabelController.ReadOnlyEdgeLabels;
        var scale = canvas.TotalMatrix.GetScale();

        var existingTextColor = theme.LabelText.Color;
        for (var i = 0; i < labels.Count; i++)
        {
            var edgeLabel = labels[i];
            // A missing visibility delegate hides every label.
            if (_layerIsVisible?.Invoke(edgeLabel.LayerIndex) != true)
            {
                continue;
            }
            
            using (new SKAutoCanvasRestore(canvas))
            {
                //Before doing anything, need to check if both edges are on screen
                //If not, don't do anything
                var strokeWidth = (theme.LinePaint.StrokeWidth * scale) / 2;
                // A negative offset places the baseline above the edge by half the scaled stroke
                // plus the font descent.
                var offset = -strokeWidth - theme.LabelText.FontMetrics.Descent;

                var startPos = edgeLabel.Start.ToProjVector2(camera);
                var endPos = edgeLabel.End.ToProjVector2(camera);
                var midPoint = startPos + ((endPos - startPos) / 2);

                if (!EdgeOnScreen(startPos, endPos, camera))
                {
                    continue;
                }

                // SideNumber uses the position in the full label list plus one, so labels skipped
                // earlier still use up their numbers. Any setting other than the two listed gives
                // empty text.
                var text = lineLabelSetting switch
                {
                    MeasurementModeOptionSettings.LineLabels.SideNumber => (i + 1).ToString(),
                    MeasurementModeOptionSettings.LineLabels.Dimension => edgeLabel.Text,
                    _ => string.Empty,
                };
                // An edge counts as selected only when both its start and end IDs match in the
                // same order; the reversed edge does not count.
                var isSelectedSegment = SelectionController?.SelectedEdgeData?.Start?.ID == edgeLabel.StartID
                                     && SelectionController?.SelectedEdgeData?.End?.ID == edgeLabel.EndID;

                if (!isSelectedSegment)
                {
                    //Check if line is long enough to render a text.
                    var dx = endPos.X - startPos.X;
                    var dy = endPos.Y - startPos.Y;
                    var hypotSquared = (dx * dx) + (dy * dy);

                    var textLength = theme.LabelText.MeasureText(text) / scale;
                    var textHeight = theme.LabelText.TextSize / scale;
                    var textHypotSquared = (textLength * textLength) + (textHeight * textHeight);

                    // Worked example at scale 1: a 100-pixel edge gives 10000, and 0.75 of that is
                    // 7500. A label 60 wide and 12 tall gives 3600 + 144 = 3744, which fits, while
                    // a label 90 wide gives 8244 and is skipped.
                    if (textHypotSquared > _dimLineFactor * hypotSquared)
                    {
                        continue;
                    }
                }

                var angleBetween = startPos.AngleBetween(endPos);

                // Beyond ±π/2 the label is turned a half turn to stay upright and given a positive
                // offset, so it stays on the same screen side of the edge.
                if (angleBetween is <= (float)-1.5707963267948966 or >= (float)1.5707963267948966)
                {
                    angleBetween += MathF.PI;
                    offset = theme.LabelText.FontMetrics.CapHeight + (strokeWidth * 2);
                }
                
                var isExporting = _isExporting?.Invoke() ?? false;
                
                // Layers without their own colour use the label paint's current colour.
                var paintColor = _getLayerData?.Invoke(edgeLabel.LayerIndex)?.Colour ?? theme.LabelText.Color;
                theme.LabelText.Color = paintColor.AlphaColorForSelectedUI(!isSelectedSegment);
                if (!isSelectedSegment)
                {
                    // For unselected edges this replaces the colour set just above. The
                    // other-layer fade receives true when the label's layer is not selected and no
                    // export is running.
                    theme.LabelText.Color = paintColor.AlphaColorForOtherLayerSelectedUI(_isLayerIndexSelected?.Invoke(edgeLabel.LayerIndex) != true && !isExporting);
                }
                
                // Cancelling the canvas scale keeps labels a fixed screen size, and the restore at
                // the end of the using block undoes these transforms before the next label.
                canvas.Scale(1 / scale, 1 / scale, midPoint.X, midPoint.Y);
                canvas.RotateRadians(angleBetween, midPoint.X, midPoint.Y);
                canvas.Translate(0, offset);

                canvas.DrawText(text, midPoint.X, midPoint.Y, theme.LabelText);
                theme.LabelText.Color = existingTextColor;
            }
        }
    }
}
