/*
 * Wraps another ISkiaRenderer so that its measurement drawing becomes part of a PDF page. Render
 * lets the wrapped renderer draw first and then runs the page renderer's own pass over it.
 * Drawing-data changes, the background image and the active camera are passed to or read from the
 * wrapped renderer when it supports them. For a ContourRenderer, the banner shows the area and cut
 * volume given through SetAreaAndVolumeHeader.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.ViewModels.Export.PDFPages;
using BravaFen;
using BravaFen.Delaunay;
using ZalleVik;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib;

public class PDFMeasurementPageRenderer : PDFPageRenderer, IExportMeasurementWrapper
{
    public ISkiaRenderer MeasurementRenderer { get; private set; }

    private float SurfaceArea { get; set; }
    private Volume SurfaceVolume { get; set; }

    /// <summary>
    /// This is null when the wrapped renderer is not a camera renderer or has no camera.
    /// </summary>
    public override Geometry.Camera ActiveCamera => (MeasurementRenderer as ISkiaCameraRenderer)?.Camera?.ActiveCamera;

    public PDFMeasurementPageRenderer(ISkiaRenderer measurementRenderer,
                                       SkiaTheme theme) : base(theme)
    {
        // Turned off so the base pass does not wipe what the wrapped renderer drew just before it
        // in Render.
        ClearOnRender = false;
        MeasurementRenderer = measurementRenderer;
    }

    public void SetBackgroundImage(BackgroundImage background)
    {
        // Renderers without background support ignore the image.
        if (MeasurementRenderer is ISkiaBackgroundRenderer backgroundRenderer)
            backgroundRenderer.Background = background;
    }

    public override void OnDrawingDataChanged(SkiaDrawingEventArgs e)
    {
        base.OnDrawingDataChanged(e);
        MeasurementRenderer?.OnDrawingDataChanged(e);
    }

    /// <summary>
    /// Call this before rendering a contour page; the values are only used in the banner text.
    /// </summary>
    public void SetAreaAndVolumeHeader(float surfaceArea, Volume surfaceVolume)
    {
        SurfaceArea = surfaceArea;
        SurfaceVolume = surfaceVolume;
    }

    public override void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        // The wrapped drawing goes first so that the page decorations from the base pass land on
        // top.
        MeasurementRenderer?.Render(canvas, angleInRadians, center, scale);
        base.Render(canvas, angleInRadians, center, scale);
    }

    protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        base.DoRender(canvas, angleInRadians, center, scale);

        // The text is drawn only when a wrapped renderer exists and reports false; a null renderer
        // gives null, which is not equal to false.
        if (MeasurementRenderer?.IsDrawingVisible == false && Theme.DisplayDrawingMissingText)
            RenderMissingMeasurementText(canvas);
    }

    protected override string GetPdfBannerResultText()
    {
        if (MeasurementRenderer is ContourRenderer)
        {
            var text = SkiaLibUtils.GetAreaText(SurfaceArea);
            // This produces area text followed by the cut volume in parentheses.
            text += " (" + SkiaLibUtils.GetVolumeText(SurfaceVolume.CutVolume) + ")";
            return text;
        }

        return base.GetPdfBannerResultText();
    }
}
