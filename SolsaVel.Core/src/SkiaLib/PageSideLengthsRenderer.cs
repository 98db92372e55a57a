/*
 * Draws a list of text lines (Edges) onto the canvas in one or two columns between the top and
 * bottom banners, then draws the banner. Rendering starts at CurrentIndex and advances it, so when
 * space runs out a later call continues with the first undrawn entry. Whether a second column may
 * be used is decided once, from the widest entry, and kept in onlyUseOneColumn for later renders.
 */
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;
using System;
using System.Collections.Generic;


namespace SolsaVel.Core.SkiaLib
{
    public class PageSideLengthsRenderer : SingleLayerSkiaRenderer
    {
        /// <summary>
        /// Null until the first render measures Edges; nothing here resets it, so entries added
        /// later are not re-measured.
        /// </summary>
        private bool? onlyUseOneColumn;
        public List<string> Edges { get; set; } = new List<string>();
        public int CurrentIndex { get ;  set ; }

        public PageSideLengthsRenderer(SkiaTheme theme) : base(theme)
        {

        }

        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            using (new SKAutoCanvasRestore(canvas))
            {
                // Drops any rotation or scale so the list is laid out in plain pixel coordinates;
                // the using block restores the matrix afterwards.
                canvas.ResetMatrix();
                var bannerHeight = Theme.GetBannerHeight();
                // Example: a 300 px wide image gives a 20 px margin, a 120 px column and a second
                // column starting at 160 px.
                var xPosition = ImageInfo.Width* 0.2f/ 3;
                var columnWidth = ImageInfo.Width * 0.4f;
                var textSize = Theme.LabelLeftText.TextSize;
                var lineSpacing = (float)textSize / 3;
                var yPosition = bannerHeight+ textSize + lineSpacing;
                var isColumnTwo = false;
                var secondColumnXPosition= xPosition+ columnWidth+ xPosition;

                if (!onlyUseOneColumn.HasValue)
                {
                    float biggestMeasureWidth = 0;
                    foreach (var text in Edges)
                    {
                        biggestMeasureWidth = Math.Max(biggestMeasureWidth, Theme.LabelLeftSmallText.MeasureText(text));
                    }
                    onlyUseOneColumn = biggestMeasureWidth > columnWidth;
                }
                while (CurrentIndex < Edges.Count)
                {
                    // Ends a column when the next line would reach the bottom banner; in
                    // one-column mode or in the second column this ends the render, leaving
                    // CurrentIndex on the first undrawn entry.
                    if (yPosition + textSize + lineSpacing >= ImageInfo.Height - bannerHeight)
                    {
                        if (onlyUseOneColumn != false || isColumnTwo)
                        {
                            break;
                        }
                        isColumnTwo = true;
                        yPosition = (bannerHeight + textSize + lineSpacing);
                        xPosition = secondColumnXPosition;
                    }
                    SkiaLibUtils.HandleFontFallback(Edges[CurrentIndex], Theme.LabelLeftSmallText, Theme);
                    // Empty entries are not drawn but still take a row and advance the index.
                    if (!String.IsNullOrEmpty(Edges[CurrentIndex]))
                    {
                        canvas.DrawText(Edges[CurrentIndex], xPosition, yPosition, Theme.LabelLeftSmallText);
                    }
                    yPosition += (textSize + lineSpacing);
                    CurrentIndex++;
                }
            }
            RenderBanner(canvas);
        }
    }
}
