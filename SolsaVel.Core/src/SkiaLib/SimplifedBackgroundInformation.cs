/*
 * Holds a background as plain values for serialisation. CopyFrom stores the current
 * BackgroundImage as JPEG bytes with its size, the rectangle as a tuple and the matrices as
 * SerialisableSKMatrix. ToFullBackgroundInformation builds a BackgroundInformation back from these
 * values.
 */
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib
{
    public class SimplifedBackgroundInformation
    {
        public (int Width, int Height, byte[] ImageBytes)? BackgroundImageInfo { get; set; }
        public (float Left, float Top, float Right, float Bottom)? BackgroundImageRectPosition { get; set; }
        public SKPoint? BackgroundCenter { get; set; }
        public float? BackgroundScale { get; set; }
        public float? BackgroundRotation { get; set; }
        public float? BackgroundOpacity { get; set; } = 1;
        public SerialisableSKMatrix BackgroundCanvasMatrix { get; set; }
        public SerialisableSKMatrix MeasurementCanvasMatrix { get; set; }
        public bool? ShouldRenderBackground { get; set; } = true;

        #region Constructors
        public SimplifedBackgroundInformation() { }

        public SimplifedBackgroundInformation(BackgroundInformation info)
        {
            CopyFrom(info);
        }
        #endregion

        #region Copy Values

        public SimplifedBackgroundInformation CopyFrom(BackgroundInformation info)
        {
            // A null source, or one without a background image, leaves every property as it was,
            // so defaults such as opacity 1 and rendering on remain.
            if(info?.HasBackground != true) 
                return this;
            // Only the possibly rotated or stretched BackgroundImage is encoded, at quality 90.
            // The original image is not stored, and JPEG keeps no transparency.
            var imageData = info.BackgroundImage.Encode(SKEncodedImageFormat.Jpeg, 90);
            var bytes = imageData.ToArray();
            BackgroundImageInfo = (info.BackgroundImage.Width, info.BackgroundImage.Height, bytes);
            var rect = info.BackgroundImageRectPosition;
            BackgroundImageRectPosition = (rect.Left, rect.Top, rect.Right, rect.Bottom);
            BackgroundRotation = info.BackgroundRotation;
            BackgroundOpacity = info.BackgroundOpacity;
            BackgroundCanvasMatrix = new(info.BackgroundCanvasMatrix);
            MeasurementCanvasMatrix = new(info.MeasurementCanvasMatrix);
            ShouldRenderBackground = info.ShouldRenderBackground;
            return this;
        }
        #endregion

        public BackgroundInformation ToFullBackgroundInformation()
        {
            return new BackgroundInformation(this);
        }
    }
}
