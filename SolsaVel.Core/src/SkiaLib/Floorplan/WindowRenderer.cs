/*
 * Draws windows in a floor plan and keeps, per window Id, a chosen feature type and an opening
 * orientation. RestoreFromBundle rebuilds both maps from saved floor plan information for every
 * window in every room. SaveToBundle appends entries to that information, keyed by each window's
 * start point. Windows with no entry fall back to Window_DoubleOpening and Out. Rendering draws
 * end caps across the wall, two thin pane lines along its faces, and an orientation line shifted
 * to one side.
 */
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Floorplan;

public class WindowRenderer : FloorDetailRenderer, IWindowRenderer
{
    /// <summary>
    /// Keyed by window Id, so entries stay with a window only while its Id stays the same.
    /// </summary>
    private readonly Dictionary<int, WindowOrientation> _windowOrientations = new();
    private readonly Dictionary<int, FloorPlanFeatureType> _windowTypes = new();

    public override void RestoreFromBundle(FloorplanInformation data, FloorPlan plan)
    {
        // Both maps are emptied first so windows missing from the restored data lose any earlier
        // settings.
        _windowOrientations.Clear();
        _windowTypes.Clear();

        var windows = plan?.Rooms?.SelectMany(static room => room?.Walls?.OfType<Window>() ?? Enumerable.Empty<Window>()) ?? Enumerable.Empty<Window>();
        foreach (var window in windows)
        {
            var orientation = data?.GetWindowOrientation(window);
            if (orientation != null)
                _windowOrientations.Update(window.Id, orientation.Value);
            
            var windowType = data?.GetWallType(window);
            if (windowType != null)
                _windowTypes.Update(window.Id, windowType.Value);
        }
    }

    public override void SaveToBundle(FloorplanInformation data, FloorPlan plan)
    {
        var windows = plan?.Rooms?.SelectMany(static room => room?.Walls?.OfType<Window>() ?? Enumerable.Empty<Window>()) ?? Enumerable.Empty<Window>();
        foreach (var window in windows)
        {
            if (_windowOrientations.TryGetValue(window.Id, out var windowOrientation))
                data?.WindowOrientations?.Add((window.StartXy ?? Vector2.Zero, windowOrientation));

            if (_windowTypes.TryGetValue(window.Id, out var windowType))
                data?.WallTypes?.Add((window.StartXy ?? Vector2.Zero, windowType));
        }
    }

    public void SetWindowType(Window? window, FloorPlanFeatureType type)
    {
        // Types that are not window types are ignored, so the map only ever holds window types.
        if (window == null || !type.IsWindow())
            return;

        _windowTypes.Update(window.Id, type);
    }

    public FloorPlanFeatureType? GetWindowType(Window? window)
    {
        if (window == null)
            return null;

        return _windowTypes.TryGetValue(window.Id, out var windowType) ? windowType : FloorPlanFeatureType.Window_DoubleOpening;
    }
    
    public void CycleWindowOrientation(Window? window)
    {
        if (window == null)
            return;

        // The stored value, or Out when there is none, is raised by one and taken modulo 2, so
        // repeated calls alternate between the members numbered 0 and 1.
        int value = (int)_windowOrientations.GetValueOrDefault(window.Id, WindowOrientation.Out);
        value++;

        // Cycle between the two orientations
        value %= 2;

        _windowOrientations.Update(window.Id, (WindowOrientation)value);
    }

    public void RenderWindow(SKCanvas canvas, Window? window, Room? room, bool dim)
    {
        if (window == null)
            return;

        // This value is computed as the negation of IsElementSelected and is only passed to
        // RenderMitres here.
        bool inSelectedRoom = !window.IsElementSelected(HasSelection, SelectedElement, room, SelectedRoom);
        RenderMitres(canvas, window, dim, inSelectedRoom);
        
        var windowType = _windowTypes
            .GetValueOrDefault(window.Id, FloorPlanFeatureType.Window_DoubleOpening);
        
        // Only the double-opening case exists, so every window type is drawn as a double window.
        switch (windowType)
        {
            case FloorPlanFeatureType.Window_DoubleOpening:
            default:
                RenderDoubleWindow(canvas, window, room, dim);
                break;
        }
    }

