/*
 * Marks the selection's edit start point with two circles: one at the node radius in the
 * alter-path point paint and one at the selected-node radius in the alter-path line paint. Nothing
 * is drawn unless both the edit start layer and the point exist, and the layer supplies the layer
 * index used for projection.
 */
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class EditStartPointDecoration : RendererDecoration
{
    
    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        var path = SelectionController?.GetEditStartLayer();
        
        if (path is null)
        {
            return;
        }

        var editStartPoint = SelectionController?.GetEditStartPoint();
        if (editStartPoint is null)
        {
            return;
        }

        var projEditStartPointPos = ProjectionController.GetProjection(editStartPoint, camera, layerIndex: path.LayerIndex);
        canvas.DrawCircle(projEditStartPointPos.X, projEditStartPointPos.Y, theme.NodeRadius, theme.AlterPathPointPaint);
        canvas.DrawCircle(projEditStartPointPos.X, projEditStartPointPos.Y, theme.NodeSelectedRadius, theme.AlterPathLinePaint);
    }
}
