using SolsaVel.Core.Logging;
using SkiaSharp;

namespace SolsaVel.Core.Extensions;

public static class ImageExtensions
{
    private static readonly int _maxImageDimensionSizeImage = 1920;

    private static readonly int _maxImageDimensionSizeLogo = 1024;

    public static SKBitmap ResizeLogo(this SKBitmap bitmap)
    {
        return bitmap.ResizeImage(_maxImageDimensionSizeLogo);
    }

    public static SKBitmap ResizeImage(this SKBitmap bitmap)
    {
        return bitmap.ResizeImage(_maxImageDimensionSizeImage);
    }

    public static SKBitmap ResizeImage(
        this SKBitmap bitmap, int maxDimensionSize)
    {
        // An image already within the limit on both sides is returned as the same instance, not a
        // new bitmap.
        if (bitmap.Width <= maxDimensionSize
            && bitmap.Height <= maxDimensionSize)
        {
            return bitmap;
        }

        var width = (float) bitmap.Width;
        var height = (float) bitmap.Height;

        // attempt to find the quotient to divide by
        float quotient;

        // determine which is the most out of bounds and resize based on that
        if (width > height)
        {
            // The longer side sets the quotient so that it lands on the limit and the aspect ratio
            // is kept. For example, 3840x2160 at 1920 gives a quotient of 2 and a size of
            // 1920x1080.
            quotient = width / maxDimensionSize;
        }
        else
        {
            quotient = height / maxDimensionSize;
        }

        // we can now find our new dimensions
        var newWidth = (int) (bitmap.Width / quotient);
        // The int casts truncate, so a side can end up one pixel shorter than the exact ratio.
        var newHeight = (int) (bitmap.Height / quotient);
        var newImageInfo = new SKImageInfo(newWidth, newHeight);

        Logger.Singleton.Warn("ImageExtensions",
            $"Resizing image from {width}x{height} to {newWidth}x{newHeight}");

        // finally attempt to resize the image and return it
        return bitmap.Resize(newImageInfo, SKFilterQuality.High);
    }
}
