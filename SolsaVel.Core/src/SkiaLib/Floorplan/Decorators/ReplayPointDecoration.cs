/*
 * Draws a dot for each pause point reached so far in a replay. The point list is copied from a
 * delegate on each data update, and on every render only the points before the current replay
 * index are drawn. Points that carry a user tag use the error paint; all others use the last-point
 * paint.
 */
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Floorplan.Decorators;

public class ReplayPointDecoration : RendererDecoration
{
    private readonly Func<IEnumerable<BravodexPoint>> _getPausePoints;
    private readonly Func<int> _getReplayIndex;
    private readonly List<BravodexPoint> _points;

    public ReplayPointDecoration(Func<IEnumerable<BravodexPoint>> getPausePoints, Func<int> getReplayIndex)
    {
        _getPausePoints = getPausePoints;
        _getReplayIndex = getReplayIndex;

        _points = [];
    }

    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void OnDataUpdated(BoxF bounds)
    {
        base.OnDataUpdated(bounds);
        // Clears before refilling so each update replaces the list instead of adding to it; a
        // missing delegate leaves the list empty.
        _points.Clear();
        _points.AddRange(_getPausePoints?.Invoke() ?? []);
    }

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        // A missing index delegate gives -1, so nothing is drawn. With an index of 3 and 5 points,
        // points 0 to 2 are drawn; an index past the end is capped at the list count.
        int replayIndex = _getReplayIndex?.Invoke() ?? -1;
        for (int i = 0; i < replayIndex && i < _points.Count; i++)
        {
            Vector2 linePoint = _points[i].ToProjVector2(camera);
            canvas.DrawCircle(linePoint.X, linePoint.Y, theme.NodeRadius, 
                string.IsNullOrEmpty(_points[i].UserTag) ? 
                    theme.LastPointPaint : 
                    theme.ErrorPointPaint);
        }
    }
}
