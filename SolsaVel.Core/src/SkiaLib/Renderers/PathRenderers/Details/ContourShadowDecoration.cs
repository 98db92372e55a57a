/*
 * Draws faint lines along contours behind the paths, but only when is3D returns true, getError
 * returns null and at least one contour group exists. Each non-perimeter contour is projected
 * point by point and joined as an open polyline. It uses the theme's LinePaint at half its width,
 * coloured with the theme colour at alpha 64, and the paint's colour and width are restored
 * afterward.
 */
using System.Numerics;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Utilities;
using SkiaSharp;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class ContourShadowDecoration : RendererDecoration
{
    Func<bool> _is3D;
    Func<Exception> _getError;
    Func<List<SKContourGroup>> _getContours;

    public ContourShadowDecoration(Func<bool> is3D = null, Func<Exception> getError = null, Func<List<SKContourGroup>> getContours = null)
    {
        _is3D = is3D;
        _getError = getError;
        _getContours = getContours;
    }

    public override DetailLayer RenderAt => DetailLayer.Behind;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        if (_is3D?.Invoke() != true)
        {
            return;
        }

        if (_getError?.Invoke() != null)
        {
            return;
        }

        var contours = _getContours?.Invoke() ?? [];
        if (contours.Count == 0)
        {
            return;
        }

        var paint = theme.LinePaint; 
        var oldColor = paint.Color;
        var oldWidth = paint.StrokeWidth;
        foreach (var contourGroup in contours)
        {
            // Perimeter contours are left out.
            foreach (var contour in contourGroup.Contours.Where(c => c.IsPerimeter == false))
            {
                // The width is halved from the saved original rather than the current value, so
                // setting it again for each contour keeps it at half: a 4-pixel line becomes 2.
                paint.StrokeWidth = oldWidth / 2;
                paint.Color = theme.SkiaColor.WithAlpha(64);   

                Vector2? lastPoint = null;
                foreach (var point in contour.Points.Select(x => x.XY().ToProjVector2(camera)))
                {
                    // The first point only seeds the polyline, and each later point draws a
                    // segment from the one before it; the last point is not joined back to the
                    // first.
                    if (!lastPoint.HasValue)
                    {
                        lastPoint = point;
                    }
                    else
                    {
                        var start = lastPoint.Value;
                        var end = point;
                        canvas.DrawLine(start.X, start.Y, end.X, end.Y, paint);
                        lastPoint = point;
                    }
                }              
            }
        }

        paint.Color = oldColor;
        paint.StrokeWidth = oldWidth;
    }
}
