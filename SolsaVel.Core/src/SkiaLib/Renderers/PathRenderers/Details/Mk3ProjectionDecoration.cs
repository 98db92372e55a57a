/*
 * Draws red circles in front of the paths at the display-projected position of every pause point
 * in every path of every layer, under a canvas matrix built from the camera. Each Render first
 * calls TEST2, which recomputes _testMatrix from the extreme points of all layers. Render then
 * combines four things into one canvas transform: centring on the image, the inverse of a look-at
 * clone of the camera composed with the active camera, the saved default rotation, and
 * _testMatrix. Nothing is drawn when there are no layers, when there is no image info, or when the
 * look-at matrix cannot be inverted.
 */
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class Mk3ProjectionDecoration : RendererDecoration
{
    /// <summary>
    /// These callbacks are read at render time. If the layer or image-info callback is missing,
    /// nothing is drawn. If the saved-view callback is missing, the rotation angle becomes 0.
    /// </summary>
    private readonly Func<List<SkiaLayerData>> _getLayers;
    private readonly Func<SKImageInfo> _getImageInfo;
    private readonly Func<ViewInformation> _getSavedViewInformation;
    private readonly Func<BackgroundImage> _getBackgroundInformation;

    public Mk3ProjectionDecoration(
        Func<List<SkiaLayerData>> getLayers = null, 
        Func<SKImageInfo> getImageInfo = null, 
        Func<ViewInformation> getSavedViewInformation = null,
        Func<BackgroundImage> getBackgroundInformation = null)
    {
        this._getLayers = getLayers;
        this._getImageInfo = getImageInfo;
        this._getSavedViewInformation = getSavedViewInformation;
        this._getBackgroundInformation = getBackgroundInformation;

        // The identity value holds until TEST2 computes a matrix. If TEST2 returns early, the
        // previous value is kept.
        this._testMatrix = SKMatrix.Identity;
    }
    
    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        var layers = this._getLayers?.Invoke();
        if (layers?.Any() != true)
        {
            return;
        }
        
        var imageInfo = this._getImageInfo?.Invoke();
        if (imageInfo == null)
        {
            return;
        }

        var background = this._getBackgroundInformation?.Invoke();
        this.TEST2(camera, background);
        
        // LookAt is applied to a clone, so the active camera is left as it is.
        var projMat = camera.ActiveCamera.Clone();
        projMat.LookAt(camera.WorldBounds);
        var projMatInvert = Matrix4x4.Identity;
        if (!Matrix4x4.Invert((Matrix4x4)projMat, out projMatInvert))
        {
            return;
        }
        
        // In System.Numerics row-vector order, this applies the inverse look-at matrix first and
        // the active camera second.
        var transform = projMatInvert * (Matrix4x4)camera.ActiveCamera;
        var angle = this._getSavedViewInformation?.Invoke()?.GetDefaultRotation() ?? 0;
        
        using (new SKAutoCanvasRestore(canvas))
        {
            canvas.ResetMatrix();
            canvas.Scale(camera.CanvasScale);
            // The translation comes after the scale, so it is divided by CanvasScale: a width of
            // 800 at scale 2 translates 200 scaled units, which is 400 pixels.
            canvas.Translate(imageInfo.Value.Width / camera.CanvasScale / 2,
                imageInfo.Value.Height / camera.CanvasScale / 2);

            var t = canvas.TotalMatrix;
            // SKMatrix.Concat(a, b) applies b to points first. A drawn point therefore passes
            // through _testMatrix, then the rotation, then transform, and finally the centring and
            // scaling.
            t = SKMatrix.Concat(t, transform.ToSKMatrix());
            canvas.SetMatrix(t);
            canvas.RotateRadians(angle);
            t = canvas.TotalMatrix;
            t = SKMatrix.Concat(t, this._testMatrix);
            canvas.SetMatrix(t);

            
            using var overall = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColors.Red,
                IsAntialias = true
            };

            // The circle at (0, 0) marks the origin of the transformed space.
            canvas.DrawCircle(0f, 0f, theme.NodeRadius, overall);
            
            foreach (var layer in layers)
            {
                foreach (var path in layer.Paths)
                {
                    foreach (var point in path.m_PointsPause)
                    {
                        // The Y value is negated when display coordinates are placed on the
                        // canvas.
                        canvas.DrawCircle((float)point.ProjXYZ_Display[0], 
                            -(float)point.ProjXYZ_Display[1], theme.NodeRadius, overall);
                    }
                }
            }
        }
    }

    private SKMatrix _testMatrix;
    /// <summary>
    /// Finds the points with the smallest and largest display X and Y. It then builds a matrix that
    /// maps the rectangle they span in flipped display coordinates onto the rectangle the same
    /// points span when projected by a camera reset to the world bounds.
    /// </summary>
    public void TEST2(SkiaCamera camera, BackgroundImage image)
    {
        var layers = this._getLayers?.Invoke();
        if (layers?.Any() != true)
        {
            return;
        }
        
        BravodexPoint minX = null;
        BravodexPoint maxX = null;
        BravodexPoint minY = null;
        BravodexPoint maxY = null;
        // The comparisons are strict, so on a tie the first point found stays. One point can be
        // the extreme on both axes.
        foreach (var point in layers.SelectMany(x => x.Points))
        {
            if (minX == null || point.ProjXYZ_Display[0] < minX.ProjXYZ_Display[0])
            {
                minX = point;
            }
            
            if (maxX == null || point.ProjXYZ_Display[0] > maxX.ProjXYZ_Display[0])
            {
                maxX = point;
            }
            
            if (minY == null || point.ProjXYZ_Display[1] < minY.ProjXYZ_Display[1])
            {
                minY = point;
            }
            
            if (maxY == null || point.ProjXYZ_Display[1] > maxY.ProjXYZ_Display[1])
            {
                maxY = point;
            }
        }
        
        // minX is null only when no layer has any point, and in that case all four extremes are
        // null.
        if (minX == null)
        {
            return;
        }

        var se = minX.ProjXYZ_Display.ToVector2().FlipY();
        var ne = maxX.ProjXYZ_Display.ToVector2().FlipY();
        var nw = minY.ProjXYZ_Display.ToVector2().FlipY();
        var sw = maxY.ProjXYZ_Display.ToVector2().FlipY();
        
        var bou = camera.ActiveCamera.Clone();
        // The clone is reset to the world bounds and rotation 0 before LookAt, so the target
        // rectangle does not depend on the current view.
        bou.Reset(camera.WorldBounds, 0);
        bou.LookAt(camera.WorldBounds);
        var snew = minX.ToProjVector2(bou);
        var nnew = maxX.ToProjVector2(bou);
        var nwnew = minY.ToProjVector2(bou);
        var swnew = maxY.ToProjVector2(bou);
        
        var sr = new SKRect(se.X, nw.Y, ne.X, sw.Y);
        // Both rectangles use the X values of the X extremes and the Y values of the Y extremes.
        // If all points share one X, sr.Width is zero and the X scale below is not finite.
        var dr = new SKRect(snew.X, nwnew.Y, nnew.X, swnew.Y);

        var m = SKMatrix.Identity;
        // Read right to left, a point is first moved so that sr's left-bottom corner is at the
        // origin, then scaled by the ratio of widths and heights, then moved to dr's left-bottom
        // corner. For example, with sr width 10 and dr width 20, X is doubled.
        m = SKMatrix.Concat(m, SKMatrix.CreateTranslation(dr.Left, dr.Bottom));
        m = SKMatrix.Concat(m, SKMatrix.CreateScale(dr.Width / sr.Width, dr.Height / sr.Height));
        m = SKMatrix.Concat(m, SKMatrix.CreateTranslation(-sr.Left, -sr.Bottom));
        
        this._testMatrix = m;
    }
}
