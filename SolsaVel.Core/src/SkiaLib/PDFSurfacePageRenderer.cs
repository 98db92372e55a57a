/*
 * Renders a PDF page that shows a surface bitmap in place of the grid, then draws the inherited
 * header and footer overlay over it. The bitmap and the area and volume shown in the header are
 * set through the setters before rendering. Without a bitmap, only the overlay is drawn.
 */
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using BravaFen.Delaunay;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib;

public class PDFSurfacePageRenderer : PDFPageRenderer
{
    private SKBitmap _surfaceImage;
    
    public PDFSurfacePageRenderer(SkiaTheme theme) : base(theme)
    {
    }

    public float ImageWidthRatio{get;set;}
    public float ImageHeightRatio{get;set;}
    
    private float SurfaceArea { get; set; }
    private Volume SurfaceVolume { get; set; }

    protected virtual float VerticalBias => 1F;
    
    
    public void SetSurfaceImage(SKBitmap bitmap)
    {
        // The previous bitmap is disposed on replacement, so the renderer owns each bitmap passed
        // in.
        _surfaceImage?.Dispose();
        _surfaceImage = bitmap;
    }

    public void SetAreaAndVolumeHeader(float surfaceArea, Volume surfaceVolume)
    {
        SurfaceArea = surfaceArea;
        SurfaceVolume = surfaceVolume;
    }

    protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        RenderSurfaceImage(canvas);
        RenderPDFOverlay(canvas);
    }

    private void RenderSurfaceImage(SKCanvas canvas)
    {
        if (_surfaceImage is null)
        {
            return;
        }

        using (new SKAutoCanvasRestore(canvas))
        {
            canvas.ResetMatrix();

            // Scales the image to a fraction of the page and centres it, e.g. width 1000 with
            // ratio 0.8 gives w 800 and x 100.
            var w = ImageInfo.Width * ImageWidthRatio;
            var h = ImageInfo.Height * ImageHeightRatio;
            var x = (ImageInfo.Width - w) / 2;
            var y = (ImageInfo.Height - h) / 2;
            // Scales only the top offset, so an override below 1 lifts the image upward.
            y *= VerticalBias;
            canvas.DrawBitmap(_surfaceImage, new SKRect(x, y, x + w, y + h), BitmapPaint);
        }
    }

    protected override string GetPdfBannerResultText()
    {
        var result = SkiaLibUtils.GetAreaText(SurfaceArea);
        result += $" ({SkiaLibUtils.GetVolumeText(SurfaceVolume.CutVolume)})";

        return result;
    }
}
