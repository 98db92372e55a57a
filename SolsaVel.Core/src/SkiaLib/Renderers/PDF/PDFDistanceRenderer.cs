/*
 * Draws a two-row block of distance figures (run, rise, gradient and angle) on top of the
 * measurement page that the base class renders. Whenever the drawing data changes, the figures are
 * recomputed from the distance renderer's result and stored in _information. DoRender then draws
 * the text in device space, so the text keeps the same size and position whatever angle, centre or
 * scale the measurement drawing uses. Nothing extra is drawn while _information is null.
 */
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;
using System;
using System.Linq;

namespace SolsaVel.Core.SkiaLib.Renderers.PDF
{
    public class PDFDistanceRenderer : PDFMeasurementPageRenderer
    {
        private readonly DistanceRenderer _distanceRenderer;
        private DistanceInformation _information;
        
        public PDFDistanceRenderer(DistanceRenderer distanceRenderer, SkiaTheme theme)
            :base(distanceRenderer, theme)
        {
            _distanceRenderer = distanceRenderer;
            _distanceRenderer.Padding = 1.5f;
        }

        protected override void DoDrawingDataChanged()
        {
            base.DoDrawingDataChanged();
            // If the renderer, its result layer or the result is missing, null is passed to the
            // calculation. DoRender draws no text whenever the stored information is null.
            _information = SkiaLibUtils.CalculateDistanceValues(_distanceRenderer?.ResultLayer?.Result);
            return;
        }

        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            base.DoRender(canvas, angleInRadians, center, scale);
            if (_information == null) return;
            string runText = _information.RunText;
            string riseText = _information.RiseText;
            string gradientText = _information.GradientText;
            string angleText = _information.AngleText;

            using SKAutoCanvasRestore autoCanvasRestore = new SKAutoCanvasRestore(canvas);
            // Clearing the matrix puts the text in device pixels rather than in the rotated and
            // scaled drawing space. The auto-restore above puts the matrix back when the method
            // exits.
            canvas.ResetMatrix();

            // This is the ratio of the device clip width to the image width. For example, a
            // 2000-pixel clip over a 1000-pixel image gives 2, so a 600-pixel image height becomes
            // 1200.
            float scaleCanvas = (float)canvas.DeviceClipBounds.Width / ImageInfo.Width;
            float height = ImageInfo.Height * scaleCanvas;

            // A set banner height decides the text size. Otherwise the size is one sixteenth of
            // the scaled height, which is 75 for a height of 1200.
            float textSize = (BannerHeight) ?? (height / 16f);
            float padding = textSize * 0.4f;
            float x = padding;
            float baseline = textSize + padding;

            using SKPaint paint = Theme.LabelLeftText.Clone();
            paint.TextSize = textSize;
            float lineHeight = paint.FontSpacing * 1.2f;
            // The second column starts past the wider of the two first-column strings plus the
            // padding, so the gradient and angle texts line up vertically.
            float columnWidth = MathF.Max(paint.MeasureText(riseText), paint.MeasureText(runText));

            canvas.DrawText(runText, x, baseline, paint);
            canvas.DrawText(gradientText, x + columnWidth + padding, baseline, paint);

            canvas.DrawText(riseText, x, baseline + lineHeight, paint);
            canvas.DrawText(angleText, x + columnWidth + padding, baseline + lineHeight, paint);
        }
    }
}
