/*
 * Closes a recorded path by making its finish coincide with its start. Calculate first steps aside
 * when a square-up tool, a wall-extrapolation tool or any Wall path is present. It then splits the
 * chosen points by timestamp into those between StartPoint and FinishPoint and those after. If
 * both end normals can be updated and their yaw difference is under 30, ApplyYawCorrection spreads
 * that rotation over the in-flight Default points. The remaining positional gap is then removed in
 * proportion to the distance travelled.
 */
using BravaFen.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Closes the path: removes the yaw drift between the start and finish points, then spreads
    /// the remaining gap along the points in flight.
    /// Used as primitive tool, for a "CompletePath" implementation.
    /// </summary>
    public class BravodexMergePointsTool : BravodexTool
    {
        private const int MaxLimit = 1000;

        /// <summary>
        /// Static, so turning it off stops the yaw step for every instance, including the merge
        /// that BravodexCompleteTool runs.
        /// </summary>
        public static bool FlagDoYawCorrection = true;

        internal override int Limit()
        {
            return MaxLimit;
        }

        public BravodexMergePointsTool() 
        { }

        internal override string Describe()
        {
            return "MergePointsTool";
        }

        internal static BravodexMergePointsTool CreateMergePointsToolFromArgs(string[] variables, BravodexResult r)
        {
            return new BravodexMergePointsTool();
        }

        public override void Calculate(BravodexResult result)
        {
            //if there is a square up tool
            if (result.HasToolOfType(typeof(BravodexSquareUpTool)))
            {
                // With a square-up tool present, only CornerDirectionsMerged is set; PointsMerged
                // is left alone and no point moves.
                result.CornerDirectionsMerged = true;
                return;
            }

            if (result.HasToolOfType(typeof(BravodexWallExtrapolationTool)))
            {
                return; // the onus is on the WallExtrapolationTool to sort out the entire path, because it's complicated!
            }

            foreach (BravodexPath path in result.Paths)
            {
                if (path.PathType == BravodexPath.BravodexPathType.Wall)
                {
                    return; // the onus is on the BravodexWallTool to sort out the entire path, because it's complicated!
                }
            }

            result.PointsMerged = true;
            List<BravodexPoint> points = result.Points;
            // When flight points are flagged and a corner tool is present, only Default and
            // IgnorePoint points take part, so FlightPoint entries are not moved.
            if (result.FlagFlightPoints && result.HasToolOfType(typeof(BravodexCornerExtrapolationTool)))
            {
                points = result.Points.FindAll(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default || a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint);
            }

            List<BravodexPoint> inFlight = new List<BravodexPoint>();
            List<BravodexPoint> afterFlight = new List<BravodexPoint>();
            foreach (BravodexPoint p in points)
            {
                if (p.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.WallPoint
                    || p.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default
                    || p.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint
                    || p.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint)
                {
                    // The range is by timestamp and includes both ends; points before StartPoint
                    // are never moved. At least one point must fall in range, because
                    // inFlight.Last() and inFlight[0] below throw on an empty list.
                    if (p.Timestamp >= result.StartPoint.Timestamp && p.Timestamp <= result.FinishPoint.Timestamp)
                    {
                        inFlight.Add(p);
                    }
                    else if (p.Timestamp > result.FinishPoint.Timestamp)
                    {
                        afterFlight.Add(p);
                    }
                }
            }

            double[] fwdDir = QuaternionMath.RotateVector(new double[] { 0, 0, 1 }, result.DevModel.ImuBFCorrectQ, true);
            double[] qRot0 = new double[] { 0, 0, 1, 0 };

            // The yaw step runs only when UpdateNormalWithinSlope succeeds for both end points and
            // the correction is under 30 in magnitude; otherwise only the positional closing below
            // is applied.
            if (BravodexPoint.UpdateNormalWithinSlope(result.StartPoint, fwdDir, qRot0) && BravodexPoint.UpdateNormalWithinSlope(result.FinishPoint, fwdDir, qRot0))
            {
                double FinalYawErrorDeg = -ComputeYawError(result, result.StartPoint, result.FinishPoint); // need to rotate by this much

                if (Math.Abs(FinalYawErrorDeg) < 30 && FlagDoYawCorrection)
                {
                    foreach (BravodexPoint p in inFlight)
                    {
                        p.Normal = BravodexPoint.ToWorldPosition(p, fwdDir, qRot0);
                    }
                    foreach (BravodexPoint p in afterFlight)
                    {
                        p.Normal = BravodexPoint.ToWorldPosition(p, fwdDir, qRot0);
                    }

                    ApplyYawCorrection(result, inFlight, afterFlight, FinalYawErrorDeg);
                }
            }

            // now the yaw has been removed, move the points back to the line.
            List<double> dist = new List<double>();
            // dist[i - 1] is the path length from the first in-flight point to point i, and
            // distSum is the total. Point i is moved back by the closing gap times dist[i - 1] /
            // distSum, so the last point lands exactly on the first. For example, (0,0,0),
            // (2,0,0), (2,2,0) give lengths 2 and 4 and a gap of (2,2,0): the middle point moves
            // to (1,-1,0) and the last to (0,0,0). With a single in-flight point, neither loop
            // runs.
            double distSum = 0;
            for (int i = 1; i < inFlight.Count; i++)
            {
                double[] vec = QuaternionMath.SubtractVectors(inFlight[i].XYZ, inFlight[i - 1].XYZ);
                distSum += QuaternionMath.Norm(vec);
                dist.Add(distSum);
            }

            double[] originVector = QuaternionMath.SubtractVectors(inFlight.Last().XYZ, inFlight[0].XYZ);

            for (int i = 1; i < inFlight.Count; i++)
            {
                BravodexPoint p = inFlight[i];
                for (int j = 0; j < 3; j++)
                {
                    p.XYZ[j] -= originVector[j] * dist[i - 1] / distSum;
                }
            }

            // and join up the points after the flight as well
            foreach (BravodexPoint p in afterFlight)
            {
                // Points after the flight take the whole gap, so they keep their offset from the
                // moved finish.
                for (int i = 0; i < 3; i++)
                {
                    p.XYZ[i] -= originVector[i];
                }
            }
        }

        /// <summary>
        /// Overwrites the Normal of both points, then returns the VectorAngle between those normals
        /// projected onto the XY plane. Calculate negates the result and ApplyYawCorrection negates
        /// it again, so the total applied equals this value.
        /// </summary>
        internal static double ComputeYawError(BravodexResult result, BravodexPoint start, BravodexPoint end)
        {
            double[] fwdDir = QuaternionMath.RotateVector(new double[] { 0, 0, 1 }, result.DevModel.ImuBFCorrectQ, true);
            double[] qRot0 = new double[] { 0, 0, 1, 0 };

            start.Normal = BravodexPoint.ToWorldPosition(start, fwdDir, qRot0);
            end.Normal = BravodexPoint.ToWorldPosition(end, fwdDir, qRot0);

            return QuaternionMath.VectorAngle(DeviceGeometryExtensions.ToPlanarXY(start.Normal), DeviceGeometryExtensions.ToPlanarXY(end.Normal), true);
        }

        /// <summary>
        /// Each Default point after the first in-flight point receives a share of the total in
        /// proportion to the absolute yaw it made since the previous Default point. That share is
        /// applied as a rotation about the point's position, carried by every later in-flight point
        /// and every after-flight point. For example, yaws of 1, 2 and 3 with a total of 12 give
        /// rotations of 2, 4 and 6. A yawSum of zero makes every share NaN.
        /// </summary>
        internal static void ApplyYawCorrection(BravodexResult result, List<BravodexPoint> inFlight, List<BravodexPoint> afterFlight, double yawDeg)
        {
            BravodexPoint start = inFlight.First();
            BravodexPoint end = inFlight.Last();
            double total = -yawDeg; // - because of the direction yawdeg should go.

            List<double> yawHolder = new List<double>();

            // for each default point, sum up how much it has yawed since the previous default point.
            double yawSum = 0;
            yawHolder.Add(0);
            // The first comparison is against inFlight[0] whatever its type; yawHolder[0] is a
            // zero entry so that yawHolder[k] lines up with the k-th Default point after it.
            int lastDefaultIndex = 0;
            for (int i = 1; i < inFlight.Count; i++)
            {
                if (inFlight[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
                {
                    double yaw = QuaternionMath.VectorAngle(DeviceGeometryExtensions.ToPlanarXY(inFlight[lastDefaultIndex].Normal), DeviceGeometryExtensions.ToPlanarXY(inFlight[i].Normal), true);
                    yawSum += Math.Abs(yaw);
                    yawHolder.Add(Math.Abs(yaw));
                    lastDefaultIndex = i;
                }
            }

            // lastIndexInFlight counts Default points and so indexes yawHolder, not inFlight.
            int lastIndexInFlight = 1;
            // return the points to be 0 yaw off, using the expected distance covered per deg
            for (int i = 1; i < inFlight.Count; i++)
            {

                if (inFlight[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
                {
                    double degPerUnit = total * yawHolder[lastIndexInFlight] / yawSum;
                    double[] origin = inFlight[i].XYZ;
                    // The share is converted to radians and placed in the first Euler component.
                    // The resulting rotation is applied to later positions about this point and
                    // premultiplied onto their orientations.
                    double[] axis = QuaternionMath.EulerToQuaternion(new double[] { degPerUnit * Math.PI / 180.0, 0, 0 });
                    inFlight[i].Quat = QuaternionMath.Multiply(axis, inFlight[i].Quat);

                    for (int j = i + 1; j < inFlight.Count; j++)
                    {
                        double[] rotOrigin = QuaternionMath.RotateVector(QuaternionMath.SubtractVectors(inFlight[j].XYZ, origin), axis, true);
                        double[] newPos = QuaternionMath.AddVectors(rotOrigin, origin);
                        inFlight[j].XYZ = newPos;

                        if (inFlight[j].Quat != null)
                        {
                            inFlight[j].Quat = QuaternionMath.Multiply(axis, inFlight[j].Quat);
                        }
                    }

                    foreach (BravodexPoint p in afterFlight)
                    {
                        double[] rotOrigin = QuaternionMath.RotateVector(QuaternionMath.SubtractVectors(p.XYZ, origin), axis, true);
                        double[] newPos = QuaternionMath.AddVectors(rotOrigin, origin);
                        p.XYZ = newPos;
                        p.Quat = QuaternionMath.Multiply(axis, p.Quat);
                    }
                    lastIndexInFlight++;
                }
            }

            // Normals are recomputed from the rotated orientations so that later steps see the
            // corrected headings; inFlight[0] is skipped because it is never rotated.
            double[] fwdDir = QuaternionMath.RotateVector(new double[] { 0, 0, 1 }, result.DevModel.ImuBFCorrectQ, true);
            double[] qRot0 = new double[] { 0, 0, 1, 0 };
            for (int i = 1; i < inFlight.Count; i++)
            {
                inFlight[i].Normal = BravodexPoint.ToWorldPosition(inFlight[i], fwdDir, qRot0);
            }

            foreach (BravodexPoint p in afterFlight)
            {
                p.Normal = BravodexPoint.ToWorldPosition(p, fwdDir, qRot0);
            }
        }
    }
}
