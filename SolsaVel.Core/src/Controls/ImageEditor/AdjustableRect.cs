using System;
using SkiaSharp;

namespace SolsaVel.Core.Controls.ImageEditor
{
    /// <summary>
    /// The crop window: a rectangle whose corners can be dragged, never smaller than the minimum
    /// size, and created within the allowed aspect ratios (width over height).
    /// </summary>
    public class AdjustableRect
    {
        public enum RectRegion { None, TopLeft, TopRight, BottomLeft, BottomRight }

        private SKRect _rect;

        public AdjustableRect(float left, float top, float right, float bottom, float minAspectRatio, float maxAspectRatio, float minWidth, float minHeight)
        {
            var width = Math.Max(right - left, minWidth);
            var height = Math.Max(bottom - top, minHeight);
            if (maxAspectRatio > 0 && width / height > maxAspectRatio) width = height * maxAspectRatio;
            if (minAspectRatio > 0 && width / height < minAspectRatio) height = width / minAspectRatio;
            var centerX = (left + right) / 2;
            var centerY = (top + bottom) / 2;
            _rect = new SKRect(centerX - width / 2, centerY - height / 2, centerX + width / 2, centerY + height / 2);
        }

        public SKRect ActualRect => _rect;
        public float Left => _rect.Left;
        public float Top => _rect.Top;
        public float Right => _rect.Right;
        public float Bottom => _rect.Bottom;
        public float Width => _rect.Width;
        public float Height => _rect.Height;
        public float CenterX => _rect.MidX;
        public float CenterY => _rect.MidY;
        public SKSize Size => _rect.Size;

        public void Translate(float deltaX, float deltaY) => _rect.Offset(deltaX, deltaY);

        public void SetActualRect(SKRect rect, float minWidth, float minHeight) =>
            _rect = new SKRect(rect.Left, rect.Top, rect.Left + Math.Max(rect.Width, minWidth), rect.Top + Math.Max(rect.Height, minHeight));

        /// <summary>Moves one corner to the point; the opposite corner stays where it is.</summary>
        public void SetRegion(RectRegion region, float x, float y, float minWidth, float minHeight)
        {
            switch (region)
            {
                case RectRegion.TopLeft:
                    _rect.Left = Math.Min(x, _rect.Right - minWidth);
                    _rect.Top = Math.Min(y, _rect.Bottom - minHeight);
                    break;
                case RectRegion.TopRight:
                    _rect.Right = Math.Max(x, _rect.Left + minWidth);
                    _rect.Top = Math.Min(y, _rect.Bottom - minHeight);
                    break;
                case RectRegion.BottomLeft:
                    _rect.Left = Math.Min(x, _rect.Right - minWidth);
                    _rect.Bottom = Math.Max(y, _rect.Top + minHeight);
                    break;
                case RectRegion.BottomRight:
                    _rect.Right = Math.Max(x, _rect.Left + minWidth);
                    _rect.Bottom = Math.Max(y, _rect.Top + minHeight);
                    break;
            }
        }

        /// <summary>The corner within tolerance of the point, or None.</summary>
        public RectRegion GetTarget(float x, float y, float tolerance)
        {
            bool near(float px, float py) => Math.Abs(x - px) <= tolerance && Math.Abs(y - py) <= tolerance;
            if (near(Left, Top)) return RectRegion.TopLeft;
            if (near(Right, Top)) return RectRegion.TopRight;
            if (near(Left, Bottom)) return RectRegion.BottomLeft;
            if (near(Right, Bottom)) return RectRegion.BottomRight;
            return RectRegion.None;
        }
    }
}
