using System.Linq;
using System.Numerics;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.WarningExamples
{
    /// <summary>
    /// A warning example drawn as a sketch in metres about the origin, a 12.5 m span filling the
    /// shorter view side. Each cycle step shows the sketch of that step: its edges with lengths,
    /// error edges in the error colour, and a dashed error gap from the last point to the first.
    /// </summary>
    public abstract class SketchWarningExampleRenderer(SkiaTheme theme) : BaseWarningExampleRenderer(theme)
    {
        private int _step;

        protected override bool HasCycle => true;
        protected abstract int StepCount { get; }
        protected abstract (Vector2[] Points, bool Closed, bool ShowGap, int[] ErrorEdges) Sketch(int step);

        protected override void BuildPoints() { }

        protected override void OnCycleElapsed() => _step = (_step + 1) % StepCount;

        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            var (points, closed, showGap, errorEdges) = Sketch(_step);
            var unit = System.Math.Min(ImageInfo.Width, ImageInfo.Height) / System.Math.Max(scale, 1e-6f) * 0.08f;
            SKPoint at(Vector2 v) => new(v.X * unit, -v.Y * unit);

            for (var i = 0; i < points.Length - (closed ? 0 : 1); i++)
            {
                Vector2 a = points[i], b = points[(i + 1) % points.Length];
                var error = errorEdges.Contains(i);
                canvas.DrawLine(at(a), at(b), error ? Theme.ErrorLinePaint : Theme.LinePaint);
                SkiaText.RenderTextOnEdgeFixedSide(SkiaLibUtils.GetLengthText(Vector2.Distance(a, b)), a * unit, b * unit, canvas, Theme, error ? Theme.ErrorLabelText : Theme.LabelText);
            }
            if (showGap)
            {
                var color = Theme.DashedLinePaint.Color;
                Theme.DashedLinePaint.Color = Theme.ErrorColor;
                canvas.DrawLine(at(points[^1]), at(points[0]), Theme.DashedLinePaint);
                Theme.DashedLinePaint.Color = color;
            }
            foreach (var point in points)
                canvas.DrawCircle(at(point), Theme.NodeRadius, Theme.PointPaint);
        }
    }
}
