using System;
using System.Linq;
using System.Numerics;
using BravaFen;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.OnBoardingTutorials;

/// <summary>
/// One drawing made of several paths, each of a different path type. The highlight moves from
/// path to path while cycling, which starts at once; HighlightPath stops it on the given type.
/// </summary>
public class OnBoardingPathsSkiaRenderer : OnBoardingExampleSkiaRenderer
{
    private static readonly (BravodexPath.BravodexPathType Type, Vector2[] Points)[] Paths =
    [
        (BravodexPath.BravodexPathType.StraightLine, [new(-5, -3), new(0, -3)]),
        (BravodexPath.BravodexPathType.Dot2Dot, [new(0, -3), new(1.5f, -1.5f), new(3, -3), new(4.5f, -1.5f)]),
        (BravodexPath.BravodexPathType.Arc, Enumerable.Range(0, 9).Select(i => new Vector2(4.5f - 2.5f * MathF.Sin(i * MathF.PI / 8), 1 - 2.5f * MathF.Cos(i * MathF.PI / 8))).ToArray()),
        (BravodexPath.BravodexPathType.Trace, Enumerable.Range(0, 13).Select(i => new Vector2(4.5f - i * 0.6f, 3.5f + 0.4f * MathF.Sin(i * 1.3f))).ToArray()),
        (BravodexPath.BravodexPathType.StraightLine, [new(-2.7f, 3.5f), new(-5, 3.5f), new(-5, -3)]),
    ];

    private BravodexPath.BravodexPathType? _highlight;

    public OnBoardingPathsSkiaRenderer(SkiaTheme theme) : base(theme) => StartCycling();

    public void HighlightPath(BravodexPath.BravodexPathType pathType)
    {
        StopCycling();
        _highlight = pathType;
        RequestRefresh();
    }

    protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        var highlight = _highlight ?? Paths[CycleStep % Paths.Length].Type;
        foreach (var (type, points) in Paths.OrderBy(x => x.Type == highlight))
        {
            var selected = type == highlight;
            DrawLines(canvas, points, selected ? Theme.SelectedLinePaint : Theme.LinePaint,
                selected ? Theme.SelectedColor : Theme.PrimaryColor.WithAlpha(SKPaintExtensions.AlphaUnselected), lengths: false);
            DrawPoint(canvas, points[0], Theme.PrimaryColor);
            DrawPoint(canvas, points[^1], Theme.PrimaryColor);
        }
    }
}
