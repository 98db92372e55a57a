/*
 * While new-layer mode is on, highlights the base layer's first point that is default and not
 * extrapolated, using a circle of twice the node radius. During the SetDatum step it also draws a
 * double-width line from that point to the datum point of the layer's result. Each step stops
 * silently at the first missing value, and the Done state draws nothing.
 */
using System.Linq;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SkiaSharp;

public class NewLayerDecoration : RendererDecoration
{
    private readonly Func<SkiaLayerData> _getBaseLayer;
    private readonly Func<bool> _getNewLayerMode;
    private readonly Func<NewLayerState> _getNewLayerState;

    public NewLayerDecoration(
        Func<SkiaLayerData> getBaseLayer = null, 
        Func<bool> getNewLayerMode = null,
        Func<NewLayerState> getNewLayerState = null)
    {
        this._getBaseLayer = getBaseLayer;
        this._getNewLayerMode = getNewLayerMode;
        this._getNewLayerState = getNewLayerState;
    }
    
    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        // If the mode callback is missing or returns false, nothing is drawn.
        if (this._getNewLayerMode?.Invoke() != true)
        {
            return;
        }

        // A missing state callback counts as SetOrigin, so the base highlight is still drawn.
        var state = this._getNewLayerState?.Invoke() ?? NewLayerState.SetOrigin;
        if (state == NewLayerState.Done)
        {
            return;
        }

        var base_ = this._getBaseLayer?.Invoke();
        if (base_ == null)
        {
            return;
        }

        var basePoint = base_?.Points?.FirstOrDefault(x => x.IsDefaultPoint() && !x.IsExtrapolatedPoint());
        if (basePoint == null)
        {
            return;
        }

        // Both projections use the base layer's index, so the highlight and the link line are
        // drawn in the same layer's projection.
        var transBase = ProjectionController.GetProjection(basePoint, camera, false, base_.LayerIndex);
        
        // Highlight base node
        canvas.DrawCircle(transBase.X, transBase.Y, theme.NodeRadius * 2, theme.SelectedPointPaint);

        // Only SetDatum goes on to draw the link; any other state stops after the highlight.
        if (state != NewLayerState.SetDatum)
        {
            return;
        }
        
        // Render link to new datum selection
        var datum = base_?.Result?.DatumPoint;
        if (datum == null)
        {
            return;
        }
        
        var transDatum = ProjectionController.GetProjection(datum, camera, false, base_.LayerIndex);

        // SelectedLinePaint is shared through the theme, so its width is doubled for this one line
        // and halved back: for example 2 becomes 4 and then 2 again.
        theme.SelectedLinePaint.StrokeWidth *= 2;
        canvas.DrawLine(transBase.X, transBase.Y, transDatum.X, transDatum.Y, theme.SelectedLinePaint);
        theme.SelectedLinePaint.StrokeWidth /= 2;
    }
}
