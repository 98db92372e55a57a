using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.OnBoardingTutorials;

/// <summary>
/// A room with one stray point along the first wall. Tapping selects a point and toggling ignores
/// it; the example is complete once only the stray point is ignored.
/// </summary>
public class OnBoardingIgnorePointSkiaRenderer(SkiaTheme theme) : OnBoardingExampleSkiaRenderer(theme)
{
    private static readonly Vector2[] Points = [new(-4, -3), new(0, -3), new(1, -0.8f), new(4, -3), new(4, 3), new(-4, 3)];
    private const int StrayPoint = 2;
    private readonly HashSet<int> _ignored = new();

    public void ToggleCurrentPoint()
    {
        lock (PointsLock)
            if (SelectedPoint >= 0 && SelectedPoint < Points.Length && !_ignored.Remove(SelectedPoint))
                _ignored.Add(SelectedPoint);
    }

    public bool IsComplete() => _ignored.SetEquals([StrayPoint]);

    public override void Reset()
    {
        lock (PointsLock) _ignored.Clear();
        SelectedPoint = -1;
    }

    /// <summary>Selects the nearest point within four point radii of the tap, or none.</summary>
    public override void OnDrawingTapped(SKPoint canvasPoint)
    {
        var nearest = Enumerable.Range(0, Points.Length).OrderBy(i => SKPoint.Distance(ToCanvas(Points[i]), canvasPoint)).First();
        SelectedPoint = SKPoint.Distance(ToCanvas(Points[nearest]), canvasPoint) <= Theme.NodeRadius * 4 ? nearest : -1;
    }

    protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        var kept = Enumerable.Range(0, Points.Length).Where(i => !_ignored.Contains(i)).Select(i => Points[i]).ToList();
        DrawLines(canvas, kept, Theme.LinePaint, Theme.PrimaryColor, closed: true);
        for (var i = 0; i < Points.Length; i++)
        {
            if (i == SelectedPoint) DrawPoint(canvas, Points[i], Theme.SelectedColor, 1.6f);
            DrawPoint(canvas, Points[i], _ignored.Contains(i) ? Theme.IgnoreColor : Theme.PrimaryColor);
        }
    }
}