    private void RenderDoubleWindow(SKCanvas canvas, Window window, Room? room, bool dim)
    {
        // Windows without a start point are skipped entirely.
        if (!window.StartXy.HasValue)
            return;

        var outsideTransform = GetStart(window, false);
        var insideTransform = GetEnd(window, false);

        var orientation = _windowOrientations
            .GetValueOrDefault(window.Id, WindowOrientation.Out);

        RenderWindowPane(canvas, window, room, outsideTransform, insideTransform, orientation, dim);
    }

    public void RenderWindowPane(SKCanvas canvas, Wall window, Room? room, Vector2 startPoint, Vector2 endPoint, WindowOrientation orientation, bool dim)
    {
        float width = window.ProjectedThickness(Camera);
        
        using var windowPaint = new SKPaint()
        {
            Style = SKPaintStyle.Stroke,
            Color = Theme.TextColor,
            StrokeCap = SKStrokeCap.Butt,
            IsAntialias = true
        };
        
        using var windowPaint2 = new SKPaint()
        {
            Style = SKPaintStyle.Stroke,
            Color = Theme.TextColor,
            StrokeWidth = Theme.LinePaint.StrokeWidth / 2,
            StrokeCap = SKStrokeCap.Butt,
            IsAntialias = true
        };
        
        // Dim based on whether we're currently selecting the wall for interaction or not
        bool inSelectedRoom = !window.IsElementSelected(HasSelection, SelectedElement, room, SelectedRoom);
        // End caps are a quarter of the wall's projected thickness; the pane lines use half the
        // theme line width.
        windowPaint.StrokeWidth = width / 4;
        windowPaint.AlphaPaintForSelectedUI(inSelectedRoom);
        windowPaint2.AlphaPaintForSelectedUI(inSelectedRoom);
        
        // Dimming is applied after the selection alpha, so the in-progress layer change comes on
        // top of it.
        if (dim)
        {
            windowPaint.AlphaColorForInProgressLayer(false);
            windowPaint2.AlphaColorForInProgressLayer(false);
        }
        
        var dir = endPoint - startPoint;

        // Left line
        var norm = Vector2.Normalize(dir.Perpendicular());
        {
            // Each end cap spans the full wall thickness, centred on the end point along the
            // normal.
            var pt1 = startPoint - (norm * width / 2);
            var pt2 = startPoint + (norm * width / 2);
            canvas.DrawLine(pt1.X, pt1.Y, pt2.X, pt2.Y, windowPaint);
        }
        
        // Right line
        {
            var pt1 = endPoint - (norm * width / 2);
            var pt2 = endPoint + (norm * width / 2);
            canvas.DrawLine(pt1.X, pt1.Y, pt2.X, pt2.Y, windowPaint);
        }
        
        // Window pane (top)
        {
            // The pane line is inset by half its stroke so its outer edge sits on the wall face:
            // with a thickness of 20 and a stroke of 2, the centre lies 9 from the middle and the
            // stroke covers 8 to 10.
            var pt1 = startPoint - (norm * ((width / 2) - windowPaint2.StrokeWidth / 2));
            var pt2 = endPoint - (norm * ((width / 2) - windowPaint2.StrokeWidth / 2));
            canvas.DrawLine(pt1.X, pt1.Y, pt2.X, pt2.Y, windowPaint2);
        }
        // Window pane (bottom)
        {
            var pt1 = startPoint + (norm * ((width / 2) - windowPaint2.StrokeWidth / 2));
            var pt2 = endPoint + (norm * ((width / 2) - windowPaint2.StrokeWidth / 2));
            canvas.DrawLine(pt1.X, pt1.Y, pt2.X, pt2.Y, windowPaint2);
        }
        
        // Arrows
        {
            // The orientation line sits one eighth of the thickness off centre: toward the normal
            // for Out and for any unlisted value, and away from it for In.
            var orientationOffset = norm * (width / 8);
            Vector2 transform = orientation switch
            {
                WindowOrientation.Out => orientationOffset,
                WindowOrientation.In => -orientationOffset,
                _ => orientationOffset
            };

            {
                var pt1 = startPoint + transform;
                var pt2 = endPoint + transform;
                canvas.DrawLine(pt1.X, pt1.Y, pt2.X, pt2.Y, windowPaint2);
            }
        }
    }
}
