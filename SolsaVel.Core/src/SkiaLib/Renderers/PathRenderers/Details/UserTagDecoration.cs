/*
 * Draws a rounded label box with an upward pointer below each tagged point, showing the point's
 * user tag in dark bold text on the primary fill colour. Sizes are divided by the canvas matrix
 * scale, so the label keeps the same on-screen size at any zoom. One reusable path is rewound and
 * rebuilt for each label. The text paint's colour and size are restored after every draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public class UserTagDecoration : RendererDecoration
{
    /// <summary>
    /// Each entry pairs a tagged point with the layer index used to project it.
    /// </summary>
    private readonly Func<List<(BravodexPoint, int)>> _userTagPoints;
    private readonly SKPath _tempPath;

    public UserTagDecoration(Func<List<(BravodexPoint, int)>> userTagPoints = null)
    {
        _userTagPoints = userTagPoints;
        _tempPath = new SKPath();
    }

    public override DetailLayer RenderAt => DetailLayer.InFront;

    public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
    {
        // A null callback renders nothing.
        var points = _userTagPoints?.Invoke() ?? new List<(BravodexPoint, int)>();
        foreach (var tuple in points)
            AddLabelToPoint(canvas, theme, camera, tuple.Item1, tuple.Item2);
    }

    private void AddLabelToPoint(SKCanvas canvas, SkiaTheme theme, SkiaCamera camera, BravodexPoint poiPoint, int layerIndex)
    {
        var scale = canvas.TotalMatrix.GetScale();

        // Measure the text
        var labelText = poiPoint.UserTag;
        var paint = theme.BoldDarkLabelText;
        // The padding equals the label text size on screen, converted to canvas units.
        var labelPadding = theme.LabelTextSize / scale;

        var textBounds = new SKRect();
        paint.MeasureText(labelText, ref textBounds);
        // The text is measured at the paint's screen text size, then converted to canvas units by
        // dividing by the scale.
        var textWidth = textBounds.Width / scale;
        var textHeight = textBounds.Height / scale;
        var verticalPadding = labelPadding / 2;
        var boxMinHeight = (verticalPadding * 2) + (labelPadding * 2);
        // The width is never less than three paddings (the vertical padding is half a padding), so
        // very short tags still get a box.
        var boxWidth = Math.Max(textWidth + (2 * labelPadding), boxMinHeight);

        var xy = ProjectionController.GetProjection(poiPoint, camera, false, layerIndex);
        var poiX = xy.X;
        var poiY = xy.Y;

        // Constrain the box to the X position of the POI (Floor Anchor, or Where the user long pressed)
        var startPoint = new SKPoint(poiX, poiY);
        var boxSize = new SKSize(boxWidth, textHeight + (2 * labelPadding));

        var screenWidth = camera.CanvasBounds.Width / scale;
        // Fraction of the screen width at the point: 0 at the left edge, 1 at the right.
        var proportion = poiX / screenWidth;
        
        // Worked example: with padding 10 and a box 100 wide, the vertical padding is 5 and
        // widthForX is 100 - 20 - 10 = 70. A point at mid-screen shifts the box left by 15 + 35 =
        // 50, which centres the box on the point.
        var widthForX = boxWidth - 2 * labelPadding - 2 * verticalPadding;
        var minX = -verticalPadding - labelPadding;
        // At the left edge the box shifts left by none of widthForX, at the right edge by all
        // of it, on top of the fixed padding shift.
        minX -= widthForX * proportion;
        
        // Drops the box 2.5 selected-node radii below the point, leaving room for the pointer that
        // rises above its top edge.
        startPoint.Offset(minX, theme.NodeSelectedRadius * 2.5f);
        var boundingBox = SKRect.Create(startPoint, boxSize);


        // Calculate the path parameter
        var pathBodyHeight = boundingBox.Height - (verticalPadding * 2);
        var stubWidth = labelPadding * 1.5f;
        var arrowWidth = labelPadding / 2;
        var arrowHeight = labelPadding / 2;
        var arrowRadius = arrowHeight / 2;
        // Rewind clears the path from the previous label. The outline has corners rounded by the
        // vertical padding and, on the top edge, a stub rising to a rounded tip at the point's x.
        _tempPath.Rewind();
        _tempPath.MoveTo(boundingBox.Left, boundingBox.MidY);
        _tempPath.LineTo(boundingBox.Left, boundingBox.MidY + pathBodyHeight / 2);
        _tempPath.ArcTo(boundingBox.Left, boundingBox.Top, boundingBox.Left + verticalPadding, boundingBox.Top, verticalPadding);
        _tempPath.LineTo(poiX - stubWidth / 2, boundingBox.Top);
        _tempPath.LineTo(poiX - arrowWidth / 2, boundingBox.Top - arrowHeight);
        _tempPath.ArcTo(poiX, boundingBox.Top - arrowHeight - arrowRadius, poiX + arrowWidth / 2, boundingBox.Top - arrowHeight, arrowRadius);
        _tempPath.LineTo(poiX + stubWidth / 2, boundingBox.Top);
        _tempPath.LineTo(boundingBox.Right - verticalPadding, boundingBox.Top);
        _tempPath.ArcTo(boundingBox.Right, boundingBox.Top, boundingBox.Right, boundingBox.Top + verticalPadding, verticalPadding);
        _tempPath.LineTo(boundingBox.Right, boundingBox.Bottom - verticalPadding);
        _tempPath.ArcTo(boundingBox.Right, boundingBox.Bottom, boundingBox.Right - verticalPadding, boundingBox.Bottom, verticalPadding);
        _tempPath.LineTo(boundingBox.Left + verticalPadding, boundingBox.Bottom);
        _tempPath.ArcTo(boundingBox.Left, boundingBox.Bottom, boundingBox.Left, boundingBox.Bottom - verticalPadding, verticalPadding);
        _tempPath.Close();

        var oldColor = paint.Color;
        var oldTextSize = paint.TextSize;
        paint.Color = theme.DarkTextColor;
        // Scaling the text size matches the canvas-unit box measurements, so text stays a constant
        // size on screen.
        paint.TextSize /= scale;
        var textHeightAdjustment = paint.FontMetrics.Descent - paint.FontMetrics.Ascent;
        // Baseline offset that centres the text vertically: half the font height minus the
        // descent.
        var textVerticalCenter = textHeightAdjustment / 2 - paint.FontMetrics.Descent;

        // The fill is drawn before the text, so the text stays visible on top of it.
        canvas.DrawPath(_tempPath, theme.PrimaryColorFillPaint);
        canvas.DrawText(labelText, boundingBox.MidX, boundingBox.MidY + textVerticalCenter, paint);
        // Restored because the bold label paint is shared theme state.
        paint.Color = oldColor;
        paint.TextSize = oldTextSize;
    }
}
