using System;

namespace BravaFen
{
    /// <summary>
    /// SnapXY rotates the measured values about the vertical axis by the heading of the datum point.
    /// </summary>
    public class BravodexSnapXYTool : BravodexTool
    {
        #region Object

        private const int SnapToX = 1250; //SnapXY
        /// <summary>
        /// The share of the datum's length that must lie in plan before the room is turned.
        /// </summary>
        private const double _SnapXYThresholdToolFlag = 0.3;

        internal override int Limit()
        {
            return SnapToX;
        }

        internal override bool ModifiesPoints()
        {
            return true;
        }

        /// <summary>
        /// When set, this angle is used instead of the one derived from the datum point
        /// </summary>
        internal double FixedAngle = double.NaN;

        public BravodexSnapXYTool()
        {
        }

        #endregion /* Object */

        #region Object (Internal - Overrides)

        internal override string Describe()
        {
            return StringTable.Lookup(16345);
        }

        #endregion /* Object (Internal - Overrides) */

        #region Calculate (Public)

        public override void Calculate(BravodexResult result)
        {
            // FixedAngle is in radians, as RotatePoints halves it for the quaternion.
            if (!double.IsNaN(FixedAngle))
            {
                RotatePoints(result, FixedAngle);
            }
            else
            {
                if (result.DatumPoint == null)
                {
                    return;
                }
                try
                {
                    var flatXY = result.DatumPoint.XYZ;
                    var flatDistance = QuaternionMath.Norm(new double[] { flatXY[0], flatXY[1] });
                    var totalDistance = QuaternionMath.Norm(flatXY);
                    // For a datum at (1,0,3) the flat distance is 1 and the total about 3.16; 1 is
                    // above 0.95, so the room is turned.
                    if (flatDistance > _SnapXYThresholdToolFlag * totalDistance)
                    {
                        // The datum point is mostly horizontal, so rotate the entire room by its heading
                        var yawAngle = ComputeDatumAngle(result);
                        RotatePoints(result, yawAngle);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// RotatePoints applies a yaw rotation about the origin to each point and its orientation.
        /// </summary>
        internal static void RotatePoints(BravodexResult results, double yawAngle)
        {
            // A yaw quaternion about Z, using half the angle.
            var quaternion = new double[] { Math.Cos(yawAngle / 2.0), 0.0, 0.0, Math.Sin(yawAngle / 2.0) };
            // A zero origin means the room turns about the world origin.
            var origin = new double[3];

            foreach (var point in results.Points)
            {
                var workingQuaternion = QuaternionMath.RotateVector(QuaternionMath.SubtractVectors(point.XYZ, origin), quaternion, true);

                if (point.Quat != null)
                {
                    point.Quat = QuaternionMath.Multiply(quaternion, point.Quat);
                }
                var result = QuaternionMath.AddVectors(workingQuaternion, origin);

                for (int i = 0; i < 3; i++)
                {
                    point.XYZ[i] = result[i];
                }
            }
        }

        internal static double ComputeDatumAngle(BravodexResult results)
        {
            // Atan2 gives the plan heading in radians, from -pi to pi.
            var endXY = results.DatumPoint.XYZ;
            // The heading of the datum point in the X,Y plane
            return Math.Atan2(endXY[1], endXY[0]);
        }
        #endregion /* Calculate (Public) */
    }
}
