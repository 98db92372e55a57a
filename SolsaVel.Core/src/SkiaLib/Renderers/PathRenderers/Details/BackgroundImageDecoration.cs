/*
 * Draws the background image behind the paths, only in a 2D plan view and only when the image is
 * visible and loaded. The drawing matrix is built from four parts in order: the canvas transform;
 * a camera correction (outside background edit mode only); the saved plan-view rotation; and the
 * image's own matrix, or its edit matrix in background edit mode. The image is then drawn with its
 * opacity. In edit mode the resulting clip bounds are stored back on the image.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.ViewModels.Measurement;
using SkiaSharp;
using System.Numerics;
using BravaFen;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class BackgroundImageDecoration : RendererDecoration
{
    private readonly Func<List<SkiaLayerData>>? getLayers;
    private readonly Func<EditMode>? getEditMode;
    private readonly Func<ViewInformation>? getSavedViewInformation;
    private readonly Func<BackgroundImage?>? getBackgroundInformation;

    public override DetailLayer RenderAt => DetailLayer.Behind;

    public BackgroundImageDecoration(Func<List<SkiaLayerData>>? getLayers = null, Func<EditMode>? getEditMode = null, Func<ViewInformation>? getSavedViewInformation = null, Func<BackgroundImage?>? getBackgroundInformation = null)
    {
        this.getLayers = getLayers;
        this.getEditMode = getEditMode;
        this.getSavedViewInformation = getSavedViewInformation;
        this.getBackgroundInformation = getBackgroundInformation;
    }

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        if (camera.ActiveCamera is not Camera2D || camera.Projection != ProjectionModeEnum.PlanView)
            return;

        BackgroundImage? backgroundInformation = this.getBackgroundInformation?.Invoke();
        if (backgroundInformation?.Visible is not true || backgroundInformation?.Image is null)
            return;

        bool isInEditMode = this.getEditMode?.Invoke() == EditMode.Background;

        // Runs before the image's matrices are read below, using the camera and the current
        // layers.
        backgroundInformation.FixLegacySpace(camera, this.getLayers?.Invoke());

        // Restoring on dispose puts back the canvas matrix that SetMatrix replaces below.
        using (new SKAutoCanvasRestore(canvas))
        {
            SKMatrix totalMatrix = canvas.TotalMatrix;

            if (!isInEditMode)
            {
                // A camera clone fitted to the world bounds is inverted and multiplied by the live
                // camera. This gives the change from the fitted view to the current one, which is
                // appended to the canvas transform. If the fitted matrix can't be inverted,
                // nothing is drawn.
                Geometry.Camera cameraClone = camera.ActiveCamera.Clone();
                cameraClone.LookAt(camera.WorldBounds);
                if (!Matrix4x4.Invert((Matrix4x4)cameraClone, out Matrix4x4 inverted))
                    return;

                Matrix4x4 cameraTransform = inverted * (Matrix4x4)camera.ActiveCamera;
                totalMatrix = SKMatrix.Concat(totalMatrix, cameraTransform.ToSKMatrix());
            }

            float? defaultRotation = this.getSavedViewInformation?.Invoke()?.GetDefaultRotation(ProjectionModeEnum.PlanView);
            float rotation = defaultRotation ?? 0.0f;
            totalMatrix = SKMatrix.Concat(totalMatrix, SKMatrix.CreateRotation(rotation));

            totalMatrix = SKMatrix.Concat(totalMatrix, isInEditMode ? backgroundInformation.EditMatrix : backgroundInformation.Matrix);

            SKColor color = theme.BitmapPaintMediumQuality.Color;
            float? imageOpacity = backgroundInformation.Opacity;
            float opacity = imageOpacity ?? 1f;
            // Opacity from 0 to 1 becomes an alpha byte; for example, 0.5 gives 127. A missing
            // opacity means fully opaque. The shared paint's color is restored after drawing.
            theme.BitmapPaintMediumQuality.Color = color.WithAlpha((byte)(255f * opacity));

            canvas.SetMatrix(totalMatrix);
            canvas.DrawImage(backgroundInformation.Image, SKPoint.Empty, theme.BitmapPaintMediumQuality);

            theme.BitmapPaintMediumQuality.Color = color;

            if (isInEditMode)
            {
                // The local clip bounds, taken under the image's edit matrix, are saved on the
                // image.
                backgroundInformation.EditClipRegion = canvas.LocalClipBounds;
            }
        }
    }
}
