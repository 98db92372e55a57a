using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for an End-to-End measurement
    /// 
    /// <remarks>Derived from <see cref="BravodexSpecificResult"/></remarks>
    /// </summary>
    public class BravodexE2EResult : BravodexSpecificResult
    {
        /// <summary>
        /// The distance from the first measured point to the last measured point (without redundant points).
        /// </summary>
        public double Distance;

        /// <summary>
        /// With a mix of 0.85, components up to 15% of the distance count as minor. They are not
        /// treated as part of the main axis of travel.
        /// </summary>
        const double ErrorCalMix = 0.85;

        public BravodexE2EResult()
        {
            Distance = 0;
        }

        /// <summary>
        /// Internal - called by the <see cref="BravodexSystem"/> to process an
        /// array of results into a E2E result
        /// </summary>
        internal BravodexE2EResult(BravodexResult Result)
        {
            //
            // Get the distance between the first and last point.
            //
            double[] P = QuaternionMath.SubtractVectors(Result.Points.Last().XYZ, Result.Points[0].XYZ);

            //
            // Facing correct the XY
            //
            P = QuaternionMath.RotateVector(P, new double[] { 0, 0, 1, 0 } /*up*/, true);
            // The difference vector is first turned by the fixed flattening rotation, then into
            // the start orientation. The device dimensions are then applied along the device's own
            // axes.
            P = QuaternionMath.RotateVector(P, Result.StartQuat, true);

            //
            // E2E Error handling
            //
            Distance = GetErrorCorrectedDistance(P, Result.DevModel, Result.EdgeCorrectionMode, Result.InternalPoints.Last().Timestamp, Result.InternalPoints.Count-1);

            //
            // Set warning if the device was not pointed at the start point at time of measuring the second point.
            // 
            if(!QuaternionMath.IsStationary(QuaternionMath.Divide(Result.StartQuat, Result.Points.Last().Quat), 0.95, 0.20))
            {
                //
                // Not a big issue, just a warning.
                //
                Warnings.Add(new BravodexWarning()
                {
                    PointID = 0,
                    WarningType = BravodexWarning.BravodexWarningType.UnexpectedMovement,
                    LevelDetail = BravodexWarning.BravodexWarningDetail.PointedAtTarget,
                    Level = BravodexWarning.WarningLevel.Warning,
                    Timestamp = Result.InternalPoints.Last().Timestamp,
                    Step = Result.InternalPoints.Count - 1,
                    FromSpecificResult = true
                });
            }
        }

        /// <summary>
        /// Lengthens the distance by the device size along the dominant axis, because the device
        /// edge rather than a reference point touches each end. For a mixed direction that is well
        /// off the X-Y plane, it adds a warning and no size is added.
        /// </summary>
        private double GetErrorCorrectedDistance(double[] Pts, DeviceModel M, bool ApplyMixCorrection, double Timestamp, int Step)
        {
            //
            // The principle error term is in the Z axis (perpendicular to the front of the DMM)
            //

            //
            // We need our distance & front orientation relative to the BF coordinates
            // Normalise to the body frame.
            //
            Pts = QuaternionMath.RotateVector(Pts, M.ImuBFCorrectQ, false);

            //
            // Grab the distance to correct
            //
            double Dist = QuaternionMath.Norm(Pts);

            //
            // On the basis that our error is proportional to our distance (in 3 axis), we can compute the new distance.
            //
            double[] WeightedPts = Pts.ToArray();

            //
            // Measurement error magnitude
            //
            double MinorityThreshold = (1.0 - ErrorCalMix) * Dist;

            // The threshold is 15% of the distance. For a distance of 2 m, the threshold is 0.3 m.
            // Y and Z below 0.3 mean the travel is along X.
            if (Math.Abs(Pts[1]) <= MinorityThreshold && Math.Abs(Pts[2]) <= MinorityThreshold)
            {
                //
                // X Axis
                //
                WeightedPts[0] += (Math.Sign(Pts[0]) * Utils.DeviceGeometryExtensions.GetLengthOrWidth(M, ApplyMixCorrection));
            }
            else if (Math.Abs(Pts[0]) <= MinorityThreshold && Math.Abs(Pts[2]) <= MinorityThreshold)
            {
                //
                // Y Axis
                //
                WeightedPts[1] += (Math.Sign(Pts[1]) * Utils.DeviceGeometryExtensions.GetWidthOrLength(M, ApplyMixCorrection));
            }
            else if (Math.Abs(Pts[0]) <= MinorityThreshold && Math.Abs(Pts[1]) <= MinorityThreshold)
            {
                //
                // Z Axis
                //
                WeightedPts[2] += (Math.Sign(Pts[2]) * Utils.DeviceGeometryExtensions.GetDepth(M, ApplyMixCorrection));
            }
            else
            {
                //
                // Still a mixed error
                //
                if (Math.Abs(Pts[2]) < MinorityThreshold)
                {
                    //
                    // Were almost on the X-Y plane
                    //
                    WeightedPts[0] += (Math.Sign(Pts[0]) * Utils.DeviceGeometryExtensions.GetLengthOrWidth(M, ApplyMixCorrection));
                    // Close to the X-Y plane, both the X and Y corrections are added. The result
                    // grows along the diagonal.
                    WeightedPts[1] += (Math.Sign(Pts[1]) * Utils.DeviceGeometryExtensions.GetWidthOrLength(M, ApplyMixCorrection));
                }
                else
                {
                    //
                    // Not all that close to the X-Y plane - this is probably unusual.
                    //
                    Warnings.Add(new BravodexWarning()
                    {
                        PointID = 0,
                        WarningType = BravodexWarning.BravodexWarningType.UnexpectedMovement,
                        LevelDetail = BravodexWarning.BravodexWarningDetail.PointedAtTarget,
                        Level = BravodexWarning.WarningLevel.Warning,
                        Timestamp = Timestamp,
                        Step = Step,
                        FromSpecificResult = true
                    });
                }
            }

            // With no axis match and a large Z, WeightedPts is still a plain copy. The uncorrected
            // distance is returned.
            return QuaternionMath.Norm(WeightedPts);
        }
    }
}
