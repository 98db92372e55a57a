/*
 * Draws a data table and wrapped hint text over a cut/fill or depth surface page of a PDF export.
 * SetVolumeData fetches the volumes from a preview page and stores them as formatted strings.
 * IsDepth, which must be set before that call, chooses either three depth columns or four
 * cut/fill/net columns. Each DoRender derives margins, column widths and row heights from the
 * banner height. It then draws the hint text upward from just above the banner, and the two-row
 * table stacked above that.
 */
using SolsaVel.Core.Converters;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.ViewModels.Export.PDFPages;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using Strings = SolsaVel.Core.Strings;

namespace SolsaVel.Core.SkiaLib
{
    internal class PDFCutFillDepthPageRenderer : PDFSurfacePageRenderer
    {
        /// <summary>
        /// The layout values below are recomputed at the start of every DoRender, before
        /// RenderHelpText and RenderTable read them, so they are only valid during a render.
        /// </summary>
        private float _bannerHeight;
        private float _valueRowHeight;
        private float _headerRowHeight;
        private float _rowVerticalMargin;

        private float _margin;
        private float _xMargin;
        private float _contentWidth;
        private float _singleColumnWidth;
        private float _textHeight;

        /// <summary>
        /// The cut level as text, with "+" prepended when it is zero or positive; it is inserted
        /// into both hint texts.
        /// </summary>
        private string _cutLevelFormatted;
        /// <summary>
        /// Strings for the value row, built by SetVolumeData; null until the first call, in which
        /// case RenderColumns draws no values.
        /// </summary>
        private string[] _volumeValues;

        /// <summary>
        /// Formats the area and volume strings placed in the value row.
        /// </summary>
        private readonly BravodexResultToTextConverter _resultConverter = new();
        private readonly DepthValueToTextConverter _depthConverter = new();

        // For column widths comparision all values needs to be added here that are used when rendering the current mode
        // Otherwise geometry may not fit to PDF page
        private readonly string[] DEPTH_HEADERS = [
            Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Depth_Surface_Area_Column_Title,
            Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Depth_Depth_Column_Title,
            Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Depth_Volume_Column_Title
            ];

        private readonly string[] VOLUME_HEADERS = [
            Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Depth_Surface_Area_Column_Title,
            Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Depth_Cut_Volume_Column_Title,
            Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Depth_Fill_Volume_Column_Title,
            Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Depth_Net_Volume_Column_Title
            ];

        private readonly string[] AREA_HEADERS = [
            Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Depth_Surface_Area_Column_Title,
            Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Depth_Cut_Area_Column_Title,
            Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Depth_Fill_Area_Column_Title,
            Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Depth_Net_Area_Column_Title
            ];

        /// <summary>
        /// Hint lines, wrapped once and stored in reverse order so the bottom line comes first;
        /// SetVolumeData empties them so the next render wraps them again with the new cut level.
        /// </summary>
        private List<string> _helpCutFillLines = [];
        private List<string> _helpDepthLines = [];

        public PDFCutFillDepthPageRenderer(SkiaTheme theme) : base(theme)
        {

        }

        /// <summary>
        /// 0.33 in landscape and 0.5 otherwise; the base surface renderer reads this override.
        /// </summary>
        protected override float VerticalBias => ConfigurePDFSettings.IsLandscape ? 0.33f : 0.5f;
        public bool IsDepth { get; set; }

        private float HelpTextTop { get; set; }

        /// <summary>
        /// Set IsDepth before calling this, because the render path picks headers and paints by
        /// IsDepth and indexes the paints by value position. The array built here must therefore be
        /// three long in depth mode and four long otherwise.
        /// </summary>
        public void SetVolumeData(CutFillDepthPreviewPage page)
        {
            page.FetchVolumes();

            _helpCutFillLines?.Clear();
            _helpDepthLines?.Clear();

            _cutLevelFormatted = _depthConverter.Convert(page.CutLevel);
            // Only non-negative levels get a sign added here, so zero shows as "+"; a negative
            // level keeps whatever sign the converter writes.
            if (page.CutLevel >= 0f)
                _cutLevelFormatted = "+" + _cutLevelFormatted;

            if (IsDepth)
            {
                // In depth mode the middle column shows the cut level as the depth, formatted
                // without the added "+".
                _volumeValues = new string[]
                {
                    _resultConverter.GetAreaString(page.SurfaceArea),
                    _depthConverter.Convert(page.CutLevel),
                    _resultConverter.GetVolumeString(page.DepthVolume)
                };
            }
            else
            {
                _volumeValues = new string[]
                {
                    _resultConverter.GetAreaString(page.SurfaceArea),
                    _resultConverter.GetVolumeString(page.CutVolume),
                    _resultConverter.GetVolumeString(page.FillVolume),
                    _resultConverter.GetVolumeString(page.NetVolume)
                };
            }
        }

