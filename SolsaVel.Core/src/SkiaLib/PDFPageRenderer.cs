using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Strings;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib;

/// <summary>
/// Renders specific elements of a Measurement or Model onto a PDF export page.
/// </summary>
public class PDFPageRenderer : SkiaRenderer
{
    /// <summary>
    /// Only RenderGrid assigns this, and RenderGridScaleMarker uses it as the right edge of the
    /// scale marker. It keeps its last value between renders, and it is 0 until a grid pass sets
    /// it.
    /// </summary>
    private float _scaleMarkerEnd;

    /// <summary>
    /// For the PDF page renderer, the <see cref="ActiveCamera"/> want to be base/default camera as we want the grid to not move unlike the live measurement screen which uses an active column to move the grid.
    /// </summary>
    public virtual Geometry.Camera ActiveCamera { get; } = null;

    public PDFPageRenderer(SkiaTheme theme) : base(theme)
    {
    }
    public string ProjectName { get; set; }
    public string MeasurementName { get; set; }
    public string LayerName { get; set; }
    public string HeaderSuffix { get; set; }
    public DateTime? Created { get; set; }
    public int? PageNumber { get; set; }
    public float? GridSize { get; set; }
    public float? BannerHeight { get; set; }
    public float? ScaleMarkerHeight { get; set; }
    public List<string> ScaleMarkerValues { get; set; }
    public string ScaleMarkerSuffix { get; set; }
    public string ScaleMakerScaleText { get; set; }
    public bool ShowScaledGrid { get; set; }
    public bool ShowScaleMarker { get; set; }

    /// <summary>
    /// Preview mode trades bitmap quality for speed; the final export uses the high-quality paint.
    /// </summary>
    protected SKPaint BitmapPaint => Theme is ExportPDFSkiaTheme exportPDFSkiaTheme
                                     && exportPDFSkiaTheme.InPreviewMode
        ? Theme.BitmapPaintMediumQuality
        : Theme.BitmapPaintHighQuality;

    protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        // The grid must run first because it computes _scaleMarkerEnd, which the overlay's scale
        // marker reads.
        RenderPDFGrid(canvas);
        RenderPDFOverlay(canvas);
    }

    private void RenderPDFGrid(SKCanvas canvas)
    {
        if (!Theme.RenderPDFOverlay)
        {
            return;
        }

        using (new SKAutoCanvasRestore(canvas))
        {
            // Drawing in device pixels keeps the grid fixed on the page whatever transform the
            // caller set; the matrix is restored on dispose.
            canvas.ResetMatrix();
            RenderGrid(canvas);
        }
    }

    protected void RenderPDFOverlay(SKCanvas canvas)
    {
        if (!Theme.RenderPDFOverlay)
        {
            return;
        }

        using (new SKAutoCanvasRestore(canvas))
        {
            canvas.ResetMatrix();

            // Device pixels per image pixel, e.g. a 2000 px clip over a 1000 px image gives 2, so
            // the page spans 2000 px.
            var scale = (float)canvas.DeviceClipBounds.Width / ImageInfo.Width;
            var bannerWidth = ImageInfo.Width * scale;
            // This is the full scaled page height; bannerMargin is what each banner's height
            // becomes, defaulting to a sixteenth of the page, e.g. 1600 / 16 = 100.
            var bannerHeight = ImageInfo.Height * scale;
            var bannerMargin = BannerHeight ?? (bannerHeight / 16);

            // The footer's top edge is the page height minus one banner height; the marker sits
            // above it.
            RenderGridScaleMarker(canvas, bannerHeight - bannerMargin);

            // Each banner's margin unit is a fortieth of its height, e.g. 100 / 40 = 2.5, and
            // every banner layout distance is a multiple of it.
            RenderHeader(canvas, 0, bannerWidth, bannerMargin, bannerMargin / 40, Theme.BannerBackgroundPaint, null);
            RenderFooter(canvas, bannerHeight - bannerMargin, bannerWidth, bannerMargin, bannerMargin / 40, Theme.BannerBackgroundPaint, null);
        }
    }

    /// <summary>
    /// Render the background grid
    /// This method used will also find the X and Y of the <see cref="_scaleMarkerEnd"/> to find the start of the <see cref="RenderGridScaleMarker"/>.
    /// </summary>
    /// <param name="canvas"></param>
    private void RenderGrid(SKCanvas canvas)
    {
        // A null or non-positive size would give no usable cell count.
        if (GridSize is null or <= 0)
        {
            return;
        }

        // With neither flag set, no lines are drawn and no marker position is needed.
        if (!ShowScaledGrid && !ShowScaleMarker)
        {
            return;
        }

        using var paint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = Theme.ExportGridColor.WithAlpha(48), // Snapping grid, soft and semi transparent
            StrokeWidth = Theme.ExportGridLineWidth,
            StrokeCap = SKStrokeCap.Round,
        };

        canvas.GetDeviceClipBounds(out var rect);
        var size = GridSize.GetValueOrDefault();

        // Determine grid origin relative to the device clip center
        var origin = new Vector2(rect.MidX, rect.MidY);

        // Render a stationary/non-moving grid vs (central camera) affecting the grid movement like the live measurements would.
        if (ActiveCamera is not null)
        {
            var minClipSize = MathF.Min(rect.Width, rect.Height);
            var cameraXY = Vector3.Zero.ToProjVector2(ActiveCamera) * minClipSize;
            // Modulo keeps the camera offset within one cell, so the grid shifts by less than a
            // cell; the result keeps the sign of the camera value.
            var gridXY = new Vector2(cameraXY.X % size, cameraXY.Y % size);
            origin += gridXY;
        }

        // Example: a width of 1000 and a size of 90 give 12 columns, and xStart = 500 - 5.5 * 90 =
        // 5, so the lines are symmetric about the origin.
        var columns = (int)(rect.Width / size) + 1;
        if (columns > 1)
        {
            var xStart = (int)(origin.X - (((columns - 1) / 2f) * size));
            for (var i = 0; i < columns; i++)
            {
                var xPosition = (int)(xStart + i * size);
                // The last line left of the right edge, minus a third of BannerHeight, becomes the
                // marker's right end. If no line qualifies, the previous value stays.
                if (xPosition < rect.Right - (BannerHeight ?? 0) / 3)
                {
                    _scaleMarkerEnd = xPosition;
                }

                if (ShowScaledGrid)
                {
                    canvas.DrawLine(xPosition, rect.Top, xPosition, rect.Bottom, paint);
                }
            }
        }

        // When only the marker is shown, the column loop ran just to find _scaleMarkerEnd, and the
        // rows are skipped.
        if (!ShowScaledGrid)
        {
            return;
        }

        var rows = (int)(rect.Height / size) + 1;
        if (rows > 1)
        {
            var yStart = (int)(origin.Y - (((rows - 1) / 2f) * size));
            for (var i = 0; i < rows; i++)
            {
                var yPosition = (int)(yStart + i * size);
                canvas.DrawLine(rect.Left, yPosition, rect.Right, yPosition, paint);
            }
        }
    }

    /// <summary>
    /// Gets the top Y position of the Grid scale marker using the pdf banner footer and the scale marker height.
    /// Taking in account the marker height, text height or the padding sizes for the markers.
    /// </summary>
    /// <param name="footerTop"></param>
    /// <returns></returns>
    protected float GetGridScaleMarkerTop(float footerTop)
    {
        const int padding = 4;
        var height = ScaleMarkerHeight.GetValueOrDefault();
        var doubleHeight = height * 2;
        // This leaves room for the marker, its labels above and padding. Example: footerTop 1500,
        // height 10 and text size 20 give 1500 - 10 - 20 - 8 - 20 = 1442.
        var markerTop = footerTop - height - Theme.ScaleMarkerText.TextSize - (padding * 2) - doubleHeight;
        return markerTop;
    }

    private void RenderGridScaleMarker(SKCanvas canvas, float footerTop)
    {
        // Any missing input skips the marker entirely instead of drawing a partial one.
        if (!ShowScaleMarker || GridSize is null or <= 0 || ScaleMarkerHeight is null or <= 0 || ScaleMarkerValues is null or { Count: 0 })
        {
            return;
        }

        var gridSize = GridSize.GetValueOrDefault();
        const int strokeWidth = 1;
        const int padding = 4;
        var height = ScaleMarkerHeight.GetValueOrDefault();
        var doubleHeight = height * 2;

        var markerTop = GetGridScaleMarkerTop(footerTop);

        // Black background
        canvas.DrawRect(
            _scaleMarkerEnd - (gridSize * 4) - strokeWidth,
            markerTop - strokeWidth,
            (gridSize * 4) + (strokeWidth * 2),
            height + strokeWidth * 2,
            Theme.ScaleMarkerBlackPaint);

        // White lines
        canvas.DrawRect((_scaleMarkerEnd - (gridSize * 3.75f)), markerTop, gridSize * 0.25f, height, Theme.ScaleMarkerWhitePaint);
        // With the black background these form alternating segments over 4 cells: black 0–0.25,
        // white 0.25–0.5, black 0.5–0.75, white 0.75–1, black 1–2, white 2–3 and black 3–4.
        canvas.DrawRect((_scaleMarkerEnd - (gridSize * 3.25f)), markerTop, gridSize * 0.25f, height, Theme.ScaleMarkerWhitePaint);
        canvas.DrawRect((_scaleMarkerEnd - (gridSize * 2)), markerTop, gridSize, height, Theme.ScaleMarkerWhitePaint);

        // Bravodex grid scale
        var gridScaleText = Localisation.Export_Measurement_Pdf_Scale.ToUpper() + ": " + ScaleMakerScaleText;
        canvas.DrawText(gridScaleText,
            _scaleMarkerEnd - (gridSize * 4) - strokeWidth,     // Align with black background left marker padding
            markerTop + height + strokeWidth + padding + Theme.ScaleMarkerText.TextSize, // Below the black background and markers
            Theme.ScaleMarkerText);

        // Label ticks fall at 0, 0.5, 1, 2, 3 and 4 cells from the marker's left edge. Six values
        // fill them; extra values land past the right end.
        var markerLeft = _scaleMarkerEnd - (gridSize * 4);
        for (var i = 0; i < ScaleMarkerValues.Count; i++)
        {
            var markerText = ScaleMarkerValues[i] ?? "";
            var markerTextMeasure = Theme.ScaleMarkerText.MeasureText(markerText);
            // Labels are centred on their tick by shifting left half their width, and they sit
            // above the black background.
            canvas.DrawText(markerText, markerLeft - markerTextMeasure / 2, markerTop - strokeWidth - padding, Theme.ScaleMarkerText);

            if (i == ScaleMarkerValues.Count - 1) //If last marker added suffix text.
            {
                // Only the last label gets the suffix, offset by half a space width after the
                // label's right edge.
                var markerSuffixPadding = Theme.ScaleMarkerText.MeasureText(" ") / 2;//Small padding as whitespace cause weird padding values. 
                canvas.DrawText(ScaleMarkerSuffix, markerLeft + markerTextMeasure / 2 + markerSuffixPadding, markerTop - strokeWidth - padding, Theme.ScaleMarkerText);
            }

            markerLeft += i < 2 //First 1 + 2 portions will require more padding.
                ? gridSize / 2
                : gridSize;
        }
    }

    /// <summary>
    /// Returns a <see cref="string"/> of the area, volume or distance from the first <see cref="SkiaLayerData"/> in the <see cref="SkiaRenderer.Layers"/> if available.
    /// </summary>
    /// <returns></returns>
    protected virtual string GetPdfBannerResultText()
    {
        // This returns empty when there are no layers or the first layer has no result.
        var result = string.Empty;
        var measurement =
            Layers?.FirstOrDefault(); // For rendering the single result of the measurement, just show the first one.
        if (measurement?.Result is not null)
        {
            var distanceText = SkiaLibUtils.GetLengthText(measurement.Result.DistanceToDate);
            // The area is appended in parentheses only for polygon area results that ask to
            // display it.
            if (measurement.Result.DisplayArea()
                && measurement.SpecificResult is BravodexPolygonAreaResult polygonResult)
            {
                distanceText += $" ({SkiaLibUtils.GetAreaText(polygonResult.Area)})";
            }

            result = distanceText;
        }

        return result;
    }

    /// <summary>
    /// Render the Measurement blank text for PDF export.
    /// </summary>
    /// <param name="canvas"></param>
    protected void RenderMissingMeasurementText(SKCanvas canvas)
    {
        using (new SKAutoCanvasRestore(canvas))
        {
            canvas.ResetMatrix();

            // These use image pixels, not the device clip, unlike the overlay.
            var cx = ImageInfo.Width / 2f;
            var cy = ImageInfo.Height / 2f;

            var oldFontSize = Theme.BoldLabelText.TextSize;

            // If the missing measurement font size is greater than 0, use it instead of measuring it.
            if (Theme.MissingMeasurementFontSize > 0)
            {
                // A cached size keeps every page at the size found the first time.
                Theme.BoldLabelText.TextSize = Theme.MissingMeasurementFontSize;
            }
            else // Measure the font size to fit the page width (90%)
            {
                // This starts at height / 25, e.g. 40 for 1000 px, and shrinks by 10% per pass
                // until both lines fit in 90% of the width.
                Theme.BoldLabelText.TextSize = (int)(ImageInfo.Height / 2.5 / 10);
                while (true)
                {
                    var blankTextWidth = Theme.BoldLabelText.MeasureText(Localisation.Export_Measurement_PDF_Blank);
                    var blank2TextWidth =
                        Theme.BoldLabelText.MeasureText(Localisation.Export_Measurement_PDF_Blank_2);
                    if (blankTextWidth <= ImageInfo.Width * 0.9f && blank2TextWidth <= ImageInfo.Width * 0.9f)
                    {
                        break;
                    }

                    Theme.BoldLabelText.TextSize *= 0.9f;
                }

                // Save the measured font size for scaling purposes
                Theme.MissingMeasurementFontSize = Theme.BoldLabelText.TextSize;
            }

            var textHeight = Theme.BoldLabelText.TextSize;
            var textMargin = Theme.BoldLabelText.FontSpacing;
            // The first baseline sits half the font spacing above centre; the second sits one
            // spacing plus one text height below that.
            cy -= textMargin / 2;
            canvas.DrawText(Localisation.Export_Measurement_PDF_Blank, cx, cy, Theme.BoldLabelText);
            cy += textMargin + textHeight;
            canvas.DrawText(Localisation.Export_Measurement_PDF_Blank_2, cx, cy, Theme.BoldLabelText);

            // Theme paints are shared, so the caller's size is put back.
            Theme.BoldLabelText.TextSize = oldFontSize;
        }
    }

    private void RenderFooter(
        SKCanvas canvas,
        float bannerTop,
        float bannerWidth,
        float bannerHeight,
        float bannerMargin,
        SKPaint backgroundPaint,
        SKPaint guidePaint = null)
    {
        // Banner - start by clearing the background in case there is a transparent canvas/image
        canvas.DrawRect(0, bannerTop, bannerWidth, bannerHeight, backgroundPaint);

        // bannerMargin*16 for a default A1 page is being used.
        var left1 = bannerMargin * 16;
        // The footer uses a 4-margin top inset. With margin 2.5, left1 = 40, top1 = 10 and each of
        // the three rows is (100 - 20 - 5) / 3 = 25.
        var top1 = bannerMargin * 4;
        var height = (bannerHeight - (2 * top1) - (2 * bannerMargin)) / 3;

        if (guidePaint is not null)
        {
            canvas.DrawRect(left1, bannerTop + top1, bannerWidth - 2 * left1, height, guidePaint);
            canvas.DrawRect(left1, bannerTop + top1 + height + bannerMargin, bannerWidth - 2 * left1, height,
                guidePaint);
            canvas.DrawRect(left1, bannerTop + top1 + (2 * bannerMargin) + (2 * height), bannerWidth - 2 * left1,
                height, guidePaint);
        }

        // 3. Page Number Text 
        if (Theme.RenderPageNumber && PageNumber > 0)
        {
            var fontSize = height * 0.8f;
            // This changes the shared theme paint without restoring it; later users of
            // BannerCreatedText see this size.
            Theme.BannerCreatedText.TextSize = fontSize;
            // At 0.8 of the row height this is 0.1 row height, so the page number's baseline sits
            // that far above the bottom of the second row.
            var textTop = (height - Theme.BannerCreatedText.TextSize) / 2;

            var footerPageText = String.Format(Localisation.Export_Measurement_Pdf_Page_Number, PageNumber);
            SkiaLibUtils.HandleFontFallback(footerPageText, Theme.BannerCreatedText, Theme);
            var left = left1;
            var top = bannerTop + top1 + (height * 2) + bannerMargin - textTop;
            canvas.DrawText(footerPageText, left, top, Theme.BannerCreatedText);
        }

        // 4. Footer logo
        var footerLogo = Theme.GetBannerBravodexLogo(ExportBitmapHandler);
        if (footerLogo != null && footerLogo.Width != 0 && footerLogo.Height != 0)
        {
            // The logo rect is computed once and cached on the theme; later pages reuse it until
            // the theme rect is reset to empty.
            if (Theme.BannerBravodexLogoRect == SKRect.Empty)
            {
                // The logo fills the banner height minus both insets, e.g. 100 - 20 = 80, and is
                // capped at a quarter of the banner width with its aspect kept.
                var logoHeight = bannerHeight - top1 * 2;
                var scale = logoHeight / footerLogo.Height;
                var logoWidth = footerLogo.Width * scale;
                if (logoWidth > (bannerWidth * 0.25))
                {
                    logoWidth = bannerWidth * 0.25f;
                    scale = logoWidth / footerLogo.Width;
                    logoHeight = scale * footerLogo.Height;
                }

                // The logo is right-aligned with a left1 inset and centred vertically in the
                // banner.
                var right = bannerWidth - logoWidth - left1;
                var top = bannerTop + (bannerHeight - logoHeight) / 2;
                var down = top + logoHeight;
                var rect = new SKRect(right, top, right + logoWidth, down);
                Theme.ResizeBannerBravodexLogo(rect);
            }

            canvas.DrawBitmap(footerLogo, Theme.BannerBravodexLogoRect, BitmapPaint);
        }
    }

    /// <summary>
    /// Render the header banner containing the logo, title text, distance text and date created.
    /// </summary>
    /// <param name="canvas"></param>
    /// <param name="bannerTop"></param>
    /// <param name="bannerWidth"></param>
    /// <param name="bannerHeight"></param>
    /// <param name="bannerMargin"></param>
    /// <param name="backgroundPaint"></param>
    /// <param name="guidePaint"></param>
    private void RenderHeader(
        SKCanvas canvas,
        float bannerTop,
        float bannerWidth,
        float bannerHeight,
        float bannerMargin,
        SKPaint backgroundPaint,
        SKPaint guidePaint = null)
    {
        // Banner - start by clearing the background in case there is a transparent canvas/image
        canvas.DrawRect(0, bannerTop, bannerWidth, bannerHeight, backgroundPaint);

        // Banner details
        // bannerMargin*16 for a default A1 page is being used.
        var left1 = bannerMargin * 16;
        // The header uses an 8-margin top inset. With margin 2.5, top1 = 20 and each row is (100 -
        // 40 - 5) / 3 ≈ 18.3.
        var top1 = bannerMargin * 8;
        var height = (bannerHeight - (2 * top1) - (2 * bannerMargin)) / 3;

        if (guidePaint is not null)
        {
            canvas.DrawRect(left1, bannerTop + top1, bannerWidth - 2 * left1, height, guidePaint);
            canvas.DrawRect(left1, bannerTop + top1 + height + bannerMargin, bannerWidth - 2 * left1, height,
                guidePaint);
            canvas.DrawRect(left1, bannerTop + top1 + (2 * bannerMargin) + (2 * height), bannerWidth - 2 * left1,
                height, guidePaint);
        }

        // 1. Logo
        var foundLogo = false;
        var accountLogo = Theme.GetBannerAccountLogo(ExportBitmapHandler);
        // accountLogo is usually WIDE and text HIGH.
        if (accountLogo != null && accountLogo.Width > 0 && accountLogo.Height > 0 &&
            ConfigurePDFSettings.ShowLogo)
        {
            // The rect is cached on the theme like the footer logo, so it is sized from the first
            // page only.
            if (Theme.BannerAccountLogoRect == SKRect.Empty)
            {
                // Banner is WIDE and LOW (like 210x15).
                var maxH = bannerHeight - top1;

                // Let's make logo about square (2:1). 
                var maxW = maxH * 2;

                // What's the account logo's aspect ratio?
                var ratio = (float)accountLogo.Height / accountLogo.Width;

                float w, h;

                // Is logo WIDE and LOW (like 128x32)?
                if (accountLogo.Width > accountLogo.Height && // It IS WIDE 
                    maxW * ratio <= maxH) // Honour that aspect ratio with a constrained w and h
                {
                    w = maxW;
                    h = w * ratio;
                }
                else // Logo is high so just fill banner height
                {
                    h = maxH;
                    w = h / ratio;
                }

                var x = bannerWidth - w - left1;
                // y uses top1 without bannerTop, which places the logo relative to the page top;
                // the header is drawn at 0.
                var y = top1;
                var y1 = y + h;
                var x1 = x + w;

                var rect = new SKRect(x, y, x1, y1);
                Theme.ResizeBannerAccountLogo(rect);
            }

            canvas.DrawBitmap(accountLogo, Theme.BannerAccountLogoRect, BitmapPaint);
            foundLogo = true;
        }

        // 2. Title Text
        var fontSize = height;
        Theme.BannerTitleText.TextSize = fontSize;
        // With the font size equal to the row height this is 0, so the baseline sits on the bottom
        // of the first row.
        var textH = (height - Theme.BannerTitleText.TextSize) / 2;
        // Non-empty parts are joined with " : " and the trailing separator is cut, e.g. "SITE :
        // WALL". All-empty parts give an empty title.
        var text2 = new List<string> { ProjectName?.Trim().ToUpper(), MeasurementName?.Trim().ToUpper(), LayerName?.Trim().ToUpper(), HeaderSuffix?.Trim().ToUpper() }
                        .Where(x => !string.IsNullOrEmpty(x))
                        .Select(x => x)
                        .Aggregate(string.Empty, (current, item) => current + item + " : ");
        // Delete last trailing ':' - only if it exists
        if(text2.Length > 3)
        {
            text2 = text2.Substring(0, text2.Length - 3);
        }

        SkiaLibUtils.HandleFontFallback(text2, Theme.BannerTitleText, Theme);
        var left = left1;
        var top = bannerTop + top1 + height - textH;
        var title1Width = Theme.BannerTitleText.MeasureText(text2);
        // Without a logo the title may use the width less twice left1; with a logo it stops left1
        // short of the logo.
        var barRight = bannerWidth - left1 * 2;
        if (foundLogo)
        {
            barRight = Theme.BannerAccountLogoRect.Left - left1;
        }

        if (title1Width > barRight) // If title doesn't fit in bar, chop out some letters.
        {
            // Truncation assumes an average character width. Example: 600 px over 30 chars is 20
            // each; a bar of 400 allows 20 chars, so 17 are kept plus "...".
            var stringWidth = title1Width / text2.Length;
            var charsMax = (int)Math.Floor(barRight / stringWidth);
            if (text2.Length > charsMax)
            {
                text2 = text2.Substring(0, Math.Max(0, charsMax - 3)) + "...";
            }
        }

        canvas.DrawText(text2, left, top, Theme.BannerTitleText);

        // 3. Distance Text
        fontSize = height * 0.9f;
        Theme.BannerDistanceText.TextSize = fontSize;
        textH = (height - Theme.BannerDistanceText.TextSize) / 2;
        var text1 = GetPdfBannerResultText();
        SkiaLibUtils.HandleFontFallback(text1, Theme.BannerDistanceText, Theme);
        left = left1;
        // The distance goes in the second row, with its baseline near that row's bottom.
        top = bannerTop + top1 + (bannerMargin) + (height * 2) - textH;
        canvas.DrawText(text1, left, top, Theme.BannerDistanceText);

        // 4. Created Text
        fontSize = height * 0.8f;
        Theme.BannerCreatedText.TextSize = fontSize;
        textH = (height - Theme.BannerCreatedText.TextSize) / 2;
        // The date goes in the third row and is empty when Created is null; month names follow the
        // current culture.
        var text3 = (Created == null)
            ? string.Empty
            : String.Format(Localisation.Export_Measurement_Pdf_Created_On,
                Created.Value.ToString("dd MMM yyyy", CultureInfo.CurrentCulture));
        SkiaLibUtils.HandleFontFallback(text3, Theme.BannerCreatedText, Theme);
        left = left1;
        top = bannerTop + top1 + 2 * bannerMargin + (height * 3) - textH;
        canvas.DrawText(text3, left, top, Theme.BannerCreatedText);
    }
}
