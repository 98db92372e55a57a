/*
 * Lays out a list of edge-length or POI text lines in columns on a PDF page, above a footer that
 * explains the three values of one sample title. SetMode switches the sample title parts and the
 * three definitions between edge-length and POI text. DoRender draws the footer first to learn how
 * far down the lines may go. It then draws Edges from CurrentIndex, column after column, until the
 * list or the columns run out. Lines starting with "[" get their bracketed part drawn inside a
 * filled box.
 */
using SolsaVel.Core.Converters;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Themeing;
using ZalleVik;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;

namespace SolsaVel.Core.SkiaLib
{
    public class PDFEdgeLengthsPageRenderer : PDFPageRenderer
    {
        /// <summary>
        /// For lines starting with BraceStart, the text up to the first BraceEnd goes inside a box
        /// and the rest is drawn after it.
        /// </summary>
        private const string BraceStart = "[";
        private const string BraceEnd = "]";

        /// <summary>
        /// Footer strings of the active mode, copied in by SetToPOIMode or SetToEdgeLengthMode.
        /// </summary>
        private string _firstDefinition;
        private string _secondDefinition;
        private string _thirdDefinition;

        private string _titleFirstPart;
        private string _titleSecondPart;
        private string _titleThirdPart;

        /// <summary>
        /// Width of "8", added once for every further pair of characters in the box. It is 0 if
        /// Theme or its paint was null at the mode switch, and in that case RenderLine measures it
        /// when first needed.
        /// </summary>
        private float _singleCharWidth;

        /// <summary>
        /// Index of the next entry to draw. DoRender advances it and never resets it, so a later
        /// render continues from the first entry not yet drawn.
        /// </summary>
        public int CurrentIndex { get; set; }
        public List<string> Edges { get; set; } = [];

        private string _edgeLengthFirstDefinition = Strings.Localisation.Export_Measurement_Pdf_Delta_Z;
        private string _edgeLengthSecondDefinition = Strings.Localisation.Export_Measurement_Pdf_Length;
        private string _edgeLengthThirdDefinition = Strings.Localisation.Export_Measurement_Pdf_Z;

        private string _poiFirstDefinition = Strings.Localisation.Export_Measurement_Pdf_X_Definition;
        private string _poiSecondDefinition = Strings.Localisation.Export_Measurement_Pdf_Y_Definition;
        private string _poiThirdDefinition = Strings.Localisation.Export_Measurement_Pdf_Z_Definition;

        /// <summary>
        /// Sample title parts for the footer, built from fixed sample lengths formatted by
        /// SkiaLibUtils.GetLengthText.
        /// </summary>
        private string _edgeLengthTitleFirstPart = "(" + SkiaLibUtils.GetLengthText(-0.02d) + "),";
        private string _edgeLengthTitleSecondPart = SkiaLibUtils.GetLengthText(4.57d) + ",";
        private string _edgeLengthTitleThirdPart = "(" + SkiaLibUtils.GetLengthText(-0.03d) + ")";

        private string _poiTitleFirstPart = @"X: " + SkiaLibUtils.GetLengthText(5.12d) + ",";
        private string _poiTitleSecondPart = @"Y: " + SkiaLibUtils.GetLengthText(-2.14d) + ",";
        private string _poiTitleThirdPart = @"Z: " + SkiaLibUtils.GetLengthText(0.05d); 

        /// <summary>
        /// An uppercased heading with a colon, drawn left of the title parts and underlined.
        /// </summary>
        private string _titleSuffix = Strings.Localisation.Export_Measurement_Pdf_Definitions.ToUpper() + ":";
        private string _titlePartsSpacer = @" ";

        public PDFEdgeLengthsPageRenderer(SkiaTheme theme) : base(theme)
        {
            // New instances start in edge-length mode.
            SetToEdgeLengthMode();
        }

        /// <summary>
        /// Only swaps stored strings and re-measures the character width; the effect shows on the
        /// next render.
        /// </summary>
        public void SetMode(bool isPoi)
        {
            if (isPoi)
                SetToPOIMode();
            else
                SetToEdgeLengthMode();
        }

        private void SetToPOIMode()
        {
            _firstDefinition = _poiFirstDefinition;
            _secondDefinition = _poiSecondDefinition;
            _thirdDefinition = _poiThirdDefinition;

            _titleFirstPart = _poiTitleFirstPart;
            _titleSecondPart = _poiTitleSecondPart;
            _titleThirdPart = _poiTitleThirdPart;

            _singleCharWidth = Theme?.PDFEdgePageText?.MeasureText("8") ?? 0;
        }

