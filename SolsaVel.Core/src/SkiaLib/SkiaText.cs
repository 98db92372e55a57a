using System;
using System.Numerics;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Text helpers for renderers drawing in drawing units. Points are given with Y up and drawn at
    /// (x, -y); text keeps its pixel size whatever the canvas zoom, and a label is drawn only when
    /// its diagonal fits within 0.87 of the edge.
    /// </summary>
    public static class SkiaText
    {
        private const float DimLineFactor = 0.75f;

        public static bool RenderTextOnEdgeFixedSide(string text, Vector2 start, Vector2 end, SKCanvas canvas, SkiaTheme theme, SKPaint textPaint = null)
            => RenderTextOnEdgeFixedSide(text, start.X, start.Y, end.X, end.Y, canvas, theme, textPaint);

        /// <summary>The label sits on the same physical side of the edge whichever way it runs on screen.</summary>
        public static bool RenderTextOnEdgeFixedSide(string text, float startX, float startY, float endX, float endY, SKCanvas canvas, SkiaTheme theme, SKPaint textPaint = null)
        {
            var paint = textPaint ?? theme.LabelText;
            var scale = GetScale(canvas);
            if (!theme.RenderText || string.IsNullOrEmpty(text) || !Fits(text, paint, scale, endX - startX, endY - startY)) return false;

            var point = new SKPoint((startX + endX) / 2, -(startY + endY) / 2);
            var angle = MathF.Atan2(endY - startY, endX - startX);
            var shift = -(theme.LinePaint.StrokeWidth * scale) - paint.FontMetrics.Descent;
            if (canvas.TotalMatrix.MapPoint(startX, -startY).X > canvas.TotalMatrix.MapPoint(endX, -endY).X)
            {
                angle += MathF.PI;
                shift = paint.FontMetrics.CapHeight + theme.LinePaint.StrokeWidth * scale * 2;
            }
            Draw(canvas, text, point, angle, shift, scale, paint, null, 0, 0);
            return true;
        }

        /// <summary>The label is turned to read left to right; a shortened or alternative text is tried when it does not fit.</summary>
        public static bool RenderTextOnEdge(string text, Vector2 start, Vector2 end, SKCanvas canvas, SkiaTheme theme, SKPaint textPaint = null,
            bool blockTruncation = false, bool flipSide = false, bool alignToCenter = true, string altText = null, bool allowShortening = false,
            bool offsetText = true, bool showEdgeSideLabels = true, SKPaint backgroundPaint = null)
        {
            var paint = textPaint ?? theme.LabelText;
            if (!theme.RenderText || string.IsNullOrEmpty(text)) return false;
            var scale = GetScale(canvas);
            float dx = end.X - start.X, dy = end.Y - start.Y;

            text = text.Trim();
            var fits = blockTruncation || Fits(text, paint, scale, dx, dy);
            if (allowShortening && !fits)
            {
                text = text.Remove(text.Length - 1) + "..";
                while (!(fits = Fits(text, paint, scale, dx, dy)) && text.Length > 5)
                    text = text.Remove(text.Length - 3, 1);
            }
            if (!fits && altText != null)
            {
                text = altText.Trim();
                fits = !showEdgeSideLabels || Fits(text, paint, scale, dx, dy);
            }
            if (!fits) return false;

            var shift = offsetText ? -(theme.LinePaint.StrokeWidth * scale) - paint.FontMetrics.Descent : paint.FontMetrics.Descent;
            if (flipSide) shift *= -3.5f;
            var angle = MathF.Atan2(dy, dx);
            var reversed = canvas.TotalMatrix.MapPoint(start.X, -start.Y).X > canvas.TotalMatrix.MapPoint(end.X, -end.Y).X;
            if (reversed) angle += MathF.PI;
            if (!alignToCenter) paint.TextAlign = reversed ? SKTextAlign.Right : SKTextAlign.Left;

            var point = alignToCenter ? new SKPoint((start.X + end.X) / 2, -(start.Y + end.Y) / 2) : new SKPoint(start.X, -start.Y);
            Draw(canvas, text, point, angle, shift, scale, paint, backgroundPaint, paint.MeasureText(text), paint.TextSize);
            return true;
        }

        /// <summary>Draws in view pixels, half a text size below the point so it sits roughly centred on it.</summary>
        public static bool RenderTextAsOverlay(string text, float x, float y, SKCanvas canvas, SkiaTheme theme, SKPaint paint = null)
        {
            if (!theme.RenderText || string.IsNullOrEmpty(text)) return false;
            paint ??= theme.LabelLeftText;
            using (new SKAutoCanvasRestore(canvas))
            {
                canvas.ResetMatrix();
                canvas.DrawText(text, x, y + paint.TextSize / 2, paint);
            }
            return true;
        }

        private static void Draw(SKCanvas canvas, string text, SKPoint point, float angle, float shift, float scale, SKPaint paint, SKPaint background, float width, float height)
        {
            using (new SKAutoCanvasRestore(canvas))
            {
                canvas.Scale(1 / scale, 1 / scale, point.X, point.Y);
                canvas.RotateRadians(-angle, point.X, point.Y);
                canvas.Translate(0, shift);
                if (background != null)
                    canvas.DrawRect(new SKRect(point.X - width / 2 - shift, point.Y - height / 2 - shift, point.X + width / 2 + shift, point.Y + height / 2 - shift), background);
                canvas.DrawText(text, point, paint);
            }
        }

        private static bool Fits(string text, SKPaint paint, float scale, float dx, float dy)
        {
            var width = paint.MeasureText(text) / scale;
            var height = paint.TextSize / scale;
            return width * width + height * height <= DimLineFactor * (dx * dx + dy * dy);
        }

        private static float GetScale(SKCanvas canvas)
        {
            var m = canvas.TotalMatrix;
            var scale = MathF.Sqrt(m.ScaleX * m.ScaleX + m.SkewY * m.SkewY);
            return scale > 0 ? scale : 1;
        }
    }
}
