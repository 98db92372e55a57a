/*
 * Builds length labels for room outline edges whenever plan data changes, then draws them each
 * frame as rotated text beside each edge. OnDataUpdated walks each room outline in its measurement
 * direction, including the closing edge back to the start. CreateEntry keeps an edge only when
 * NearestWall matches it to a wall that is not a door. The cached label list is the state shared
 * between the data pass and Render, so labels appear only after OnDataUpdated has run. Labels
 * whose text would not fit along the edge are skipped unless their wall is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SytaRia.Model;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Floorplan.Decorators
{
    public class WallDimensionsDecoration : RendererDecoration
    {
        private readonly Func<FloorPlan> _getFloorPlan;
        private readonly Func<bool> _getHasSelection;
        private readonly Func<Wall> _getSelectedWall;
    
        //Factor for the length of the dimension line compared to the corresponding wall.
        private readonly float _dimLineFactor;

        /// <summary>
        /// Rebuilt by OnDataUpdated and read by Render, so it holds the labels of the most recent
        /// data update only.
        /// </summary>
        private readonly List<WallDimensionLabel> _edgeLengths;

        private struct WallDimensionLabel
        {
            public WallDimensionLabel(Vector2 start, Vector2 end, string length, int nearestWallId = -1)
            {
                Start = start;
                End = end;
                Length = length;
                // A value of -1 means no wall id, so such a label never counts as selected in
                // RenderEdgeLength.
                NearestWallID = nearestWallId;
            }

            public string Length { get; }
            public Vector2 Start { get; }
            public Vector2 End { get; }
            public int NearestWallID { get; }
        }

        public WallDimensionsDecoration(
            Func<FloorPlan> getFloorPlan,
            Func<bool> getHasSelection = null,
            Func<Wall> getSelectedWall = null
        )
        {
            _getFloorPlan = getFloorPlan;
            _getHasSelection = getHasSelection;
            _getSelectedWall = getSelectedWall;

            _dimLineFactor = 0.75f;
            _edgeLengths = new List<WallDimensionLabel>();
        }

        public override DetailLayer RenderAt => DetailLayer.InFront;

        public override void OnDataUpdated(BoxF bounds)
        {
            base.OnDataUpdated(bounds);

            // Cleared first so labels from an earlier plan do not survive when the new plan has no
            // rooms and the method returns early.
            _edgeLengths?.Clear();

            var plan = _getFloorPlan?.Invoke();
            if (plan?.Rooms is null || !plan.Rooms.Any())
                return;

            var roomData = plan.Rooms.Select(room =>
            (
                room.Outline,
                direction: room.MeasurementDirection
            ));

            foreach (var data in roomData)
            {
                // Any direction other than AntiClockwise, including unset values, is walked
                // clockwise.
                var clockwise = data.direction != MeasurementDirection.AntiClockwise;
                var startPoint = clockwise ? 0 : data.Outline.Count - 1;
                var increment = clockwise ? 1 : -1;

                // Visits consecutive point pairs, e.g. four points clockwise give
                // (0,1),(1,2),(2,3), and anticlockwise give (3,2),(2,1),(1,0). An empty outline
                // runs no iterations in either direction.
                for (var index = startPoint; clockwise ? index < data.Outline.Count - 1 : index > 0; index += increment)
                {
                    var nextIndex = index + increment;

                    var from = data.Outline[index];
                    var to = data.Outline[nextIndex];
                    CreateEntry(plan, from, to);
                }
                // Adds the closing edge, (3,0) clockwise or (0,3) anticlockwise in the four-point
                // example.
                if (data.Outline.Any())
                    CreateEntry(plan, clockwise ? data.Outline.LastOrDefault() : data.Outline.FirstOrDefault(), clockwise ? data.Outline.FirstOrDefault() : data.Outline.LastOrDefault());
            }
        }

        /// <summary>
        /// Matches an edge to a wall when both endpoints lie within a squared distance of 0.3
        /// (about 0.55 units) of the wall's ends, in either orientation. The first match wins. A
        /// missing StartPoint counts as the zero vector. Doors, or no match at all, set isHidden.
        /// </summary>
        private static int NearestWall(FloorPlan plan, Vector2 from, Vector2 to, out bool isHidden)
        {
            isHidden = false;

            foreach (var wall in plan.Rooms.SelectMany(room => room.Walls.Where(wall => !wall.IsIgnoreLine())))
            {
                var wallStart = wall.StartPoint.GetValueOrDefault();
                var wallEnd = wall.EndPoint;

                if ((Vector2.DistanceSquared(from, wallStart) <= 0.3f && Vector2.DistanceSquared(to, wallEnd) <= 0.3f) ||
                    (Vector2.DistanceSquared(to, wallStart) <= 0.3f && Vector2.DistanceSquared(from, wallEnd) <= 0.3f))
                {
                    isHidden = wall is Door || wall.IsIgnoreLine();
                    return wall.Id;
                }
            }

            isHidden = true;
            return -1;
        }

        public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
        {
            // Skips the whole loop when the theme has text turned off.
            if (!theme.RenderText)
                return;

            foreach (var edge in _edgeLengths)
                RenderEdgeLength(edge, theme, canvas, camera);
        }

        private void RenderEdgeLength(WallDimensionLabel label, SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
        {
            if (!theme.RenderText || string.IsNullOrEmpty(label.Length))
                return;

            float scale = canvas.TotalMatrix.GetScale();

            var labelPaint = theme.LabelText;
            var currentAlpha = labelPaint.Color.Alpha;

            var hasSelection = _getHasSelection?.Invoke() ?? false;
            // Selected only when the selected wall's id equals the wall matched to this label.
            var isLabelSelected = label.NearestWallID != -1
                          && (_getSelectedWall?.Invoke()?.Id == label.NearestWallID);

            labelPaint.AlphaPaintForSelectedUI(hasSelection && !isLabelSelected);
            // Draw the label rotated.
            var start = label.Start;
            var end = label.End;

            var startProj = start.ToProjVector2(camera);
            var endProj = end.ToProjVector2(camera);

            var shift = endProj - startProj;
            // Squared projected edge length. For example, an edge 100 long on screen gives 10000.
            // With a factor of 0.75, text whose diagonal squared is up to 7500 (about 86.6) counts
            // as fitting.
            var labelLengthSquared = (shift.X * shift.X) + (shift.Y * shift.Y);

            var textBounds = SKRect.Empty;
            float textLength = labelPaint.MeasureText(label.Length, ref textBounds) / scale; // text length in canvas space

            float textHeight = textBounds.Height / scale;

            float textLengthSquared = ((textLength * textLength) + (textHeight * textHeight));
            var textFitsOnWall = textLengthSquared <= _dimLineFactor * labelLengthSquared;

            if (textFitsOnWall || isLabelSelected)
            {
                // Converts the text height and line width back into plan units, so the midpoint
                // can be pushed off the edge along its normal by that distance before projecting.
                float heightPx = textBounds.Height / camera.UnitLength / scale;
                float linePx = theme.LineWidth / camera.UnitLength / scale;

                var boxNormal = SolsaVel.Core.Utilities.VectorUtilities.Normalize(SolsaVel.Core.Utilities.VectorUtilities.Perpendicular(end - start));
                var nudgeFromLine = start + (end - start) / 2f; // Start at the middle of the edge.
                nudgeFromLine += Vector2.Multiply(boxNormal, heightPx + linePx);
                nudgeFromLine = nudgeFromLine.ToProjVector2(camera);

                var textCentreX = nudgeFromLine.X;
                var textCentreY = nudgeFromLine.Y;
                float vertFlip = 0f;

                // The angle comes from the projected edge, so the text runs parallel to the edge
                // as drawn.
                float rotation = (float)Math.Atan2(shift.Y, shift.X);

                // If the start coordinate isn't above or below the top of the start of the edge rotate 180 degrees.
                // There's intentionally overlap left/right so text isnt behind the door.
                var labelStartWallStart = canvas.TotalMatrix.MapPoint(startProj.X, -startProj.Y);
                var labelStartWallEnd = canvas.TotalMatrix.MapPoint(endProj.X, -endProj.Y);

                // The check uses device coordinates from the full canvas matrix. An edge running
                // right to left on screen would otherwise show upside-down text.
                if (labelStartWallStart.X > labelStartWallEnd.X)
                {
                    rotation += MathF.PI;
                    // If we do a vertical flip, we have to shift the text into the new space,
                    // moving it by the height (after rotation of the text) works for this, as we mostly only have one line of text
                    vertFlip += textBounds.Height;
                }

                // Restores the canvas matrix after each label, so scale, rotation and translation
                // do not build up from one label to the next.
                using (new SKAutoCanvasRestore(canvas))
                {
                    // Erm, this is breaking a bit. but we JUST need to invert the scale and it works...
                    canvas.Scale(1 / scale, 1 / scale, textCentreX, textCentreY);
                    // Rotates about the text anchor, so the label turns in place rather than
                    // around the canvas origin.
                    canvas.RotateRadians(rotation, textCentreX, textCentreY);
                    canvas.Translate(0, vertFlip);

                    canvas.DrawText(label.Length, textCentreX, textCentreY, labelPaint);
                }
            }

            // Puts back the alpha read before AlphaPaintForSelectedUI. This runs even when the
            // label was not drawn, so the theme's paint ends as it began.
            labelPaint.Color = labelPaint.Color.WithAlpha(currentAlpha);
        }

        /// <summary>
        /// The label text is built from the straight distance between the two outline points. Edges
        /// with no matching wall, or matched to a door, get no label.
        /// </summary>
        private void CreateEntry(FloorPlan plan, Vector2 from, Vector2 to)
        {
            var nearestWallId = NearestWall(plan, from, to, out var isHidden);
            if (isHidden)
                return;

            _edgeLengths?.Add(new WallDimensionLabel(
                start: from,
                end: to,
                length: SkiaLibUtils.GetLengthText(SkiaLibUtils.Distance(from, to)),
                nearestWallId: nearestWallId));
        }
    }
}
