/*
 * Draws one bitmap scaled to the view's full width or height, ignoring pan and zoom, and reports
 * the area and volume it was given as result text. The renderer owns the bitmap and disposes it
 * with itself.
 */
using SolsaVel.Core.Converters;
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib;

public class SurfaceImageRenderer : SkiaRenderer, IExportResultProvider
{
    private SKBitmap? SurfaceImage { get; set; }
    
    private float SurfaceArea { get; set; }

    private float SurfaceVolume { get; set; }

    private readonly BravodexResultToTextConverter _resultTextConverter = new();

    public SurfaceImageRenderer(SKBitmap image, float area, float volume, SkiaTheme theme):base(theme)
    {
        SurfaceImage = image;
        SurfaceArea = area;
        SurfaceVolume = volume;
    }

    public override void Dispose()
    {
        base.Dispose();

        SurfaceImage?.Dispose();
        SurfaceImage = null;
    }

    /// <summary>
    /// Nothing is drawn until an image exists.
    /// </summary>
    protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        if (SurfaceImage == null) return;

        //reset our matrix, because the canvas doesn't need any bravodex movement or zoom (for now)
        using var matrixRestore = new SKAutoCanvasRestore(canvas, true);

        // Resetting to identity makes the destination rectangle be in device pixels from
        // ImageInfo.
        canvas.ResetMatrix();

        //now scale the bitmap to be big enough to fit the screen
        var imageAspectRatio = ((float)SurfaceImage!.Width) / SurfaceImage.Height;

        // A 400x200 image in a 1000x800 view draws at height 1000/2 = 500, so the rectangle is
        // 0,150,1000,500.
        if (ImageInfo.Width >= ImageInfo.Height)
        {
            //landscape
            var width = ImageInfo.Width / imageAspectRatio;
            canvas.DrawBitmap(SurfaceImage, SKRect.Create(0,(ImageInfo.Height - width)/2f, ImageInfo.Width, width), Theme.BitmapPaintHighQuality);
        }
        else
        {
            //portrait
            var height = ImageInfo.Height * imageAspectRatio;
            canvas.DrawBitmap(SurfaceImage,SKRect.Create((ImageInfo.Width - height)/2f,0, height, ImageInfo.Height), Theme.BitmapPaintHighQuality);
        }

    }

    /// <summary>
    /// Produces "area (volume)" using the converter's unit formatting.
    /// </summary>
    public string GetResultText() => $"{_resultTextConverter.GetAreaString(SurfaceArea)} ({_resultTextConverter.GetVolumeString(SurfaceVolume)})";


}
