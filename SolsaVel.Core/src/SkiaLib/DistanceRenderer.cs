using System;
using System.Linq;
using System.Numerics;
using BravaFen;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Draws the distance between the start and finish points seen from the side: the slope line
    /// with its horizontal and vertical legs, their lengths, and the same values as an overlay.
    /// Points are normalised about their centre; Padding shrinks the drawing within the view.
    /// </summary>
    public class DistanceRenderer : SingleLayerSkiaRenderer
    {
        protected BravodexOrientation _orientation;
        protected BravodexOrientationView _orientationView = BravodexOrientationView.SideView;
        protected Vector2 _point1, _point2, _intersection;
        protected float _angleScale, _primaryWallLength, _secondaryWallLength;
        protected string _hypoText, _vertText, _horiText, _gradAngleText;

        public DistanceRenderer() { }

        public DistanceRenderer(SkiaTheme theme) : base(theme) { }

        public float Padding { get; set; } = 1f;

        public SkiaLayerData ResultLayer => Layers?.FirstOrDefault();

        protected virtual bool RenderOverlayAtTop => false;

        protected override void DoDrawingDataChanged()
        {
            base.DoDrawingDataChanged();
            GenerateOrientationData(_orientationView);
        }

        protected virtual void GenerateOrientationData(BravodexOrientationView orientation)
        {
            _orientation = Result?.StartPoint == null || Result.FinishPoint == null ? null
                : Result.GetBravodexOrientation(Result.StartPoint, Result.FinishPoint, orientation);
            if (_orientation == null) return;

            _point1 = SkiaLibUtils.ToVector2(_orientation.Point1);
            _point2 = SkiaLibUtils.ToVector2(_orientation.Point2);
            _intersection = SkiaLibUtils.ToVector2(_orientation.PIPoint);
            var horizontal = Math.Abs(_point2.X - _point1.X);
            var vertical = Math.Abs(_point2.Y - _point1.Y);
            var distance = Vector2.Distance(_point1, _point2);

            _hypoText = SkiaLibUtils.GetLengthText(distance);
            _horiText = SkiaLibUtils.GetLengthText(horizontal);
            _vertText = SkiaLibUtils.GetLengthText(vertical);
            _gradAngleText = SkiaLibUtils.GetAngleText(Math.Atan2(vertical, horizontal) * 180 / Math.PI);

            // The points end about 0.36 from the centre, as in the cross section.
            var center = (_point1 + _point2) / 2;
            var divide = distance > 0 ? distance * 1.4f : 1f;
            _point1 = (_point1 - center) / divide;
            _point2 = (_point2 - center) / divide;
            _intersection = (_intersection - center) / divide;
            _angleScale = Math.Min(0.25f, horizontal / 2 / divide);
        }

        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale) => Render(canvas, angleInRadians);

        /// <summary>Draws in scene units: a normalised unit is the shorter view side over Padding.</summary>
        protected void Render(SKCanvas canvas, float angleInRadians)
        {
            if (_orientation == null) return;
            var unit = Math.Min(ImageInfo.Width, ImageInfo.Height) / Math.Max(Padding, 0.01f) / Math.Max(_currentScale, 1e-6f);
            Vector2 p1 = _point1 * unit, p2 = _point2 * unit, corner = _intersection * unit;

            canvas.DrawLine(p1.X, -p1.Y, corner.X, -corner.Y, Theme.DottedLinePaint);
            canvas.DrawLine(corner.X, -corner.Y, p2.X, -p2.Y, Theme.DottedLinePaint);
            canvas.DrawLine(p1.X, -p1.Y, p2.X, -p2.Y, Theme.LinePaint);
            canvas.DrawCircle(corner.X, -corner.Y, Theme.NodeRadius * 0.66f, Theme.SecondaryPointPaint);
            canvas.DrawCircle(p1.X, -p1.Y, Theme.NodeRadius, Theme.PointPaint);
            canvas.DrawCircle(p2.X, -p2.Y, Theme.NodeRadius, Theme.PointPaint);

            SkiaText.RenderTextOnEdgeFixedSide(_hypoText, p1, p2, canvas, Theme);
            SkiaText.RenderTextOnEdgeFixedSide(_horiText, p1, corner, canvas, Theme);
            SkiaText.RenderTextOnEdgeFixedSide(_vertText, corner, p2, canvas, Theme);
            RenderOverlay(canvas);

            IsDrawingVisible |= FastPointInsideLocalClipRegion(p1) || FastPointInsideLocalClipRegion(p2);
        }

        private void RenderOverlay(SKCanvas canvas)
        {
            var paint = Theme.LabelLeftText;
            var lines = new[] { _hypoText, _horiText, _vertText, _gradAngleText }.Where(x => !string.IsNullOrEmpty(x)).ToArray();
            var margin = Theme.ScaleByDensity(16);
            var lineHeight = paint.FontSpacing;
            var y = RenderOverlayAtTop ? margin : ImageInfo.Height - margin - Theme.GetBannerHeight() - lineHeight * lines.Length;
            foreach (var line in lines)
                SkiaText.RenderTextAsOverlay(line, margin, y += lineHeight, canvas, Theme, paint);
        }
    }
}
