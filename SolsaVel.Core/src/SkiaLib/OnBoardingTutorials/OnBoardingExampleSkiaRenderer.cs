using System;
using System.Collections.Generic;
using System.Numerics;
using Timer = System.Timers.Timer;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.OnBoardingTutorials;

/// <summary>
/// Shared drawing for the tutorial examples. Examples are laid out in metres about the origin, a
/// 12.5 m span filling the shorter view side; StartCycling steps CycleStep every two seconds and
/// asks for a redraw.
/// </summary>
public abstract class OnBoardingExampleSkiaRenderer : BaseOnBoardingSkiaRenderer
{
    private Timer _cycleTimer;

    protected OnBoardingExampleSkiaRenderer(SkiaTheme theme) : base(theme) { }

    public event EventHandler OnRefreshRequired;

    protected int CycleStep { get; private set; }

    protected float Unit => Math.Min(ImageInfo.Width, ImageInfo.Height) / Math.Max(_currentScale, 1e-6f) * 0.08f;

    public void StartCycling()
    {
        StopCycling();
        _cycleTimer = new Timer(2000) { AutoReset = true };
        _cycleTimer.Elapsed += OnCycle;
        _cycleTimer.Start();
    }

    public void StopCycling()
    {
        if (_cycleTimer == null) return;
        _cycleTimer.Elapsed -= OnCycle;
        _cycleTimer.Dispose();
        _cycleTimer = null;
    }

    public override void Dispose()
    {
        StopCycling();
        base.Dispose();
    }

    protected void RequestRefresh() => OnRefreshRequired?.Invoke(this, EventArgs.Empty);

    protected SKPoint ToCanvas(Vector2 metres) => new(metres.X * Unit, -metres.Y * Unit);

    protected void DrawLines(SKCanvas canvas, IList<Vector2> points, SKPaint paint, SKColor color, bool closed = false, bool lengths = true)
    {
        var original = paint.Color;
        paint.Color = color;
        for (var i = 1; i < points.Count + (closed ? 1 : 0); i++)
        {
            Vector2 a = points[i - 1], b = points[i % points.Count];
            canvas.DrawLine(ToCanvas(a), ToCanvas(b), paint);
            if (lengths) SkiaText.RenderTextOnEdgeFixedSide(SkiaLibUtils.GetLengthText(Vector2.Distance(a, b)), a * Unit, b * Unit, canvas, Theme);
        }
        paint.Color = original;
    }

    protected void DrawPoint(SKCanvas canvas, Vector2 point, SKColor color, float radiusFactor = 1)
    {
        var original = Theme.PointPaint.Color;
        Theme.PointPaint.Color = color;
        canvas.DrawCircle(ToCanvas(point), Theme.NodeRadius * radiusFactor, Theme.PointPaint);
        Theme.PointPaint.Color = original;
    }

    private void OnCycle(object sender, System.Timers.ElapsedEventArgs e)
    {
        lock (PointsLock) CycleStep++;
        RequestRefresh();
    }
}
