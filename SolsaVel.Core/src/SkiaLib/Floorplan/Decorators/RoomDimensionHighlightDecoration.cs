/*
 * Draws dimension guides for a floor plan's external walls in the front layer. Render sorts each
 * wall that runs close to an axis into one of four side lists by comparing its midpoint with the
 * centre of the plan bounds. Layers then splits each side into rows of walls that do not overlap
 * along that side. Each wall is drawn as two solid extension lines and one dashed line, offset
 * outside the bounds. Rows are stacked further out so that overlapping walls do not draw on top of
 * each other.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Floorplan.Decorators
{
    public class RoomDimensionHighlightDecoration : RendererDecoration
    {
        /// <summary>
        /// Invoked on every Render call, so the floor plan currently returned by the delegate is
        /// drawn each time.
        /// </summary>
        private Func<FloorPlan> _getFloorPlan;

        public RoomDimensionHighlightDecoration(Func<FloorPlan> getFloorPlan) => _getFloorPlan = getFloorPlan;

        public override DetailLayer RenderAt => DetailLayer.InFront;

        public override void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera)
        {
            var floorplan = _getFloorPlan?.Invoke();
            // Nothing is drawn when the delegate is missing, returns null, or the plan has no
            // rooms.
            if (floorplan is null || floorplan.Rooms?.Any() != true) return;

            var east = new List<Wall>();
            var north = new List<Wall>();
            var south = new List<Wall>();
            var west = new List<Wall>();

            var bounds = floorplan.Bounds(3);
            var center = bounds.Center();

            foreach(var seg in floorplan.Rooms.SelectMany(x => x.Walls).Where(x => x.WallType == WallType.External))
            {
                var segment = seg.EndPoint - seg.StartPoint.GetValueOrDefault();
                var middle = seg.StartPoint.GetValueOrDefault() + segment / 2.0f;
                var normalized = segment.Normalize();

                // The flags test the unit direction: isHorizontal means the X component is near
                // zero, and isVertical means the Y component is near zero, with a tolerance of
                // 0.05. A diagonal wall passes neither test and is left out.
                bool isHorizontal = MathF.Abs(normalized.X) < 0.05f;
                bool isVertical = MathF.Abs(normalized.Y) < 0.05f;

                // Walls whose X component is near zero go to south or west, split by whether the
                // midpoint X is at most the centre X. Walls whose Y component is near zero go to
                // north or east, split by the midpoint Y.
                var delta = isHorizontal switch
                {
                    true when middle.X <= center.X => south,
                    true when middle.X > center.X => west,
                    _ when isVertical && middle.Y <= center.Y => north,
                    _ when isVertical && middle.Y > center.Y => east,
                    _ => null
                };
                delta?.Add(seg);
            }

            // East and north walls are ordered by start X and south and west walls by start Y,
            // which is the axis Layers compares for each list. Layers relies on this order because
            // it checks each wall only against the last wall it added.
            east.Sort((x, y) => x.StartPoint.GetValueOrDefault().X.CompareTo(y.StartPoint.GetValueOrDefault().X));
            north.Sort((x, y) => x.StartPoint.GetValueOrDefault().X.CompareTo(y.StartPoint.GetValueOrDefault().X));
            south.Sort((x, y) => x.StartPoint.GetValueOrDefault().Y.CompareTo(y.StartPoint.GetValueOrDefault().Y));
            west.Sort((x, y) => x.StartPoint.GetValueOrDefault().Y.CompareTo(y.StartPoint.GetValueOrDefault().Y));

            // Layers empties these lists as it builds the rows. The flag selects the X overlap
            // test for east and north, and the Y test for the other two.
            var eastLayers = Layers(east, true);
            var northLayers = Layers(north, true);
            var southLayers = Layers(south, false);
            var westLayers = Layers(west, false);

            //Shifting directions
            var pDir = new Vector2(1, 0);
            var mDir = new Vector2(-1, 0);
            var lDir = new Vector2(0, -1);
            var rDir = new Vector2(0, 1);

            //Shifting distances
            var shift = MathF.Max(bounds.Height, bounds.Width) * 0.1f;
            // Example: for 10×10 bounds, shift is 1 and sEast is Bottom + 3.3. Each row beyond the
            // first is pushed out by one more shift.
            var sEast = bounds.Bottom + bounds.Height * 0.33f;
            var sNorth = bounds.Top - bounds.Height * 0.33f;
            var sWest = bounds.Left - bounds.Width * 0.33f;
            var sSouth = bounds.Right + bounds.Width * 0.33f;

            theme.DashedLinePaint.Color = theme.ErrorColor;
            // The three arrays are matched by index. East is offset along (0,1) and north along
            // (0,-1). South uses sWest and (-1,0), and west uses sSouth and (1,0).
            var bounders = new[] { eastLayers, northLayers, southLayers, westLayers };
            var shiftBy = new[] { sEast, sNorth, sWest, sSouth };
            var shiftDirections = new[] { rDir, lDir, mDir, pDir };

            for (int i = 0; i < bounders.Length; i++)
            {
                for (int l = bounders[i].Count - 1; l >= 0; l--)
                {
                    foreach (var wall in bounders[i][l])
                    {
                        // For east and north the gap is measured in Y from the wall's end point,
                        // and for the other two it is measured in X. Example: the end Y is Bottom
                        // and sEast is Bottom + 3.3, so on row l = 2 with shift 1 the distance is
                        // 3.3 + 2 = 5.3.
                        var distance = MathF.Abs(shiftBy[i] - ((i < 2) ? wall.EndPoint.Y : wall.EndPoint.X));
                        distance += l * shift;

                        var wstart = wall.StartPoint.GetValueOrDefault().ToProjVector2(camera);
                        var wend = wall.EndPoint.ToProjVector2(camera);

                        var start = (wall.StartPoint.GetValueOrDefault()
                            + (shiftDirections[i] * distance)).ToProjVector2(camera);
                        var end = (wall.EndPoint + (shiftDirections[i] * distance)).ToProjVector2(camera);

                        // Each end point is joined to its shifted copy with ErrorLinePaint, and
                        // the two shifted copies are joined with DashedLinePaint.
                        canvas.DrawLine(wstart.X, wstart.Y, start.X, start.Y, theme.ErrorLinePaint);
                        canvas.DrawLine(wend.X, wend.Y, end.X, end.Y, theme.ErrorLinePaint);
                        canvas.DrawLine(start.X, start.Y, end.X, end.Y, theme.DashedLinePaint);
                    }
                }
            }

            // The shared dashed paint was recoloured above, so it is set to SkiaColor here, before
            // other renderers use it.
            theme.DashedLinePaint.Color = theme.SkiaColor;
        }

        /// <summary>
        /// Builds rows greedily. Each pass starts with the first remaining wall and adds every
        /// later wall that does not overlap the last one added. The added walls are then removed
        /// and the pass repeats until the list is empty. Example: X ranges [0,5], [3,8], [6,10]
        /// give the rows {[0,5],[6,10]} and {[3,8]}.
        /// </summary>
        private List<List<Wall>> Layers(List<Wall> section, bool isHorizontal)
        {
            var CombinedSegments = new List<List<Wall>>();

            if (section?.Any() != true) return CombinedSegments;

            while(section.Count != 0)
            {
                var segments = new List<Wall>() { section.FirstOrDefault() };

                foreach(var segment in section.Skip(1))
                {
                    var current = segments.Last();
                    if(!Overlaps(segment, current, isHorizontal))
                        segments.Add(segment);
                }

                // Removal relies on Contains matching the same wall instances. Every pass removes
                // at least its first wall, so the loop ends.
                section.RemoveAll(x => segments.Contains(x));
                CombinedSegments.Add(segments);
            }

            return CombinedSegments;
        }

        /// <summary>
        /// Compares the projections of the two walls on X or on Y. Each range must reach past the
        /// other's start by more than epsilon, so walls that only touch at an end do not overlap.
        /// </summary>
        internal static bool Overlaps(Wall a, Wall b, bool horizontal, float epsilon = 0.01f) => horizontal switch
        {
            true => RangesOverlap(a.StartPoint.GetValueOrDefault().X, a.EndPoint.X, b.StartPoint.GetValueOrDefault().X, b.EndPoint.X, epsilon),
            _ => RangesOverlap(a.StartPoint.GetValueOrDefault().Y, a.EndPoint.Y, b.StartPoint.GetValueOrDefault().Y, b.EndPoint.Y, epsilon)
        };

        /// <summary>
        /// Example: [0,5] and [5,8] give 0 &lt; 7.99, which is true, and 5 &lt; 4.99, which is
        /// false, so there is no overlap.
        /// </summary>
        private static bool RangesOverlap(float a0, float a1, float b0, float b1, float epsilon) =>
            MathF.Min(a0, a1) < MathF.Max(b0, b1) - epsilon && MathF.Min(b0, b1) < MathF.Max(a0, a1) - epsilon;
    }
}
