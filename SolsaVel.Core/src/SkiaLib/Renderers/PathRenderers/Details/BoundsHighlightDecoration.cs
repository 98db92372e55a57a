/*
 * Draws a rectangle around the X/Y extent of every point in all layers while the visibility
 * delegate returns true. The box is padded by 5% of the width and height on each side. Points are
 * reduced to a world-space minimum and maximum, and the four padded corners are projected through
 * the camera. The box is then drawn as four lines.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;
using System.Numerics;
using BravaFen;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class BoundsHighlightDecoration : RendererDecoration
{
    /// <summary>
    /// Holds the constructor's isVisible delegate; a null delegate means the box is never drawn.
    /// </summary>
    private readonly Func<bool>? isRendering;
    private readonly Func<List<SkiaLayerData>>? getLayers;

    public override DetailLayer RenderAt => DetailLayer.InFront;

    public BoundsHighlightDecoration(Func<bool>? isVisible = null, Func<List<SkiaLayerData>>? getLayers = null)
    {
        isRendering = isVisible;
        this.getLayers = getLayers;
    }

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        if (isRendering?.Invoke() is not true)
            return;

        List<SkiaLayerData>? layers = this.getLayers?.Invoke();
        if (layers is null || layers.Count == 0)
            return;

        // Starting at opposite extremes lets the first point set both bounds. Z plays no part.
        Vector2 minimum = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 maximum = new Vector2(float.MinValue, float.MinValue);
        IEnumerable<double[]> source = layers.SelectMany(layer => layer.Points, (layer, point) => point.XYZ);
        foreach (double[] xyz in source)
        {
            minimum.X = MathF.Min(minimum.X, (float) xyz[0]);
            maximum.X = MathF.Max(maximum.X, (float) xyz[0]);
            minimum.Y = MathF.Min(minimum.Y, (float) xyz[1]);
            maximum.Y = MathF.Max(maximum.Y, (float) xyz[1]);
        }

        // For example, X running from 0 to 200 gives 10 of padding, so the box spans -10 to 210.
        float paddingX = MathF.Abs(maximum.X - minimum.X) * 0.05f;
        float paddingY = MathF.Abs(maximum.Y - minimum.Y) * 0.05f;

        // Corners are built in world space and then projected. Under a rotated camera the box
        // therefore appears as a rotated quadrilateral, not an axis-aligned screen rectangle.
        Vector2 topLeft = new Vector2(minimum.X - paddingX, minimum.Y - paddingY).ToProjVector2((Matrix4x4)camera);
        Vector2 topRight = new Vector2(maximum.X + paddingX, minimum.Y - paddingY).ToProjVector2((Matrix4x4)camera);
        Vector2 bottomRight = new Vector2(maximum.X + paddingX, maximum.Y + paddingY).ToProjVector2((Matrix4x4)camera);
        Vector2 bottomLeft = new Vector2(minimum.X - paddingX, maximum.Y + paddingY).ToProjVector2((Matrix4x4)camera);

        SKPaint boxLinePaint = theme.BoxLinePaint;
        canvas.DrawLine(topLeft.X, topLeft.Y, topRight.X, topRight.Y, boxLinePaint);
        canvas.DrawLine(topRight.X, topRight.Y, bottomRight.X, bottomRight.Y, boxLinePaint);
        canvas.DrawLine(bottomRight.X, bottomRight.Y, bottomLeft.X, bottomLeft.Y, boxLinePaint);
        canvas.DrawLine(bottomLeft.X, bottomLeft.Y, topLeft.X, topLeft.Y, boxLinePaint);
    }
}
