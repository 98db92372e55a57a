/*
 * For a point waiting to be ignored, finds every path in every layer that contains it. In each
 * such path it draws a dashed segment from the pause point before it, draws a circle on the point,
 * and reports the segment to the visibility controller. The segment takes the layer's colour,
 * adjusted by the colour controller's alpha states. The circle uses the dashed paint unchanged.
 */
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class PendingIgnorePointDecoration : RendererDecoration
{
    private readonly ISkiaVisibiltyController _visibilityController;
    private readonly Func<BravodexPoint> _getPendingIgnorePoint;
    private readonly Func<List<SkiaLayerData>> _getLayers;

    public PendingIgnorePointDecoration(
        ISkiaVisibiltyController visibilityController = null,
        Func<BravodexPoint> getPendingIgnorePoint = null, 
        Func<List<SkiaLayerData>> getLayers = null)
    {
        this._visibilityController = visibilityController;
        this._getPendingIgnorePoint = getPendingIgnorePoint;
        this._getLayers = getLayers;
    }
    
    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        var layers = this._getLayers?.Invoke();
        if (layers?.Any() != true)
        {
            return;
        }

        var pendingIgnorePoint = this._getPendingIgnorePoint?.Invoke();
        if (pendingIgnorePoint == null)
        {
            return;
        }

        foreach (var layer in layers)
        {
            foreach (var path in layer.Paths)
            {
                // Membership is checked by ID, but the position below comes from IndexOf, which
                // uses the list's own equality. A result of -1, or of 0 (the first point, which
                // has no predecessor), is skipped by the index < 1 test.
                if (path.m_PointsPause.All(x => x.ID != pendingIgnorePoint.ID))
                {
                    // Path does not contain the point to ignore
                    continue;
                }

                // The current layer is set before the GetProjection calls below, which take no
                // layer argument.
                ProjectionController.CurrentLayer = layer.LayerIndex;

                var index = path.m_PointsPause.IndexOf(pendingIgnorePoint);
                if (index < 1)
                {
                    continue;
                }
                
                var pointBefore = path.m_PointsPause[index - 1];
                var transBefore = ProjectionController.GetProjection(pointBefore, camera);;
                
                var projPath = new SKPath();
                projPath.MoveTo(transBefore.X, transBefore.Y);
                
                var transPending = ProjectionController.GetProjection(pendingIgnorePoint, camera);
                
                
                projPath.LineTo(transPending.X, transPending.Y);
                
                // RenderSKPathWithPaint restores the paint before returning, so the circle below
                // is drawn with the theme's own dashed colour and blend mode.
                this.RenderSKPathWithPaint(canvas, layer, projPath, theme.DashedLinePaint);
                canvas.DrawCircle(transPending.X, transPending.Y, theme.NodeSelectedRadius, theme.DashedLinePaint);
                
                // When no visibility controller was given, the check is skipped.
                this._visibilityController?.CheckEdgeAndPoints(transBefore, transPending);
            }
        }
    }
    
    /// <summary>
    /// Uses the layer's colour, or the paint's colour if the layer has none, and lets the colour
    /// controller adjust it by reference. It then draws with the Src blend mode, which replaces
    /// destination pixels instead of blending with them. Finally it restores the shared paint's
    /// colour and blend mode.
    /// </summary>
    private void RenderSKPathWithPaint(
        SKCanvas canvas, 
        SkiaLayerData layer,
        SKPath path, 
        SKPaint paint)
    {
        var initColor = paint.Color;
        
        var color = layer.Colour ?? paint.Color;
        var blendMode = paint.BlendMode;
        // ColourController is set only through SetControllers, so that call must come before any
        // Render.
        this.ColourController.ApplyAlphaStates(ref color, layer);
        
        paint.Color = color;
        paint.BlendMode = SKBlendMode.Src;
        
        canvas.DrawPath(path, paint);

        paint.Color = initColor;
        paint.BlendMode = blendMode;
    }
}