        /// <summary>
        /// Returns early while the cut/fill list is non-empty, so both lists keep the wrap width of
        /// the first render after SetVolumeData even if _contentWidth changes later. Both lists are
        /// reversed because RenderHelpText draws from the bottom line upward.
        /// </summary>
        private void CalculateHelpTextLines(SKPaint fontPaint)
        {
            if (_helpCutFillLines.Any())
                return;

            _helpCutFillLines.AddRange(string.Format(Strings.Localisation.Export_Measurement_Pdf_Cut_Fill_Hint_Text, _cutLevelFormatted).SplitIntoLines(fontPaint, _contentWidth));
            _helpCutFillLines.Reverse();

            _helpDepthLines.AddRange(string.Format(Strings.Localisation.Export_Measurement_Pdf_Depth_Hint_Text, _cutLevelFormatted).SplitIntoLines(fontPaint, _contentWidth));
            _helpDepthLines.Reverse();
        }

        /// <summary>
        /// Returns the largest wrapped line count among the current mode's headers, with a minimum
        /// of 1; DoRender multiplies it by the text height to size the header row.
        /// </summary>
        private int TotalHeaderRows(SKPaint fontPaint)
        {
            var headers = IsDepth ? DEPTH_HEADERS : VOLUME_HEADERS;

            var rowCount = 1;

            foreach (var header in headers)
            {
                var lines = header.SplitIntoLines(fontPaint, _singleColumnWidth - _xMargin);
            
                if (lines?.Count > rowCount)
                    rowCount = lines.Count;
            }

            return rowCount;
        }

        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            // The base surface is drawn first so that everything drawn below lies on top of it.
            base.DoRender(canvas, angleInRadians, center, scale);

            using (new SKAutoCanvasRestore(canvas))
            {
                // The matrix is reset so the coordinates below are plain ImageInfo units, free of
                // any rotation or scale set by the base; SKAutoCanvasRestore brings the matrix
                // back on exit.
                canvas.ResetMatrix();
                var scaleFactor = (float)canvas.DeviceClipBounds.Width / ImageInfo.Width;
                var paperHeight = ImageInfo.Height * scaleFactor;

                // Worked example: with no BannerHeight and a paperHeight of 1280, the banner is
                // 80, the margin is 80/40*5 = 10 and _xMargin is 40. On a 1000-wide image,
                // _contentWidth is then 920 and each of the four column slots is 230.
                _bannerHeight = BannerHeight ?? paperHeight / 16;
                _margin = _bannerHeight / 40 * 5;

                _xMargin = _margin * 4;
                _contentWidth = ImageInfo.Width - _xMargin - _xMargin;

                _singleColumnWidth = _contentWidth / 4;

                _textHeight = Theme.CutFillTitleText.TextSize;
                _rowVerticalMargin = _margin;

                _valueRowHeight = _textHeight + _rowVerticalMargin * 2;
                // With _textHeight 20, a margin of 10 and headers wrapping to at most 2 lines, the
                // value row is 40 high and the header row 60.
                _headerRowHeight = _textHeight * TotalHeaderRows(Theme.CutFillTitleText) + _rowVerticalMargin * 2;

                // The help text must come first, because it sets HelpTextTop, which the table is
                // stacked upon.
                RenderHelpText(canvas);
                RenderTable(canvas);
            }
        }

        private void RenderHelpText(SKCanvas canvas)
        {
            var textPaint = Theme.PDFEdgePageText;

            CalculateHelpTextLines(textPaint);

            // The bottom baseline sits one margin above the banner. Each line above it is higher
            // by _textHeight plus half a margin.
            var helpTextBackgroundBottom = ImageInfo.Height - _bannerHeight - _margin;
            var lines = IsDepth ? _helpDepthLines : _helpCutFillLines;

            var helpTextHeight = (_textHeight + _margin / 2) * lines.Count;
            // The background runs from the top of the text block to one margin below the bottom
            // baseline.
            canvas.DrawRect(0, helpTextBackgroundBottom - helpTextHeight, ImageInfo.Width, helpTextHeight + _margin, Theme.BackgroundColorFillPaint);

            foreach (var line in lines)
            {
                canvas.DrawText(line, _xMargin, helpTextBackgroundBottom, textPaint);
                helpTextBackgroundBottom -= _textHeight + _margin / 2;
            }

            // After the loop this equals the start minus line count times step; for example, 3
            // lines with a step of 25 end 75 higher.
            HelpTextTop = helpTextBackgroundBottom;
        }

