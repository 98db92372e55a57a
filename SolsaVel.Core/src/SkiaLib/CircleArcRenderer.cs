/*
 * Draws arc and circle measurements on a SkiaSharp canvas. When the drawing data changes, the
 * change hook formats the circle result's lengths, angle and areas into cached label strings. The
 * render override then picks an arc or circle routine from the measurement mode, and that routine
 * reads those strings. Both routines divide the result's radius by the drawing scale and negate
 * the display centre's Y. They then draw construction lines, the shape and the nodes, and add
 * labels when the line-label setting is non-zero. The circle routine also keeps a flag across
 * frames that decides whether its area label sits above or below the centre.
 */
using System;
using BravaFen;
using SkiaSharp;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.SkiaLib
{
    /** <summary>
     * This class is used to render specific info for the arc or circle modes.
     * </summary> */
    public class CircleArcRenderer : SingleLayerSkiaRenderer
    {
        /// <summary>
        /// Kept between frames and starts true, so the first circle frame puts the area label at y
        /// + radius / 2. It changes only when the on-screen orientation test in the circle routine
        /// reverses.
        /// </summary>
        private Boolean _circleAreaRenderingTop = true;
        /// <summary>
        /// Cached label texts, assigned only when SpecificResult is a circle result. Until then
        /// they are null, and if a later result is of another type they keep their previous values.
        /// </summary>
        private String? _radiusText;
        private String? _diameterText;
        private String? _circumferenceText;
        private String? _sagittaText;
        private String? _chordText;
        private String? _arcText;
        private String? _angleText;
        private String? _areaText;

        /// <summary>
        /// Overlay strings built from localised format strings. The arc routine draws them stacked
        /// in the lower-right corner when nothing is selected.
        /// </summary>
        private String? _segmentAreaOverlayText;
        private String? _angleOverlayText;
        private String? _totalAreaOverlayText;

        /// <summary>
        /// Reports point selection as enabled in both arc and circle modes.
        /// </summary>
        protected override Boolean PointSelectionEnabled
        {
            get => true;
        }

        /** <summary> Default empty constructor </summary> */
        public CircleArcRenderer() : base() { }

        /** <summary> Constructor which sets the theme </summary> */
        public CircleArcRenderer(SkiaTheme theme) : base(theme) { }

        /** <summary> Renders shapes </summary> */
        protected override void DoRender(SKCanvas canvas, Single angleInRadians, SKPoint center, Single scale)
        {
            // Two separate mode checks: any other mode makes this renderer draw nothing.
            if (Mode == MeasurementMode.Arc) RenderArc(canvas, angleInRadians);
            if (Mode == MeasurementMode.Circle) RenderCircle(canvas, angleInRadians);
        }

        /** <summary> Updates text </summary> */
        protected override void DoDrawingDataChanged()
        {
            base.DoDrawingDataChanged();

            // Label texts are built only for a circle result; any other result type leaves the
            // cached strings untouched.
            if (SpecificResult is BravodexCircleResult specificResult)
            {
                _radiusText = SkiaLibUtils.GetLengthText(specificResult.Radius);
                _diameterText = SkiaLibUtils.GetLengthText(specificResult.Diameter);
                _circumferenceText = SkiaLibUtils.GetLengthText(specificResult.Circumference);
                _sagittaText = SkiaLibUtils.GetLengthText(specificResult.Sagitta);
                _chordText = SkiaLibUtils.GetLengthText(specificResult.ChordLength);
                _arcText = SkiaLibUtils.GetLengthText(specificResult.ArcLength);
                // The absolute sweep is used, so a clockwise sweep of -90 is labelled the same as
                // +90.
                _angleText = SkiaLibUtils.GetAngleText(Math.Abs(specificResult.ArcAngleSweep));
                _areaText = SkiaLibUtils.GetAreaText(specificResult.Area);

                _segmentAreaOverlayText = String.Format(
                    Strings.Localisation.Draw_Arc_Segment_Area_Format,
                    SkiaLibUtils.GetAreaText(specificResult.SegmentArea)
                    );
                // Reuses _angleText, so the assignment above must run before this one.
                _angleOverlayText = String.Format(
                    Strings.Localisation.Draw_Arc_Segment_Angle_Format,
                    _angleText);
                _totalAreaOverlayText = String.Format(
                    Strings.Localisation.Draw_Arc_Total_Area_Format,
                    _areaText
                    );
            }
        }

        private void RenderArc(SKCanvas canvas, Single angleInRadians)
        {
            if (SpecificResult is BravodexCircleResult specificResult)
            {
                Double radius = specificResult.Radius;
                // A NaN radius skips everything below, including nodes, labels and overlays.
                if (!Double.IsNaN(radius))
                {
                    Double x = Result.CentrePoint.ProjGroundXYZ_Display[0];
                    // y holds the negated display Y. Points are computed around (x, y), and every
                    // canvas call in this routine negates y and each point's Y again. The canvas
                    // therefore receives the display Y.
                    Double y = -Result.CentrePoint.ProjGroundXYZ_Display[1];
                    // Converts the result radius into drawing units, e.g. radius 10 with
                    // DrawingScale 2 gives 5.
                    radius = radius / Result.DrawingScale;
                    Double[] start = BravodexCircleResult.PointOnCircleFromAngle(x, y, radius, specificResult.ArcAngleStart);
                    Double[] end = BravodexCircleResult.PointOnCircleFromAngle(x, y, radius, specificResult.ArcAngleFinish);
                    Double[] sagittaPoint = BravodexCircleResult.PointOnCircleFromAngle(x, y, radius, specificResult.ArcAngleSagitta);


                    // The arc angles are in degrees, since AddArc takes degrees. They are negated
                    // because SkiaSharp measures arc angles clockwise on a Y-down canvas.
                    Double startAngleSk = -specificResult.ArcAngleStart;
                    Double endAngleSk = -specificResult.ArcAngleFinish;
                    Double sweepAngleSk = -specificResult.ArcAngleSweep;

                    // Dashed radii from the centre to the arc's start and end points.
                    canvas.DrawLine((Single)x, -(Single)y, (Single)start[0], -(Single)start[1], Theme.DashedLinePaint);
                    canvas.DrawLine((Single)x, -(Single)y, (Single)end[0], -(Single)end[1], Theme.DashedLinePaint);
                    // ... unless arc is 180 degrees, then all points are on one line and there is no need for another line
                    Boolean renderChord = Math.Abs((Double)Math.Abs(sweepAngleSk) - 180) > 5;
                    // The chord is skipped when the sweep is within 5 degrees of 180. For example,
                    // 178 gives |178 - 180| = 2, so no chord is drawn, while 170 gives 10, so the
                    // chord is drawn.
                    if (renderChord) canvas.DrawLine((Single)start[0], -(Single)start[1], (Single)end[0], -(Single)end[1], Theme.DashedLinePaint);

                    // Midpoint of the chord; start (0, 1) and end (1, 0) give (0.5, 0.5). The
                    // sagitta line runs from the arc's sagitta point to this midpoint.
                    Double[] diameterPointTwo = new Double[] { (start[0] + end[0]) / 2, (start[1] + end[1]) / 2 };
                    canvas.DrawLine((Single)sagittaPoint[0], -(Single)sagittaPoint[1], (Single)diameterPointTwo[0], -(Single)diameterPointTwo[1], Theme.DashedLinePaint);

                    // Bounding square of the circle, needed by AddArc.
                    SKRect rect = new SKRect((Single)(x - radius), (Single)(-y - radius), (Single)(x + radius), (Single)(-y + radius));
                    // Full thin dashed circle drawn as a guide behind the measured arc.
                    canvas.DrawCircle((Single)x, -(Single)y, (Single)radius, Theme.DashedLineThinPaint);

                    SKPath arcPath = new SKPath();
                    arcPath.AddArc(rect, (Single)startAngleSk, (Single)sweepAngleSk);

                    canvas.DrawPath(arcPath, Theme.LinePaint);

                    // Radius of the small angle marker near the centre: a quarter of the radius,
                    // capped at 0.05. A radius of 0.1 gives 0.025, and a radius of 1 gives 0.05.
                    Double circlePointRadius = Math.Min(radius / 4, 0.05f);
                    SKRect circleRect = new SKRect((Single)(x - circlePointRadius), (Single)(-y - circlePointRadius), (Single)(x + circlePointRadius), (Single)(-y + circlePointRadius));

                    SKPath circlePath = new SKPath();
                    circlePath.AddArc(circleRect, (Single)startAngleSk, (Single)sweepAngleSk);
                    canvas.DrawPath(circlePath, Theme.DashedLinePaint);

                    // The centre marker uses the theme node radius, so its size does not depend on
                    // the circle's radius.
                    canvas.DrawCircle((Single)x, -(Single)y, Theme.NodeRadius, Theme.SecondaryPointPaint);

                    RenderNodes(canvas);

                    // Visibility is only ever raised here, never cleared. It tests whether the
                    // centre lies inside the local clip region.
                    if (!IsDrawingVisible) IsDrawingVisible = FastPointInsideLocalClipRegion(x, -y);

                    // line labels

                    if (Settings.MeasurementModeOptionSettings.MMO_Global_Line_Label != 0)
                    {
                        // no need for connecting lines, will connect by arc
                        RenderTextOnEdgeFixedSide(_radiusText, x, y, start[0], start[1], canvas, angleInRadians);
                        // The sagitta label runs from the chord midpoint to the sagitta point. The
                        // chord label is added only when the chord itself was drawn.
                        RenderTextOnEdgeFixedSide(_sagittaText, diameterPointTwo[0], diameterPointTwo[1], sagittaPoint[0], sagittaPoint[1], canvas, angleInRadians);
                        if (renderChord) RenderTextOnEdgeFixedSide(_chordText, end[0], end[1], start[0], start[1], canvas, angleInRadians);

                        SKRect arcRect = new SKRect((Single)(x - radius), (Single)(-y - radius), (Single)(x + radius), (Single)(-y + radius));

                        SKPath arcTextPath = new SKPath();
                        // The label offset is twice the line stroke width, scaled by the current
                        // scale and negated. It is replaced below if the path gets reversed.
                        Single arcTextOffset = -Theme.LinePaint.StrokeWidth * 2 * _currentScale;

                        // The text path always gets a positive sweep. For a negative sweep it
                        // starts at the end angle. For example, start -30 with sweep -60 gives end
                        // -90, and AddArc(-90, 60) covers the same span from -90 to -30.
                        if (sweepAngleSk < 0) arcTextPath.AddArc(arcRect, (Single)endAngleSk, (Single)(-sweepAngleSk));
                        else arcTextPath.AddArc(arcRect, (Single)startAngleSk, (Single)sweepAngleSk);

                        SKPoint firstPoint = arcTextPath[0];
                        SKPoint lastPoint = arcTextPath.LastPoint;
                        // The path's ends are mapped to screen space. If the first end lies to the
                        // right of the last, the text would read upside down, so the path is
                        // rebuilt in reverse starting from its last point. The offset then becomes
                        // the label cap height plus the scaled stroke term.
                        _projectedPointOne = CanvasMatrix.MapPoint(firstPoint);
                        _projectedPointTwo = CanvasMatrix.MapPoint(lastPoint);
                        if (_projectedPointOne.X > _projectedPointTwo.X)
                        {
                            // handles flipping when text would otherwise be rendered upside down
                            SKPath flipPath = new SKPath();
                            flipPath.MoveTo(lastPoint);
                            flipPath.AddPathReverse(arcTextPath);
                            arcTextPath = flipPath;
                            arcTextOffset = Theme.LabelText.FontMetrics.CapHeight + Theme.LinePaint.StrokeWidth * 2 * _currentScale;
                        }

                        RenderTextOnPath(_arcText, arcTextPath, canvas, angleInRadians, textOffset: arcTextOffset);

                        // angle is harder
                        var startAngle = sweepAngleSk < 0
                            ? endAngleSk * (Math.PI / 180)
                            : startAngleSk * (Math.PI / 180);
                        // Both angles are in radians, starting from the lower bound of the arc's
                        // span. endAngle lies |sweep| further on, e.g. start 0 with sweep 90 gives
                        // 0 and π/2.
                        var endAngle = startAngle + (Math.Abs(sweepAngleSk) * (Math.PI / 180));
                        // above angles are from x in a positive anti-clockwise manner, but we need an angle from y positive clockwise
                        startAngle += Math.PI / 2;
                        endAngle += (Math.PI / 2);

                        // With the quarter-turn added, sine gives X and cosine gives Y, measured
                        // around (x, y) at the small marker radius. For example, startAngleSk 0
                        // makes startAngle π/2, which gives x1 = x + r and y1 = y.
                        Double x1 = x + circlePointRadius * Math.Sin(startAngle);
                        Double y1 = y + circlePointRadius * Math.Cos(startAngle);
                        Double x2 = x + circlePointRadius * Math.Sin(endAngle);
                        Double y2 = y + circlePointRadius * Math.Cos(endAngle);
                        Double dY = y2 - y1;
                        Double dX = x2 - x1;
                        x1 = x1 - (dX / 2);
                        y1 = y1 - (dY / 2);
                        x1 = x1 + (dX / 2);
                        y1 = y1 + (dY / 2);
                        RenderTextOnEdgeFixedSide(_angleText, x1, y1, x1, y1, canvas, angleInRadians);
                    }

                    // Overlays appear only when no point and no edge is selected; both indexes are
                    // negative in that case.
                    if (SelectedPoint < 0 && SelectedEdge < 0)
                    {
                        // render area

                        var overlayWidthOffset = Theme.ScaleByDensity(32) * 2;
                        var overlayHeightOffset = Theme.ScaleByDensity(32);
                        var resultX = ImageInfo.Width - overlayWidthOffset;
                        var resultY = ImageInfo.Height - overlayHeightOffset - Theme.GetBannerHeight();

                        // Without a banner and outside an active measurement, the whole stack is
                        // lifted by twice (two label sizes plus 12 scaled units).
                        if (!Theme.RenderBanner && !MeasurementInProgress) resultY -= (Theme.LabelTextSize * 2 + Theme.ScaleByDensity(12)) * 2;
                        RenderTextAsOverlay(_segmentAreaOverlayText, new SKPoint((Single)resultX, (Single)(resultY - Theme.LabelTextSize)), canvas, Theme.LabelRightText);
                        // Each later overlay moves up one label size plus 12 scaled units, so
                        // segment area sits lowest, then angle, then total area on top.
                        resultY -= Theme.LabelTextSize + Theme.ScaleByDensity(12);
                        RenderTextAsOverlay(_angleOverlayText, new SKPoint((Single)resultX, (Single)(resultY - Theme.LabelTextSize)), canvas, Theme.LabelRightText);
                        resultY -= Theme.LabelTextSize + Theme.ScaleByDensity(12);
                        RenderTextAsOverlay(_totalAreaOverlayText, new SKPoint((Single)resultX, (Single)(resultY - Theme.LabelTextSize)), canvas, Theme.LabelRightText);
                    }
                }
            }
        }

        private void RenderCircle(SKCanvas canvas, Single angleInRadians)
        {
            if (SpecificResult is BravodexCircleResult specificResult)
            {
                Double radius = specificResult.Radius;
                if (!Double.IsNaN(radius))
                {
                    Double x = Result.CentrePoint.ProjGroundXYZ_Display[0];
                    Double y = -Result.CentrePoint.ProjGroundXYZ_Display[1];
                    radius = radius / Result.DrawingScale;
                    // This routine passes y to the canvas as is. The point is therefore computed
                    // around (x, -y) and its Y negated when drawn, which places it on the circle
                    // centred at canvas (x, y).
                    Double[] circlePoint = BravodexCircleResult.PointOnCircleFromAngle(x, -y, radius, specificResult.ArcAngleStart);

                    // A setting value of 1 draws a horizontal diameter through the centre. Any
                    // other value draws a radius towards the start angle.
                    Boolean diameterDisplay =
                        Settings.MeasurementModeOptionSettings.MMO_Circle_Display == 1;
                    if (!diameterDisplay)
                        canvas.DrawLine((Single)x, (Single)y, (Single)circlePoint[0], -(Single)circlePoint[1], Theme.DashedLinePaint);
                    else
                        canvas.DrawLine((Single)(x - radius), (Single)y, (Single)(x + radius), (Single)y, Theme.DashedLinePaint);
                    canvas.DrawCircle((Single)x, (Single)y, (Single)radius, Theme.LinePaint);
                    canvas.DrawCircle((Single)x, (Single)y, Theme.NodeRadius, Theme.SecondaryPointPaint);

                    RenderNodes(canvas);

                    if (!IsDrawingVisible) IsDrawingVisible = FastPointInsideLocalClipRegion(x, -y);

                    // line labels

                    if (Settings.MeasurementModeOptionSettings.MMO_Global_Line_Label != 0)
                    {
                        if (!diameterDisplay)
                            RenderTextOnEdge(_radiusText, x, y, circlePoint[0], circlePoint[1], canvas, angleInRadians, Theme.LabelText);
                        else
                            RenderTextOnEdge(_diameterText, x - radius, y, x + radius, y, canvas, angleInRadians, Theme.LabelText);

                        // The circumference text follows a clockwise circle two stroke widths
                        // outside the shape. The label angle is shifted back by a quarter-turn,
                        // and letters are drawn upright.
                        Double circumferencePathRadius = radius + (Theme.LinePaint.StrokeWidth * 2);
                        SKPath circumferencePath = new SKPath();
                        circumferencePath.AddCircle((Single)x, (Single)y, (Single)circumferencePathRadius, SKPathDirection.Clockwise);
                        RenderTextOnPath(_circumferenceText, circumferencePath, canvas, (Single)(angleInRadians - Math.PI / 2), drawLetterUpright: true);

                        // The start-angle point and the centre are projected to screen space to
                        // find which way up the circle appears.
                        _projectedPointOne = CanvasMatrix.MapPoint((Single)circlePoint[0], -(Single)circlePoint[1]);
                        _projectedPointTwo = CanvasMatrix.MapPoint((Single)x, (Single)y);
                        // if the circle is flipped over...
                        if (_circleAreaRenderingTop && _projectedPointOne.Y < _projectedPointTwo.Y) _circleAreaRenderingTop = false;
                        else if (!_circleAreaRenderingTop && _projectedPointOne.Y > _projectedPointTwo.Y) _circleAreaRenderingTop = true;

                        // The flag turns false when the projected point is above the centre on
                        // screen (smaller Y) and true when it is below. Equal Y values keep the
                        // last choice. The area label sits half a radius from the centre, and the
                        // last argument is 1.33 × radius, e.g. 39.9 for radius 30.
                        if (_circleAreaRenderingTop)
                            RenderTextAtFixedPoint(_areaText, x, y + radius / 2, canvas, angleInRadians, (Single)(radius * 1.33));
                        else
                            RenderTextAtFixedPoint(_areaText, x, y - radius / 2, canvas, angleInRadians, (Single)(radius * 1.33));
                    }
                }
            }
        }
    }
}
