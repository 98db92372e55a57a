using System;
using System.Linq;
using System.Numerics;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.OnBoardingTutorials;

/// <summary>
/// A room measured along three walls. In the join example area mode joins the last point to the
/// first; in the last-leg example the fourth wall was walked back to near the start and area mode
/// snaps it closed. Either way the area of the closed shape is shown.
/// </summary>
public class OnBoardingAreaSkiaRenderer(SkiaTheme theme) : OnBoardingExampleSkiaRenderer(theme)
{
    private static readonly Vector2[] Room = [new(-4, -3), new(4, -3), new(4, 3), new(-4, 3)];
    private static readonly Vector2 LastLegEnd = new(-3.6f, -2.6f);

    private bool _lastLeg, _areaMode;

    public void SetToJoinExample()
    {
        lock (PointsLock) (_lastLeg, _areaMode) = (false, false);
    }

    public void SetToLastLegExample()
    {
        lock (PointsLock) (_lastLeg, _areaMode) = (true, false);
    }

    public void SetAreaMode()
    {
        lock (PointsLock) _areaMode = !_areaMode;
    }

    public bool HasAreaMode() => _areaMode;

    public override void Reset() => SetToJoinExample();

    protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        if (_areaMode)
        {
            using var path = new SKPath();
            path.AddPoly(Room.Select(ToCanvas).ToArray());
            using var fill = new SKPaint { Style = SKPaintStyle.Fill, Color = Theme.PrimaryColor.WithAlpha(64), IsAntialias = true };
            canvas.DrawPath(path, fill);
            // The closing edge: a join is dashed, a snapped last leg is a measured wall.
            DrawLines(canvas, [Room[^1], Room[0]], _lastLeg ? Theme.LinePaint : Theme.DashedLinePaint, _lastLeg ? Theme.PrimaryColor : Theme.SkiaColor);
            var area = Math.Abs(Enumerable.Range(0, Room.Length).Sum(i => Room[i].X * Room[(i + 1) % Room.Length].Y - Room[(i + 1) % Room.Length].X * Room[i].Y)) / 2;
            var text = SkiaLibUtils.GetAreaText(area);
            SkiaText.RenderTextAsOverlay(text, ImageInfo.Width / 2f - Theme.LabelLeftText.MeasureText(text) / 2, ImageInfo.Height - Theme.ScaleByDensity(32), canvas, Theme);
        }
        else if (_lastLeg)
            DrawLines(canvas, [Room[^1], LastLegEnd], Theme.LinePaint, Theme.PrimaryColor);

        DrawLines(canvas, Room, Theme.LinePaint, Theme.PrimaryColor);
        foreach (var point in Room) DrawPoint(canvas, point, Theme.PrimaryColor);
        if (_lastLeg && !_areaMode) DrawPoint(canvas, LastLegEnd, Theme.LastPointColor);
    }
}