        private void RenderTable(SKCanvas canvas)
        {
            // The table stacks upward: a gap of two margins above the hint text, then the value
            // row, then the header row on top.
            var tableBottom = HelpTextTop - _margin * 2;
            var valuesRowTop = tableBottom - _valueRowHeight;
            var headersRowTop = valuesRowTop - _headerRowHeight;

            // A single background covers both rows and the gap down to HelpTextTop.
            canvas.DrawRect(0, headersRowTop, ImageInfo.Width, HelpTextTop - headersRowTop, Theme.BackgroundColorFillPaint);

            if (IsDepth)
                RenderDepthVolumeRows(canvas, headersRowTop, valuesRowTop);
            else
                RenderVolumeRows(canvas, headersRowTop, valuesRowTop);
        }

        private void RenderDepthVolumeRows(SKCanvas canvas, float headersRowTop, float valuesRowTop)
        {
            var titlePaints = new[] { Theme.CutFillTitleText, Theme.CutFillTitleText, Theme.CutFillTitleText };
            // Value paints pair with _volumeValues by index; the second column, the depth, uses
            // the red paint.
            var valuePaints = new[] { Theme.CutFillValueText, Theme.CutFillValueRedText, Theme.CutFillValueText };

            RenderRow(canvas, titlePaints, DEPTH_HEADERS, headersRowTop, true);
            RenderRow(canvas, valuePaints, _volumeValues, valuesRowTop, false);
        }

        private void RenderVolumeRows(SKCanvas canvas, float headersRowTop, float valuesRowTop)
        {
            var titlePaints = new[] { Theme.CutFillTitleText, Theme.CutFillTitleText, Theme.CutFillTitleText, Theme.CutFillTitleText };
            // The cut volume gets the red paint and the fill volume the blue one; the area and net
            // values use the plain paint.
            var valuePaints = new[] { Theme.CutFillValueText, Theme.CutFillValueRedText, Theme.CutFillValueBlueText, Theme.CutFillValueText };

            RenderRow(canvas, titlePaints, VOLUME_HEADERS, headersRowTop, true);
            RenderRow(canvas, valuePaints, _volumeValues, valuesRowTop, false);
        }

        private void RenderRow(SKCanvas canvas, SKPaint[] paints, string[] values, float rowTop, bool isTitleRow)
        {
            // Only the header row gets the full-width primary fill; the value row keeps the
            // background drawn by RenderTable.
            if (isTitleRow)
                canvas.DrawRect(0, rowTop, ImageInfo.Width, _headerRowHeight, Theme.PrimaryColorFillPaint);

            RenderColumns(canvas, paints, values, rowTop, isTitleRow);
        }

        private void RenderColumns(SKCanvas canvas, SKPaint[] paints, string[] values, float rowTop, bool isTitleRow)
        {
            // Values are null until SetVolumeData has run, and then nothing is drawn.
            if (values is null)
                return;

            // The column width is always a quarter of the content width, so the three depth
            // columns use three of the four slots.
            var columnWidth = _contentWidth / 4;

            for (int i = 0; i < values.Length; i++)
            {
                if (isTitleRow)
                {
                    // Each title column repaints from half an x margin left of its slot to the
                    // right edge of the image, so later columns overdraw earlier ones.
                    var columnEdgeLeft = _xMargin / 2 + columnWidth * i;
                    canvas.DrawRect(columnEdgeLeft, rowTop, ImageInfo.Width - columnEdgeLeft, _headerRowHeight, Theme.PrimaryColorFillPaint);
                }

                var value = values[i];
                var valuePaint = paints[i];

                // Values wrap to the column width less half an x margin, so a long string can take
                // several lines.
                var lines = value.SplitIntoLines(valuePaint, columnWidth - _xMargin / 2);

                var rowHeight = isTitleRow ? _headerRowHeight : _valueRowHeight;
                var xOffset = _xMargin + columnWidth * i;
                // This centres the block of lines in the row: start at the row middle, move up
                // half a line per line and then a tenth of the text height; each baseline is
                // yOffset plus _textHeight. For example, with rowTop 100, row height 60, text 20
                // and 2 lines, the start is 100+30-10-10-2 = 108, giving baselines at 128 and 148.
                var yOffset = rowTop + rowHeight / 2;
                yOffset -= _textHeight / 2;
                yOffset -= _textHeight / 2 * (lines.Count - 1);
                yOffset -= _textHeight / 10; // Cap-Height really nastiness...

                foreach (var line in lines)
                {
                    canvas.DrawText(line, xOffset, yOffset + _textHeight, valuePaint);
                    yOffset += _textHeight;
                }
            }
        }
    }
}