        private void SetToEdgeLengthMode()
        {
            _firstDefinition = _edgeLengthFirstDefinition;
            _secondDefinition = _edgeLengthSecondDefinition;
            _thirdDefinition = _edgeLengthThirdDefinition;

            _titleFirstPart = _edgeLengthTitleFirstPart;
            _titleSecondPart = _edgeLengthTitleSecondPart;
            _titleThirdPart = _edgeLengthTitleThirdPart;

            _singleCharWidth = Theme?.PDFEdgePageText?.MeasureText("8") ?? 0;
        }

        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            base.DoRender(canvas, angleInRadians, center, scale);

            if (Edges?.Any() == true)
            {
                // All three paints used below go through HandleFontFallback with the full Edges
                // list before any text is measured or drawn with them.
                SkiaLibUtils.HandleFontFallback(Edges, Theme.PDFEdgePageText, Theme);
                SkiaLibUtils.HandleFontFallback(Edges, Theme.PDFEdgePageFooterLargeText, Theme);
                SkiaLibUtils.HandleFontFallback(Edges, Theme.PDFEdgePageFooterSmallText, Theme);
                using (new SKAutoCanvasRestore(canvas))
                {
                    canvas.ResetMatrix();
                    var scaleFactor = (float)canvas.DeviceClipBounds.Width / ImageInfo.Width;
                    var paperWidth = ImageInfo.Width * scaleFactor;
                    var paperHeight = ImageInfo.Height * scaleFactor;

                    // Worked example: a footerHeight of 100 gives a margin of 2.5, an xMargin of
                    // 40 and an xColumnMargin of 80. With a text size of 18, boxPadding is 8,
                    // lineHeight 34 and yMargin 9, so baselines are 43 apart.
                    var footerHeight = BannerHeight ?? paperHeight / 16;
                    var margin = footerHeight / 40;
                    var xMargin = margin * 16;

                    var xColumnMargin = xMargin * 2;
                    var boxPadding = 4 * Theme.PDFEdgePageText.TextSize / 9;
                    var lineHeight = Theme.PDFEdgePageText.TextSize + boxPadding * 2;
                    var yMargin = Theme.PDFEdgePageText.TextSize / 2;
                    // The first baseline sits one footer height plus one line and one gap below
                    // the top of the paper.
                    var yOff = footerHeight + lineHeight + yMargin;
                    var xOff = xMargin;

                    // Measure largest brace text
                    float braceWidth = 0;
                    foreach (var edByField in Edges)
                    {
                        if (edByField.StartsWith(BraceStart))
                            braceWidth = System.Math.Max(braceWidth, Theme.PDFEdgePageText.MeasureText(edByField));
                    }

                    // Make sure there is at least 1 column
                    var measurementWidth = paperWidth - xMargin * 2;
                    // Example: a paperWidth of 1000 with an xMargin of 40 leaves 920. A widest
                    // brace line of 190 gives floor(920/230) = 4 columns, each 230 wide. With no
                    // brace lines the width is 0, and the count becomes floor(920/40) = 23.
                    var possibleColumns = System.Math.Max(1, (int)System.Math.Floor(measurementWidth / (braceWidth + xColumnMargin / 2)));

                    var columns = 0;
                    var columnWidth = measurementWidth / possibleColumns;

                    // The footer is drawn first; its return value is the lowest point the lines
                    // may reach.
                    var footerRowTop = RenderDefinitionsFooter(canvas, xMargin, paperHeight - footerHeight);

                    while (CurrentIndex < Edges.Count)
                    {
                        // Move to next column
                        if (yOff + lineHeight + yMargin >= footerRowTop)
                        {
                            columns++; // assume next column

                            if (columns < possibleColumns)
                            {
                                // next column...
                                yOff = footerHeight + lineHeight + yMargin;
                                // Only columns after the first get a background here, spanning
                                // from half a column margin left of the new column to the right
                                // edge of the paper.
                                xOff += columnWidth;

                                // Draw 'Column-Background'
                                var left = xOff - xColumnMargin / 2;
                                var top = yOff - lineHeight;
                                var width = paperWidth - left; // Right side should be cut off
                                var height = footerRowTop - top;

                                canvas.DrawRect(left, top, width, height, Theme.BackgroundColorFillPaint);
                            }
                            else
                            {
                                // run out of columns
                                break;
                            }
                        }

                        // A null or empty entry draws nothing but still uses a line slot and
                        // advances the index.
                        if (!string.IsNullOrEmpty(Edges[CurrentIndex]))
                            RenderLine(Edges[CurrentIndex], canvas, xOff, yOff, boxPadding);

                        yOff += lineHeight + yMargin;
                        // When the columns run out, the loop breaks before this step, so
                        // CurrentIndex stays on the entry that did not fit.
                        CurrentIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// A text starting with "[" must also contain "]", because the index of "]" is used to
        /// compute the substring length.
        /// </summary>
        private void RenderLine(string text, SKCanvas canvas, float xOff, float yOff, float boxPadding)
        {
            // Case edge length so with brace render
            if (text.StartsWith(BraceStart))
            {
                if (_singleCharWidth == 0)
                    _singleCharWidth = Theme.PDFEdgePageText.MeasureText("8");

                var braceEndIndex = text.IndexOf(BraceEnd);
                var edgeValue = text.Substring(1, braceEndIndex - 1);
                // This is half the value length, rounded up. For example, "7" and "12" give 1,
                // which makes a square box as wide as it is high, while "123" gives 2, one "8"
                // wider.
                var charCount = edgeValue.Length / 2 + edgeValue.Length % 2;

                var rectLeft = xOff;
                // The box top sits cap height plus padding above the baseline, so capital-height
                // digits get equal padding above and below.
                var rectTop = yOff - Theme.PDFEdgePageText.FontMetrics.CapHeight - boxPadding;
                var rectHeight = Theme.PDFEdgePageText.FontMetrics.CapHeight + boxPadding * 2;
                var rectWidth = rectHeight + (charCount - 1) * _singleCharWidth;

                canvas.DrawRect(rectLeft, rectTop, rectWidth, rectHeight, Theme.PrimaryColorFillPaint);

                // The shared theme paint is switched to centred white text for the box, then set
                // back to left alignment and Theme.SkiaColor; any other prior state of the paint
                // is not restored.
                Theme.PDFEdgePageText.TextAlign = SKTextAlign.Center;
                Theme.PDFEdgePageText.Color = SKColors.White;

                var rectCenterX = rectLeft + (rectWidth / 2f);
                canvas.DrawText(edgeValue, rectCenterX, yOff, Theme.PDFEdgePageText);

                Theme.PDFEdgePageText.TextAlign = SKTextAlign.Left;
                Theme.PDFEdgePageText.Color = Theme.SkiaColor;

                // The part after "]" starts one padding to the right of the box.
                canvas.DrawText(text.Substring(braceEndIndex + 1), rectLeft + rectWidth + boxPadding, yOff, Theme.PDFEdgePageText);
            }
            else
            {
                // Case POI Title or definition - render without brace
                canvas.DrawText(Edges[CurrentIndex], xOff, yOff, Theme.PDFEdgePageText);
            }
        }

        private float RenderDefinitionsFooter(SKCanvas canvas, float margin, float footerTop)
        {
            // In PlanView no footer is drawn, and lines may reach one large-text height above
            // footerTop.
            if (ProjectionMode == BravaFen.ProjectionModeEnum.PlanView)
                return footerTop - Theme.PDFEdgePageFooterLargeText.TextSize;

            // The stroke width is borrowed for the footer lines, falling back to 2 when the font
            // gives no underline thickness; it is restored before returning.
            Theme.PrimaryColorStrokePaint.StrokeWidth = Theme.PDFEdgePageFooterLargeText.FontMetrics.UnderlineThickness.GetValueOrDefault(2f);

            var bottomMargin = 3f;
            var smallTextHeight = Theme.PDFEdgePageFooterSmallText.TextSize;
            var smallTextCapHeight = Theme.PDFEdgePageFooterSmallText.FontMetrics.CapHeight;
            // The block holds four small-text rows, each with a gap of 3, plus one more gap; with
            // small text of 10 this is 3 + 4*13 = 55.
            var definitionHeight = bottomMargin + 4 * (bottomMargin + smallTextHeight);
            var rowRight = ImageInfo.Width - margin * 1.25f;

            var underlineWidth = Theme.PDFEdgePageFooterLargeText.MeasureText(_titlePartsSpacer);
            var underlineExtraWidth = Theme.PDFEdgePageFooterLargeText.MeasureText(_titleSuffix);

            var firstPartWidth = Theme.PDFEdgePageFooterLargeText.MeasureText(_titleFirstPart);
            var secondPartWidth = Theme.PDFEdgePageFooterLargeText.MeasureText(_titleSecondPart);
            var thirdPartWidth = Theme.PDFEdgePageFooterLargeText.MeasureText(_titleThirdPart);

            // Positions go leftward from rowRight, each one being the previous position minus a
            // part's width and one space, and are used as right edges. The third part sits at
            // rightColumnRight, the second at secondColumnRight, the first at thirdColumnRight and
            // the suffix at firstColumnRight.
            var rightColumnRight = rowRight;
            var secondColumnRight = rightColumnRight - thirdPartWidth - underlineWidth;
            var thirdColumnRight = secondColumnRight - secondPartWidth - underlineWidth;
            var firstColumnRight = thirdColumnRight - firstPartWidth - underlineWidth;

            canvas.DrawText(_titleSuffix, firstColumnRight, footerTop - definitionHeight, Theme.PDFEdgePageFooterLargeText);
            canvas.DrawText(_titleFirstPart, thirdColumnRight, footerTop - definitionHeight, Theme.PDFEdgePageFooterLargeText);
            canvas.DrawText(_titleSecondPart, secondColumnRight, footerTop - definitionHeight, Theme.PDFEdgePageFooterLargeText);
            canvas.DrawText(_titleThirdPart, rightColumnRight, footerTop - definitionHeight, Theme.PDFEdgePageFooterLargeText);

            // The underline lies 2 below the title baseline and runs leftward across the width of
            // the suffix.
            canvas.DrawLine(firstColumnRight, footerTop - definitionHeight + 2, firstColumnRight - underlineExtraWidth, footerTop - definitionHeight + 2, Theme.PrimaryColorStrokePaint);

            // The definition rows are rows 2 to 4 of the block. With small text of 10 and a block
            // of 55, lineY3 is footerTop-3, lineY2 is footerTop-16 and lineY1 is footerTop-29.
            var lineY3 = footerTop - definitionHeight + bottomMargin + smallTextHeight + bottomMargin + smallTextHeight + bottomMargin + smallTextHeight + bottomMargin + smallTextHeight;
            var lineY2 = lineY3 - bottomMargin - smallTextHeight;
            var lineY1 = lineY2 - bottomMargin - smallTextHeight;

            var vertLineTop = footerTop - definitionHeight + 3;

            // Vertical leaders drop from the centre of each title part to half cap height on its
            // definition row: the first part to row 1, the second to row 2 and the third to row 3.
            canvas.DrawLine(thirdColumnRight - firstPartWidth / 2, vertLineTop, thirdColumnRight - firstPartWidth / 2, lineY1 - smallTextCapHeight / 2, Theme.PrimaryColorStrokePaint);
            canvas.DrawLine(secondColumnRight - secondPartWidth / 2, vertLineTop, secondColumnRight - secondPartWidth / 2, lineY2 - smallTextCapHeight / 2, Theme.PrimaryColorStrokePaint);
            canvas.DrawLine(rightColumnRight - thirdPartWidth / 2, vertLineTop, rightColumnRight - thirdPartWidth / 2, lineY3 - smallTextCapHeight / 2, Theme.PrimaryColorStrokePaint);

            // Horizontal leaders run from each vertical line leftward to one space right of the
            // first part's left edge.
            canvas.DrawLine(thirdColumnRight - firstPartWidth / 2, lineY1 - smallTextCapHeight / 2, thirdColumnRight - firstPartWidth + underlineWidth, lineY1 - smallTextCapHeight / 2, Theme.PrimaryColorStrokePaint);
            canvas.DrawLine(secondColumnRight - secondPartWidth / 2, lineY2 - smallTextCapHeight / 2, thirdColumnRight - firstPartWidth + underlineWidth, lineY2 - smallTextCapHeight / 2, Theme.PrimaryColorStrokePaint);
            canvas.DrawLine(rightColumnRight - thirdPartWidth / 2, lineY3 - smallTextCapHeight / 2, thirdColumnRight - firstPartWidth + underlineWidth, lineY3 - smallTextCapHeight / 2, Theme.PrimaryColorStrokePaint);

            // The definitions end one space left of the first part's left edge, so they sit in
            // line under the heading area.
            canvas.DrawText(_firstDefinition, thirdColumnRight - firstPartWidth - underlineWidth, lineY1, Theme.PDFEdgePageFooterSmallText);
            canvas.DrawText(_secondDefinition, thirdColumnRight - firstPartWidth - underlineWidth, lineY2, Theme.PDFEdgePageFooterSmallText);
            canvas.DrawText(_thirdDefinition, thirdColumnRight - firstPartWidth - underlineWidth, lineY3, Theme.PDFEdgePageFooterSmallText);

            // Fills a margin-wide strip at the left edge over the height of the footer block.
            canvas.DrawRect(0, footerTop - definitionHeight, margin, definitionHeight, Theme.BackgroundColorFillPaint);

            Theme.PrimaryColorStrokePaint.StrokeWidth = Theme.LineWidth; // Reset back to original

            // The column loop in DoRender uses this as its bottom limit: one large-text height
            // above the title baseline.
            return footerTop - definitionHeight - Theme.PDFEdgePageFooterLargeText.TextSize;
        }
    }
}
