using System.Numerics;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.OnBoardingTutorials;

/// <summary>
/// A base layer and a second layer measured inside it, shown in turn while cycling. The origin
/// is where the base layer started; the datum is where the second layer started, placed from the
/// origin.
/// </summary>
public class OnBoardingLayersSkiaRenderer(SkiaTheme theme) : OnBoardingExampleSkiaRenderer(theme)
{
    private static readonly Vector2[] BaseLayer = [new(-4, -3), new(4, -3), new(4, 3), new(-4, 3)];
    private static readonly Vector2[] SecondLayer = [new(-1.5f, -1), new(2, -1), new(0.5f, 1.5f)];

    public bool HighlightOrigin { get; set; }
    public bool HighlightDatum { get; set; }

    protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        var showSecond = CycleStep % 2 == 1;
        DrawLines(canvas, BaseLayer, Theme.LinePaint, showSecond ? Theme.PrimaryColor.WithAlpha(SKPaintExtensions.AlphaLayerSelected) : Theme.PrimaryColor, closed: true);
        if (showSecond)
        {
            var color = Theme.MultiPathColors?.Length > 1 ? Theme.MultiPathColors[1] : Theme.SelectedColor;
            DrawLines(canvas, SecondLayer, Theme.LinePaint, color, closed: true);
            foreach (var point in SecondLayer) DrawPoint(canvas, point, color);
        }
        foreach (var point in BaseLayer) DrawPoint(canvas, point, Theme.PrimaryColor);

        if (HighlightDatum)
        {
            DrawLines(canvas, [BaseLayer[0], SecondLayer[0]], Theme.DashedLinePaint, Theme.SkiaColor);
            canvas.DrawCircle(ToCanvas(SecondLayer[0]), Theme.NodeSelectedRadius * 2, Theme.SelectedLinePaint);
        }
        if (HighlightOrigin)
            canvas.DrawCircle(ToCanvas(BaseLayer[0]), Theme.NodeSelectedRadius * 2, Theme.SelectedLinePaint);
    }
}
