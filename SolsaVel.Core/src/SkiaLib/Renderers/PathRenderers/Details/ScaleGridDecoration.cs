/*
 * Draws a major grid sized from the scale marker behind the paths in 2D views, with minor
 * subdivisions added in Minor mode, by tiling one cell's pattern through
 * SKPathEffect.Create2DPath. Each render asks the base class for the nearest marker length and
 * uses its last digit to choose how many minor cells fit in one major cell. It rebuilds the cell
 * pattern in the two reusable paths and fills a rectangle covering the rotated canvas with paints
 * that tile the pattern. The tiling is shifted by the projected world origin taken modulo one
 * major cell, plus half a cell.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SkiaSharp;
using System.Drawing;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class ScaleGridDecoration : ScaleMarkerDecoration
{
    private readonly SKPath _majorGridLines;
    private readonly SKPath _minorGridLines;
    
    private readonly SKPaint _majorGridPaint;
    private readonly SKPaint _minorGridPaint;
    private readonly Func<bool> _scaledGridSupport;

    public ScaleGridDecoration(
        bool isFloorplan = false, 
        Func<ScaleMarkerDecoration.Alignment> getAlignment = null,
        Func<bool> scaledGridSupport = null) 
        : base(isFloorplan, getAlignment, scaledGridSupport)
    {
        this._majorGridLines = new SKPath();
        this._minorGridLines = new SKPath();
        
        this._majorGridPaint = new SKPaint();
        this._minorGridPaint = new SKPaint();

        this._scaledGridSupport = scaledGridSupport;
    }

    public override DetailLayer RenderAt => DetailLayer.Behind;

    public override void Dispose()
    {
        this._majorGridLines.Dispose();
        this._minorGridLines.Dispose();
        
        this._majorGridPaint.Dispose();
        this._minorGridPaint.Dispose();
        
        base.Dispose();
    }

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        // The new scaled grid is what should be rendered if it's enabled with FeatureToggles
        if (FeatureToggle.ScaleGridsEnabled == false)
        {
            return;
        }
        
        // If the callback is missing, the support check here counts as true, and the settings'
        // mode is used.
        var gridMode = this._scaledGridSupport?.Invoke() ?? true ? AppDeviceSettings.ScaleGridMode : ScaleGridMode.Off;
        
        // && binds tighter than ||, so the method returns when the scale marker is off or when the
        // mode is neither Major nor Minor.
        if (!theme.RenderScaleMarker || gridMode != ScaleGridMode.Major && gridMode != ScaleGridMode.Minor)
        {
            return;
        }
        
        {
            // Returns for any camera that is not a Camera2D, and for camera transitions.
            if (camera.ActiveCamera is not Camera2D || camera.ActiveCamera is CameraTransition)
            {
                return;
            }
        }

        // Lengths measured in pixels are divided by this zoom below so that they match the
        // canvas's current scale.
        var zoom = canvas.TotalMatrix.GetScale();
        var rotation = (camera.ActiveCamera as Camera2D)?.CurrentRotation ?? 0;
        var gridColor = theme.GridPaint.Color;
        
        this._majorGridLines.Rewind();
        this._minorGridLines.Rewind();
        
        // curMeasure is the side of one major cell.
        var markerLength = this.GetNearestScaleMarker(camera, MeasuringUnitsSettings.MetricSelected, out var metricScale);
        var curMeasure = markerLength * metricScale;
        
        var scaleOfMarker = GetLastDigit(markerLength);
        // The last digit sets the number of minor cells per major cell, with 0 and 1 becoming 10:
        // a marker of 5 gives 5 cells, 20 gives 10, and 0.25 gives 2.
        var unitScale = scaleOfMarker is 0 or 1 ? 10 : scaleOfMarker;
        var minorLineLength = markerLength / unitScale;
        var minorMeasure = minorLineLength * metricScale;
        
        var point = new Vector3(0.0f, 0.0f, 0.0f);
        var centerPt = point.ToProjVector2(camera) * zoom;
        var c = new Vector2(0, 0);
        var cpo = centerPt.Rotate(rotation);
        // C# % keeps the sign of the dividend, so the offset lies strictly within one cell either
        // side of zero.
        var cpt = new Vector2(cpo.X % curMeasure, cpo.Y % curMeasure);
        
        var left = c.X - camera.CanvasBounds.Width / 2;
        var right = c.X + camera.CanvasBounds.Width / 2;
        var bottom = c.Y - camera.CanvasBounds.Height / 2;
        var top = c.Y + camera.CanvasBounds.Height / 2;
        
        // The canvas corners are rotated and wrapped in an axis-aligned box, so the rectangle
        // still covers the whole canvas after the canvas is rotated by -rotation.
        var rotatedTL = new Vector2(left, bottom).Rotate(rotation);
        var rotatedTR = new Vector2(right, bottom).Rotate(rotation);
        var rotatedBL = new Vector2(left, top).Rotate(rotation);
        var rotatedBR = new Vector2(right, top).Rotate(rotation);
        
        var minX = Math.Min(rotatedTL.X, Math.Min(rotatedTR.X, Math.Min(rotatedBL.X, rotatedBR.X)));
        var maxX = Math.Max(rotatedTL.X, Math.Max(rotatedTR.X, Math.Max(rotatedBL.X, rotatedBR.X)));
        var minY = Math.Min(rotatedTL.Y, Math.Min(rotatedTR.Y, Math.Min(rotatedBL.Y, rotatedBR.Y)));
        var maxY = Math.Max(rotatedTL.Y, Math.Max(rotatedTR.Y, Math.Max(rotatedBL.Y, rotatedBR.Y)));
        
        var canvasBounds = new RectangleF(minX, minY, maxX - minX, maxY - minY);
        
        var mLineLength = curMeasure / zoom;
        var mmLineLength = minorMeasure / zoom;
        
        var sr = new SKRect(canvasBounds.Left / zoom, canvasBounds.Top / zoom, canvasBounds.Right / zoom, canvasBounds.Bottom / zoom);
        // Inflating by one and a half cells on each side covers the translation applied below,
        // which is always less than one and a half cells.
        sr.Inflate(mLineLength * 1.5f, mLineLength * 1.5f);

        // The paths were rewound above and start at (0, 0). The major pattern draws one cell's
        // left and top edges, and tiling these edges forms the full grid.
        this._majorGridLines.LineTo(0, mLineLength);
        this._majorGridLines.LineTo(mLineLength, mLineLength);

        // Adds interior lines at i × mmLineLength in both directions; with unitScale 5 there are
        // four each way, and positions 0 and 5 fall on major lines.
        for (int i = 1; i < unitScale; i++)
        {
            this._minorGridLines.MoveTo(i * mmLineLength, 0);
            this._minorGridLines.LineTo(i * mmLineLength, mLineLength);
            
            this._minorGridLines.MoveTo(0, i * mmLineLength);
            this._minorGridLines.LineTo(mLineLength, i * mmLineLength);
        }
        
        // The lattice spacing is one major cell on both axes.
        var matrix = SKMatrix.CreateScale(mLineLength, mLineLength);

        // The path effects are created for each frame and disposed when Render ends.
        using var majorEffects = SKPathEffect.Create2DPath(matrix, this._majorGridLines);
        using var minorEffect = SKPathEffect.Create2DPath(matrix, this._minorGridLines);

        this._majorGridPaint.Style = SKPaintStyle.Stroke;
        this._majorGridPaint.StrokeWidth = theme.GridPaint.StrokeWidth * 1.5f;
        this._majorGridPaint.Color = theme.GridPaint.Color;
        this._majorGridPaint.PathEffect = majorEffects;
        this._majorGridPaint.IsAntialias = true;
        
        this._minorGridPaint.Style = SKPaintStyle.Stroke;
        this._minorGridPaint.StrokeWidth = theme.MinorGridPaint.StrokeWidth;
        this._minorGridPaint.Color = theme.MinorGridPaint.Color;
        this._minorGridPaint.PathEffect = minorEffect;
        this._minorGridPaint.IsAntialias = false;

        using (new SKAutoCanvasRestore(canvas))
        {
            // The rotation comes before the translations, so both shifts are measured in the
            // rotated frame.
            canvas.RotateRadians(-rotation);
            canvas.Translate(cpt.X / zoom, cpt.Y / zoom);
            canvas.Translate(-mLineLength / 2f, -mLineLength / 2f);

            // Show minor grid at the same time as the major grid
            if (gridMode == ScaleGridMode.Minor)
            {
                // The minor grid is drawn first, so the major lines are painted over it.
                canvas.DrawRect(sr, this._minorGridPaint);    
            }
            
            // Show major grid
            canvas.DrawRect(sr, this._majorGridPaint);
            
        }
    }

    /// <summary>
    /// For values below 1, scales the value so that its first decimal digit at that magnitude
    /// becomes the units digit: 0.005, 0.05 and 0.5 all give 5. Values of 1 or more return the
    /// units digit, so 25 gives 5, and values under 0.001 give 0.
    /// </summary>
    private static int GetLastDigit(float val)
    {
        switch (val)
        {
            case < 0.01F:
                return (int)(val * 1000) % 10;
            case < 0.1F:
                return (int)(val * 100) % 10;
            case < 1F:
                return (int)(val * 10) % 10;
            default:
                return (int)val % 10;
        }
    }
}
