using System;
using System.Linq;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers;
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

/// <summary>
/// Renders scale markers in the top left and bottom right of canvas.
/// </summary>
public class ScaleMarkerDecoration(
    bool isFloorplan = false,
    Func<ScaleMarkerDecoration.Alignment> getAlignment = null,
    Func<bool> scaledGridSupport = null) : RendererDecoration
{
    public enum Alignment
    {
        Right,
        Left
    }

    public override DetailLayer RenderAt => DetailLayer.InFront;
    
    // All the markers we can support
    private static readonly float[] ScaleMarkers = 
        [ 0.01f, 0.02f, 0.05f, 0.1f, 0.2f, 0.5f, 1, 2, 5, 10, 20, 50, 100, 150, 200, 250, 300 ];

    // Go with the shortest distance between the provided marker and scale markers.
    private static float NearestScaleMarker(float x)
    {
        // Above the largest table entry, snap to the nearest hundred instead, e.g. 430 gives 400
        // and 460 gives 500.
        if (x > 300)
            return MathF.Round(x / 100) * 100;
        
        // Picks the table entry closest to x, e.g. 7 gives 5. On an exact tie the later, larger
        // entry wins.
        return ScaleMarkers.Aggregate((a, b) => MathF.Abs(a - x) < MathF.Abs(b - x) ? a : b);
    }
    
    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        // Both feature toggles must be on.
        if (!FeatureToggle.ScaleMarkerEnabled || !FeatureToggle.ScaleGridsEnabled)
            return;
        
        // Only the Major and Minor grid modes show a marker. Any other mode hides it.
        if (AppDeviceSettings.ScaleGridMode != ScaleGridMode.Major &&
            AppDeviceSettings.ScaleGridMode != ScaleGridMode.Minor)
            return;
        
        // A null support callback counts as supported. Only an explicit false hides the marker.
        if (!theme.RenderScaleMarker || scaledGridSupport?.Invoke() == false)
            return;

        // Only a plain 2D camera qualifies. A CameraTransition is rejected even if it derives from
        // Camera2D.
        var cameraValidated = camera.ActiveCamera is Camera2D and not CameraTransition;
        if (!cameraValidated)
            return;
        
        // A zero or infinite unit length would make the division in GetNearestScaleMarker give
        // infinity or NaN.
        if (double.IsInfinity(camera.UnitLength) || camera.UnitLength == 0)
            return;
            
        // Both markers share one baseline. Top puts its tick and label above it, Bottom below, and
        // each uses the opposite unit system, so both systems are always shown.
        RenderScaleMarker(camera, theme, canvas, MeasuringUnitsSettings.MetricSelected,
            ScaleMarkerPosition.Top);

        RenderScaleMarker(camera, theme, canvas, !MeasuringUnitsSettings.MetricSelected,
            ScaleMarkerPosition.Bottom);
    }

    /// <summary>
    /// Aims for a line about a fifth of CanvasScale long. Example: scale 1000 gives 200; with
    /// singleUnitLength 100 that is 2 units, so marker 2 and a 200 px line.
    /// </summary>
    protected float GetNearestScaleMarker(SkiaCamera camera, bool metric, out float singleUnitLength)
    {
        var scale = camera.CanvasScale;
        var scaleMargin = scale / 5;

        // Unit length is initially always represented in feet, so convert it into meters if we've got metric
        // activated
        var camUnitLength = camera.UnitLength * scale;
        // 3.28084 is feet per meter.
        singleUnitLength = metric ? camUnitLength : camUnitLength / 3.28084f;
        
        // Just assuming that the app unit is metric rn, we can figure out how wide a meter by dividing screen width
        // by our scale gradient. Multiple things are checked for:
        //
        // - If canvas scale is small, small meter roundings will be possible.
        // - If canvas scale is large, 1 meter will yield a huge ~3300 reading, while 0.1 will do in this case.
        var markerWidth = scaleMargin / singleUnitLength;

        // Get the nearest scale marker width
        var marker = NearestScaleMarker(markerWidth);

        // Don't display 5cm if we're in imperial
        if (marker < 0.06f && !metric)
            marker = 0.05f; // 5cm is the closest imperial can go

        return marker;
    }

    /// <param name="camera">
    /// Camera used to measure the scale.</param>
    /// <param name="theme">
    /// Rendering theme for the application.</param>
    /// <param name="canvas">
    /// Canvas where the scale marker will be rendered.</param>
    /// <param name="isMetric">
    /// Is the scale given metric?</param>
    /// <param name="position">
    /// Scale marker drawn top left, or bottom right?</param>
    private void RenderScaleMarker(SkiaCamera camera, SkiaTheme theme, SKCanvas canvas, bool isMetric, ScaleMarkerPosition position)
    {
        // Read before ResetMatrix below, which discards this scale. It keeps stroke width and tick
        // size in step with the zoomed view.
        var matrixScale = canvas.TotalMatrix.GetScale();

        var marker = GetNearestScaleMarker(camera, isMetric, out var singleUnitLength);
        // markerValue only feeds the label text. The line length uses marker.
        var markerValue = isMetric ? marker : marker / 3.28084f; // Well, magic number ...

        var units = isMetric
            ? MeasuringUnitsSettings.DynamicMetric
            : MeasuringUnitsSettings.DynamicImperial;

        // A null alignment callback means Right.
        var alignment = getAlignment?.Invoke() ?? Alignment.Right;

        // This only affects non-floorplan padding. Floorplans always use 192.
        var alignmentWidth = alignment switch
        {
            Alignment.Left => isFloorplan ? 192 : 576,
            Alignment.Right => isFloorplan ? 192 : 384,
            _ => throw new ArgumentOutOfRangeException()
        };

        // 48dp / 512dp = side padding.
        var sidePadding = theme.ScaleByDensity(48 + 16);

        var bottomPadding = theme.ScaleByDensity(isFloorplan ? 192 : alignmentWidth);
        
        var leftMarkerPosition = sidePadding;
        var rightMarkerPosition = camera.CanvasBounds.Width - sidePadding;
        var bottomMarkerPosition = camera.CanvasBounds.Height - bottomPadding;

        // How far we want to draw the line
        var scaleLineLength = marker * singleUnitLength;

        // Disposing restores the saved matrix. After the reset, drawing is in raw canvas pixels,
        // so CanvasBounds positions apply directly.
        using var _ = new SKAutoCanvasRestore(canvas, true);
        canvas.ResetMatrix();

        // The theme paints are shared, so the old values are put back at the end of the method.
        var oldAlign = theme.LabelText.TextAlign;
        var oldWidth = theme.LinePaint.StrokeWidth;
        theme.LinePaint.StrokeWidth = oldWidth * matrixScale;

        theme.LabelText.TextAlign = alignment switch
        {
            Alignment.Right => SKTextAlign.Right,
            Alignment.Left => SKTextAlign.Left,
            _ => throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null)
        };

        // Despite the name, this is the vertical tick length: upward for Top, downward for Bottom.
        // Example: matrix scale 60 gives a 2 px tick.
        var xScaleLocation = position switch
        {
            ScaleMarkerPosition.Top => -matrixScale / 30.0f,
            ScaleMarkerPosition.Bottom => matrixScale / 30.0f,
            _ => throw new ArgumentOutOfRangeException(nameof(position), position, null)
        };

        // Text is drawn from its baseline. Top sits two strokes above the line; Bottom drops a
        // full text height plus a stroke below it.
        var yScaleLocation = position switch
        {
            ScaleMarkerPosition.Top => -theme.LinePaint.StrokeWidth * 2,
            ScaleMarkerPosition.Bottom => theme.LabelText.TextSize + theme.LinePaint.StrokeWidth,
            _ => throw new ArgumentOutOfRangeException(nameof(position), position, null)
        };

        // Y position of the scale marker line.
        var yLocation = bottomMarkerPosition;

        // X position where the horizontal line will be drawn from.
        var lineStart = alignment switch
        {
            Alignment.Left => leftMarkerPosition,
            Alignment.Right => rightMarkerPosition - scaleLineLength,
            _ => throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null)
        };

        // X position where the horizontal line will be drawn to.
        var lineEnd = alignment switch
        {
            Alignment.Left => leftMarkerPosition + scaleLineLength,
            Alignment.Right => rightMarkerPosition,
            _ => throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null)
        };

        // X position where the vertical lines will be drawn from and to.
        // Em dashes will be drawn here.
        var cornerLocation = alignment switch
        {
            Alignment.Left => lineEnd,
            Alignment.Right => lineStart,
            _ => throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null)
        };

        // Text starts from the edge of the screen, so add a little bit of padding
        // based on the alignment.
        var textOffset = alignment switch
        {
            Alignment.Left => leftMarkerPosition + theme.LinePaint.StrokeWidth,
            Alignment.Right => rightMarkerPosition - theme.LinePaint.StrokeWidth,
            _ => throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null)
        };

        // draw horizontal line
        canvas.DrawLine(lineStart, yLocation, lineEnd, yLocation, theme.LinePaint);

        // draw vertical lines
        canvas.DrawLine(cornerLocation, yLocation, cornerLocation, yLocation + xScaleLocation, theme.LinePaint);

        // draw text
        canvas.DrawText(SkiaLibUtils.GetScaleMarkerText(markerValue, units), textOffset,
            yLocation + yScaleLocation, theme.LabelText);

        // Ensure this gets set back when we're finished, because undoubtedly it wreaks havoc
        // with our existing alignment.
        theme.LinePaint.StrokeWidth = oldWidth;
        theme.LabelText.TextAlign = oldAlign;
    }

    private enum ScaleMarkerPosition
    {
        Top,
        Bottom
    }
}
