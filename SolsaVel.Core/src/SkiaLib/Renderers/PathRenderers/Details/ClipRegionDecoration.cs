/*
 * Draws developer diagnostics for the visibility controller when the ShowClipRegion developer
 * setting is on. It shows the controller's clip rectangle and the intersections the controller has
 * recorded. Each side of the rectangle gets its own color, with a black cross through it. Each
 * recorded intersection is drawn in red: a circle for a single point, a line for an overlapping
 * segment.
 */
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;
using System.Collections.ObjectModel;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class ClipRegionDecoration : RendererDecoration
{
    /// <summary>
    /// Set from the constructor. Both the clip region and the intersection list are read from it on
    /// every render.
    /// </summary>
    private readonly ISkiaVisibiltyController? visibiltyController;

    public override DetailLayer RenderAt => DetailLayer.InFront;

    public ClipRegionDecoration(ISkiaVisibiltyController visibiltyController)
    {
        this.visibiltyController = visibiltyController;
    }

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        if (!DeveloperSettings.ShowClipRegion)
            return;

        if (visibiltyController is null)
            return;

        RenderClipRegion(canvas, theme, visibiltyController.ClipRegion);
        RenderIntersections(canvas, theme, visibiltyController.ReadOnlyIntersection);
    }

    /// <summary>
    /// Each side has its own color (top red, right green, bottom blue, left white) so the
    /// rectangle's orientation on screen can be read. Every stroke is twice the theme line width.
    /// The paints are created per call and disposed on return.
    /// </summary>
    private void RenderClipRegion(SKCanvas canvas, SkiaTheme theme, SKRect rect)
    {
        using SKPaint topPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Red,
            StrokeWidth = theme.LinePaint.StrokeWidth * 2.0f
        };
        using SKPaint rightPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Green,
            StrokeWidth = theme.LinePaint.StrokeWidth * 2.0f
        };
        using SKPaint bottomPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Blue,
            StrokeWidth = theme.LinePaint.StrokeWidth * 2.0f
        };
        using SKPaint leftPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.White,
            StrokeWidth = theme.LinePaint.StrokeWidth * 2.0f
        };
        using SKPaint crossPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Black,
            StrokeWidth = theme.LinePaint.StrokeWidth * 2.0f
        };
        canvas.DrawLine(rect.Left, rect.Top, rect.Right, rect.Top, topPaint);
        canvas.DrawLine(rect.Right, rect.Top, rect.Right, rect.Bottom, rightPaint);
        canvas.DrawLine(rect.Right, rect.Bottom, rect.Left, rect.Bottom, bottomPaint);
        canvas.DrawLine(rect.Left, rect.Bottom, rect.Left, rect.Top, leftPaint);
        // The two diagonals cross at the rectangle's centre.
        canvas.DrawLine(rect.Left, rect.Top, rect.Right, rect.Bottom, crossPaint);
        canvas.DrawLine(rect.Right, rect.Top, rect.Left, rect.Bottom, crossPaint);
    }

    /// <summary>
    /// Entries are untyped objects. Only Vector2 and (Vector2, Vector2) entries match a case; any
    /// other type is passed over by the switch.
    /// </summary>
    private void RenderIntersections(SKCanvas canvas, SkiaTheme theme, ReadOnlyCollection<object>? intersections)
    {
        foreach (object intersection in intersections)
        {
            switch (intersection)
            {
                case Vector2 v:
                    // The shared selected-line paint turns red for this one draw and is reset to
                    // the theme's selected color right after.
                    theme.SelectedLinePaint.Color = SKColors.Red;
                    canvas.DrawCircle(v.X, v.Y, theme.NodeSelectedRadius, theme.SelectedLinePaint);
                    theme.SelectedLinePaint.Color = theme.SelectedColor;
                    break;
                // A pair marks an overlap, drawn as a line from its first point to its second.
                case ValueTuple<Vector2, Vector2> valueTuple:
                    Vector2 overlapFrom = valueTuple.Item1;
                    Vector2 overlapTo = valueTuple.Item2;

                    theme.SelectedLinePaint.Color = SKColors.Red;
                    canvas.DrawLine(overlapFrom.X, overlapFrom.Y, overlapTo.X, overlapTo.Y, theme.SelectedLinePaint);
                    theme.SelectedLinePaint.Color = theme.SelectedColor;
                    break;
            }
        }
    }
}
