/*
 * Copies a Skia image's pixels into a new image; a null image gives null.
 */
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib
{
    public static class SKImageExtensions
    {
        public static SKImage Copy(this SKImage image)
        {
            if (image == null)
                return null;

            return SKImage.FromPixelCopy(image.PeekPixels());
        }
    }
}
