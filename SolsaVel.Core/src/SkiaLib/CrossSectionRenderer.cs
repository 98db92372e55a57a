/*
 * Turns two chosen points of a measurement result into cross-section geometry for the distance
 * renderer. SetOrientation stores two layer and index pairs; GenerateOrientationData builds an
 * orientation from Result with them, centres and scales its two points and intersection, sets the
 * wall line lengths and fills the length and angle texts for the current view. DoRender hands
 * drawing to the base Render.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Utilities;
using BravaFen;
using SkiaSharp;
using System;
using Point = BravaFen.BravodexPoint;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib
{
    public class CrossSectionRenderer : DistanceRenderer
    {
        /// <summary>
        /// Layer and point index pairs read by GenerateOrientationData; they default to 0 until
        /// SetOrientation is called.
        /// </summary>
        private int _layer1;
        private int _startIndex;
        private int _layer2;
        private int _endIndex;

        protected override bool RenderOverlayAtTop => true;

        public void SetOrientation(int layer1, int start, int layer2, int end)
        {
            _layer1 = layer1;
            _startIndex = start;
            _layer2 = layer2;
            _endIndex = end;
        }

        protected override void GenerateOrientationData(BravodexOrientationView orientation)
        {
            // Without a result, or when no orientation can be built, all earlier derived values
            // are kept.
            if (Result == null)
                return;

            _orientation = SkiaLibUtils.GenerateOrientation(_orientationView, Result, _layer1, _startIndex, _layer2, _endIndex);
            
            if (_orientation == null)
                return;

            _point1 = SkiaLibUtils.ToVector2(_orientation.Point1);
            _point2 = SkiaLibUtils.ToVector2(_orientation.Point2);
            _intersection = SkiaLibUtils.ToVector2(_orientation.PIPoint);
            
            var center = (_point1 + _point2) / 2;
            // Deltas are absolute, so the texts never show negative lengths.
            var deltaY = (float)Math.Abs(_orientation.Point2.XYZ[1] - _orientation.Point1.XYZ[1]);
            var deltaX = (float)Math.Abs(_orientation.Point2.XYZ[0] - _orientation.Point1.XYZ[0]);
            var distance = (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

            // Capped at 0.25. Example: deltaX 0.3 gives 0.15, deltaX 2 gives 0.25.
            _angleScale = Math.Min(0.25f, Math.Abs(deltaX) / 2);

            var vector1 = SkiaLibUtils.ToVector3(_orientation.Point1);
            var vector2 = SkiaLibUtils.ToVector3(_orientation.Point2);

            var vector = vector2 - vector1;
            var verticalDifferent = vector.Z;
            var horizontalDistance = Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);

            float slope = (horizontalDistance > 0) ? (100 * verticalDifferent / (float)horizontalDistance) : 0;

            // Direction from point 1 to point 2 in degrees, sign inverted. Example: points (0,0)
            // and (1,1) give 45°, stored as -45.
            var newActualOrientation = Math.Atan2(_point2.Y - _point1.Y, _point2.X - _point1.X);
            newActualOrientation = newActualOrientation * (180.0 / Math.PI) * -1.0 ;

            var zoomWidth = distance;
            // The points are centred, then divided by 1.4 times the distance, so each ends about
            // 0.36 from the centre. Coincident points use a divisor of 1 so the values stay finite.
            var boundingDivide = zoomWidth > 0 ? zoomWidth * 1.4f : 1f;
            _point1 -= center;
            _point2 -= center;
            _intersection -= center;
            _point1 /= boundingDivide;
            _point2 /= boundingDivide;
            _intersection /= boundingDivide;
            // For distinct points this is about 1 / 1.4 ≈ 0.714, doubled below to about 1.43; the
            // secondary length is 0.714 / 4 ≈ 0.18. Coincident points give 0 for both.
            _primaryWallLength = zoomWidth / boundingDivide;
            //scale lines length for all char types - hypo and vert and hori with a double on the first scale 
            // and divide by a 4 on the second scale to reduce length of projecting lines not to interfere with text
            _primaryWallLength *=  2.0f;
            _secondaryWallLength = zoomWidth / boundingDivide;
            _secondaryWallLength /=  4.0f;

            // GradientView swaps the vertical and horizontal texts; only SideView sets the angle
            // text, and any other view leaves all texts as they were.
            switch (_orientationView)
            {
                case BravodexOrientationView.PlanView:
                    _hypoText = SkiaLibUtils.GetLengthText(distance);
                    _vertText = SkiaLibUtils.GetLengthText(deltaY);
                    _horiText = SkiaLibUtils.GetLengthText(deltaX);
                    break;
                case BravodexOrientationView.GradientView:
                    _hypoText = SkiaLibUtils.GetLengthText(distance);
                    _vertText = SkiaLibUtils.GetLengthText(deltaX);
                    _horiText = SkiaLibUtils.GetLengthText(deltaY);
                    break;
                case BravodexOrientationView.SideView:
                    _hypoText = SkiaLibUtils.GetLengthText(distance);
                    _vertText = SkiaLibUtils.GetLengthText(deltaY);
                    _horiText = SkiaLibUtils.GetLengthText(deltaX);
                    // Example: a stored orientation of -45 is shown as 45.
                    _gradAngleText = SkiaLibUtils.GetAngleText(Math.Abs(newActualOrientation)); // ** abs is so number is positive
                    break;
            }
        }

        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            // Drawing is handed to the base Render with only the canvas and angle.
            Render(canvas, angleInRadians);
        }
    }
}
