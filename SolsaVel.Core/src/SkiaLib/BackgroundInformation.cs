using SolsaVel.Core.Extensions;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Class containing all information about background image.
    /// All points are in UI coordinates.
    /// </summary>
    public class BackgroundInformation
    {
        /// <summary>
        /// Determines whether the object contains background image.
        /// </summary>
        public bool HasBackground => BackgroundImage != null;

        /// <summary>
        /// Original background image
        /// </summary>
        public SKImage OriginalBackgroundImage { get; set; }

        /// <summary>
        /// Background image (can be rotated or stretched compared to original image).
        /// </summary>
        public SKImage BackgroundImage { get; set; }

        /// <summary>
        /// Rectangle where the background is drawn.
        /// </summary>
        public SKRect BackgroundImageRectPosition { get; set; }

        /// <summary>
        /// Rectangle where the background is drawn for the original image size.
        /// </summary>
        public SKRect OriginalBackgroundImageRectPosition { get; set; }

        /// <summary>
        /// Rotation of background image.
        /// </summary>
        public float BackgroundRotation { get; set; } = 0;

        /// <summary>
        /// Opacity of the background image. 1 - fully visible image, 0 - fully Transparent.
        /// </summary>
        public float BackgroundOpacity { get; set; } = 1f;

        /// <summary>
        /// Flag which determines whether the background image should be rendered.
        /// </summary>
        public bool ShouldRenderBackground { get; set; } = true;

        /// <summary>
        /// Backup canvas matrix. Used to determine the matrix for the background image.
        /// </summary>
        public SKMatrix? BackgroundCanvasMatrix { get; set; }

        /// <summary>
        /// Backup canvas matrix. Used to determine the matrix for the measurements.
        /// </summary>
        public SKMatrix? MeasurementCanvasMatrix { get; set; }

        public BackgroundInformation()
        { }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="info">BackgroundInformation object to copy values from.</param>
        public BackgroundInformation(BackgroundInformation info)
        {
            CopyFrom(info);
        }

        /// <summary>
        /// Copy constructor for serialised structs.
        /// </summary>
        /// <param name="info">SimplifedBackgroundInformation object to copy values from.</param>
        public BackgroundInformation(SimplifedBackgroundInformation info)
        {
            CopyFrom(info);
        }

        /// <summary>
        /// Copies values from another BackgroundInformation object
        /// </summary>
        /// <param name="info">BackgroundInformation object to copy values from.</param>
        public void CopyFrom(BackgroundInformation info)
        {
            // A null source leaves every value of this object unchanged.
            if (info is null)
                return;

            // Only the original goes through Copy(); BackgroundImage is the same reference as in
            // info, so both objects share that image.
            OriginalBackgroundImage = info.OriginalBackgroundImage?.Copy();
            BackgroundImage = info.BackgroundImage;
            BackgroundImageRectPosition = info.BackgroundImageRectPosition;
            OriginalBackgroundImageRectPosition = info.OriginalBackgroundImageRectPosition;
            BackgroundRotation = info.BackgroundRotation;
            BackgroundOpacity = info.BackgroundOpacity;
            BackgroundCanvasMatrix = info.BackgroundCanvasMatrix;
            MeasurementCanvasMatrix = info.MeasurementCanvasMatrix;
            ShouldRenderBackground = info.ShouldRenderBackground;
        }

        /// <summary>
        /// Copies values from serialised object and create a BackgroundInformation object.
        /// </summary>
        /// <param name="info">SimplifedBackgroundInformation object to copy values from.</param>
        public bool CopyFrom(SimplifedBackgroundInformation info)
        {
            // Without image bytes nothing is restored, the other saved values are ignored, and the
            // method still returns true.
            if (info?.BackgroundImageInfo?.Item3 is null)
                return true;
            // Only the encoded bytes are read here; the stored width and height are not, so the
            // size comes from the decoded data.
            var img = SKBitmap.Decode(info.BackgroundImageInfo.Value.Item3);
            BackgroundImage = SKImage.FromBitmap(img.ResizeImage());
            // The original is rebuilt from the restored image, so after loading,
            // ResetAndUseOriginalImage returns to the saved image rather than an earlier original.
            OriginalBackgroundImage = BackgroundImage?.Copy();

            // Unpack tuple for the constructor
            if (info.BackgroundImageRectPosition.HasValue)
            {
                var (left, top, right, bottom) = info.BackgroundImageRectPosition.Value;
                BackgroundImageRectPosition = new SKRect(left, top, right, bottom);
            }
            // With no saved rectangle the current rectangle is kept (empty on a new object), and
            // it also becomes the original rectangle.
            OriginalBackgroundImageRectPosition = BackgroundImageRectPosition;
            // Missing values fall back to the same defaults as Reset and the property
            // initialisers: rotation 0, opacity 1 and rendering on.
            BackgroundRotation = info.BackgroundRotation ?? 0;
            BackgroundOpacity = info.BackgroundOpacity ?? 1;
            // Matrices are set only when saved values exist; otherwise the current ones stay (null
            // on a new object).
            if (info.BackgroundCanvasMatrix?.Values != null)
                BackgroundCanvasMatrix = info.BackgroundCanvasMatrix.ToMatrix().Value;
            if (info.MeasurementCanvasMatrix?.Values != null)
                MeasurementCanvasMatrix = info.MeasurementCanvasMatrix.ToMatrix().Value;
            ShouldRenderBackground = info.ShouldRenderBackground ?? true;
            return true;
        }

        /// <summary>
        /// Clears all values and sets them to default (clears original image as well).
        /// </summary>
        public void ResetAndClearOriginalImage()
        {
            OriginalBackgroundImage = null;
            BackgroundImage = null;
            BackgroundImageRectPosition = SKRect.Empty;
            OriginalBackgroundImageRectPosition = SKRect.Empty;
            Reset();
        }

        /// <summary>
        /// Reset image and use original image
        /// </summary>
        public void ResetAndUseOriginalImage()
        {
            // With no original image, BackgroundImage becomes null and HasBackground false.
            BackgroundImage = OriginalBackgroundImage?.Copy();
            BackgroundImageRectPosition = OriginalBackgroundImageRectPosition;

            Reset();
        }

        /// <summary>
        /// Reset transformations
        /// </summary>
        public void Reset()
        {
            // ShouldRenderBackground, the images and the rectangles are left as they are.
            BackgroundOpacity = 1f;
            BackgroundRotation = 0f;
            BackgroundCanvasMatrix = null;
            MeasurementCanvasMatrix = null;
        }
    }
}
