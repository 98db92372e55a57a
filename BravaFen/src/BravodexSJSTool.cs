using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// BravodexSJSTool squares up the room like BravodexSquareUpTool and then repeatedly spreads the gap between the
    /// start and finish points over the measured points until that gap stops getting smaller.
    /// </summary>
    public class BravodexSJSTool : BravodexSquareUpTool
    {
        #region Object (Public)

        public BravodexSJSTool(double range = 5.0) : base(range)
        {
        }
        #endregion /* Object (Public) */


        #region Object (Internal)

        /// <summary>
        /// Only the range is taken from the original tool; the merge argument is not used here.
        /// </summary>
        internal BravodexSJSTool(BravodexMergePointsTool merge, BravodexSquareUpTool original) : base( original.Range )
        {
        }

        #endregion /* Object (Internal) */

        #region Object (Internal - Overrides)

        internal override string Describe()
        {
            return StringTable.Lookup(16347) + string.Format(StringTable.Lookup(13482), 0, 0, Range);
        }

        #endregion /* Object (Internal - Overrides) */

        #region Internal

        /// <summary>
        /// ParseSjsTool reads the range from the fourth value of the command
        /// </summary>
        internal static BravodexSJSTool ParseSjsTool(string[] csv, BravodexResult results)
        {
            // The range is read from the fourth field; a shorter or unparsable command returns
            // null.
            if (csv.Length >= 4)
            {
                double range = 0.0;

                if (double.TryParse(csv[3], out range))
                {
                    return new BravodexSJSTool(range);
                }
            }

            return null;
        }

        #endregion /* Internal */

        #region Calculate (Public)

        public override void Calculate(BravodexResult result)
        {
            // Get the list of walls from the results.
            var paths = BravodexPath.GetSegments(result.Paths);
            // The measured distance sets the relative stopping threshold below.
            double distance = result.DistanceToDate;

            // We start out by calculating the square up using just the principal wall.
            ApplyRotations(result, paths);

            // Find the first error amount (the distance between the start point and the finish point).
            var remainingError = GetStartFinishDistance(result);

            // The completed flag is set before refinement begins.
            result.AlgorithmHasCompleted = true;

            // We do the following loop until the error is less than 0.02% of the measured distance, or the error stops
            // getting smaller.
            for (int i = 1; i < 10 && remainingError > distance * 0.0002 && remainingError > 0.002; i++)
            {
                // RefinePoints spreads the gap between the start and finish over the measured points.
                RefinePoints(result);

                // Then redo the square up with the refined points
                ApplyRotations(result, paths);

                // If refining makes the gap grow, the loop stops. The points keep the state from
                // that last refinement. With a distance of 50 the target is 0.01, never below
                // 0.002, and there are at most 9 passes.
                var error = GetStartFinishDistance(result);
                if (error > remainingError)
                {
                    break;
                }
                remainingError = error;
            }

            // The path is closed once, after the loop.
            SquareUpPoints(result, paths);
        }

        internal double GetStartFinishDistance(BravodexResult results)
        {
            var start = results.StartPoint;
            var finish = results.FinishPoint;
            return QuaternionMath.Norm(QuaternionMath.SubtractVectors(start.XYZ, finish.XYZ));
        }

        internal void RefinePoints(BravodexResult results)
        {
            var points = results.Points;
            // With flight points flagged and a corner tool present, only Default and IgnorePoint
            // points take part.
            if (results.FlagFlightPoints && results.HasToolOfType(typeof(BravodexCornerExtrapolationTool)))
            {
                points = results.Points.FindAll(point => point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default || point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint);
            }
            List<BravodexPoint> keepPoints = new List<BravodexPoint>();
            List<BravodexPoint> ignorePoints = new List<BravodexPoint>();
            foreach (var point in points)
            {
                if (point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default || point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint || point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint || point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.WallPoint)
                {
                    // Points inside the start to finish times are spread; points after the finish
                    // move whole. Points before the start are left alone.
                    if (point.Timestamp >= results.StartPoint.Timestamp && point.Timestamp <= results.FinishPoint.Timestamp)
                    {
                        keepPoints.Add(point);
                    }
                    else if (point.Timestamp > results.FinishPoint.Timestamp)
                    {
                        ignorePoints.Add(point);
                    }
                }
            }

            // The device's Z axis is turned into world space by the IMU correction.
            double[] deviceDirection = QuaternionMath.RotateVector(
                    new double[] { 0.0, 0.0, 1.0 },
                    results.DevModel.ImuBFCorrectQ,
                    true);
            double[] deviceType = new double[] { 0.0, 0.0, 1.0, 0.0 };

            // Only correct the yaw when both the start and the finish point qualify
            if (BravodexPoint.UpdateNormalWithinSlope(results.StartPoint, deviceDirection, deviceType) && BravodexPoint.UpdateNormalWithinSlope(results.FinishPoint, deviceDirection, deviceType))
            {
                double deltaAngle = -BravodexMergePointsTool.ComputeYawError(results, results.StartPoint, results.FinishPoint);
                // Yaw is corrected only when the error is under 30 degrees and the global flag
                // allows it.
                if (Math.Abs(deltaAngle) < 30.0 && BravodexMergePointsTool.FlagDoYawCorrection)
                {
                    foreach (var point in keepPoints)
                    {
                        point.Normal = BravodexPoint.ToWorldPosition(point, deviceDirection, deviceType);
                    }
                    foreach (var point in ignorePoints)
                    {
                        point.Normal = BravodexPoint.ToWorldPosition(point, deviceDirection, deviceType);
                    }

                    BravodexMergePointsTool.ApplyYawCorrection(results, keepPoints, ignorePoints, deltaAngle);
                }
            }

            // Now find the distances from each keepPoint to the next and the total distance
            var partialSums = new List<double>();
            var totalLength = 0.0;
            // partialSums[i - 1] holds the path length from the first kept point to keepPoints[i].
            for (int i = 1; i < keepPoints.Count; i++)
            {
                var delta = QuaternionMath.SubtractVectors(keepPoints[i].XYZ, keepPoints[i - 1].XYZ);
                totalLength += QuaternionMath.Norm(delta);
                partialSums.Add(totalLength);
            }
            // At least one kept point is required; the gap runs from the first kept point to the
            // last.
            var principalVector = QuaternionMath.SubtractVectors(keepPoints.Last().XYZ, keepPoints[0].XYZ);
            for (int i = 1; i < keepPoints.Count; i++)
            {
                var point = keepPoints[i];

                for (int j = 0; j < 3; j++)
                {
                    // For a gap of (1,0,0) and pieces of 3 and 1, the middle point moves 0.75 and
                    // the last moves 1, landing on the first point.
                    point.XYZ[j] -= principalVector[j] * partialSums[i - 1] / totalLength;
                }
            }

            foreach (var point in ignorePoints)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Points after the finish move by the whole gap, so they stay attached to the
                    // end.
                    point.XYZ[j] -= principalVector[j];
                }
            }
        }
        #endregion /* Calculate (Public) */
    }
}
