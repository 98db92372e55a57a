/*
 * Draws a small axis gizmo at the world origin with a colored letter just past each tip. X and Y
 * are always drawn; Z is added in 3D views or in the best-fit-plane projection. OnDataUpdated
 * rescales the axis tips from the data bounds. Each render projects the origin and the tips
 * through the camera matrix.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;
using System.Numerics;
using SolsaVel.Core.Utilities;
using BravaFen;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class AxisDecoration : RendererDecoration
{
    public override DetailLayer RenderAt => DetailLayer.InFront;

    /// <summary>
    /// The origin never moves. The tips stay at unit length until the first data update scales
    /// them.
    /// </summary>
    private readonly Vector3 _axisCenter = Vector3.Zero;
    private Vector3 _axisX = Vector3.UnitX;
    private Vector3 _axisY = Vector3.UnitY;
    private Vector3 _axisZ = Vector3.UnitZ;

    public override void OnDataUpdated(BoxF bounds)
    {
        base.OnDataUpdated(bounds);
        // Axis length is a quarter of one sixth of the padded extent. For example, bounds of 100
        // by 60 give an extent of 110, a step of about 18.33 and an axis length of about 4.58.
        float extent = MathF.Max(bounds.Width, bounds.Height) * 1.1f;
        int divisions = 6;
        float step = extent / divisions;
        float axisLength = step * 0.25f;
        _axisX = Vector3.UnitX * axisLength;
        _axisY = Vector3.UnitY * axisLength;
        _axisZ = Vector3.UnitZ * axisLength;
    }

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        if (!theme.RenderAxis)
            return;

        Vector2 axisStart = _axisCenter.ToProjVector2((Matrix4x4)camera);
        Vector2 axisEndX = _axisX.ToProjVector2((Matrix4x4)camera);
        Vector2 axisEndY = _axisY.ToProjVector2((Matrix4x4)camera);
        canvas.DrawLine(axisStart.X, axisStart.Y, axisEndX.X, axisEndX.Y, theme.AxisXPaint);
        canvas.DrawLine(axisStart.X, axisStart.Y, axisEndY.X, axisEndY.Y, theme.AxisYPaint);
        RenderAxisLabel(canvas, theme, axisStart, axisEndX, "X", theme.AxisXColor);
        RenderAxisLabel(canvas, theme, axisStart, axisEndY, "Y", theme.AxisYColor);

        // 2D views other than the best-fit plane stop after X and Y.
        if (camera.ActiveCamera is Camera2D && camera.Projection != ProjectionModeEnum.BestFitPlane)
            return;

        Vector2 axisEndZ = _axisZ.ToProjVector2((Matrix4x4)camera);
        canvas.DrawLine(axisStart.X, axisStart.Y, axisEndZ.X, axisEndZ.Y, theme.AxisZPaint);
        RenderAxisLabel(canvas, theme, axisStart, axisEndZ, "Z", theme.AxisZColor);
    }

    private static void RenderAxisLabel(SKCanvas canvas, SkiaTheme theme, Vector2 axisStart, Vector2 axisEnd, string label, SKColor color)
    {
        // Text size is divided by the canvas scale so labels stay the same size on screen while
        // zooming. It is multiplied back at the end and the color is restored, because the theme
        // paint is shared.
        float totalScale = canvas.TotalMatrix.GetScale();
        SKPaint labelText = theme.LabelText;
        SKColor previousColor = labelText.Color;
        labelText.Color = color;
        labelText.TextSize /= totalScale;
        float textHeight = labelText.FontMetrics.Descent - labelText.FontMetrics.Ascent;
        // Works out to minus half of (ascent + descent). This moves the baseline so the text is
        // vertically centred on the label point.
        float verticalOffset = textHeight / 2f - labelText.FontMetrics.Descent;
        float labelDistance = theme.LinePaint.StrokeWidth * 3f;
        // The label sits three line widths past the tip, along the axis direction.
        Vector2 offset = (axisEnd - axisStart).Normalize() * labelDistance;
        Vector2 labelPosition = new Vector2(axisEnd.X, axisEnd.Y) + offset;
        canvas.DrawText(label, labelPosition.X, labelPosition.Y + verticalOffset, labelText);
        labelText.TextSize *= totalScale;
        labelText.Color = previousColor;
    }
}
