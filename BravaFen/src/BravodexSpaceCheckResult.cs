using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for a Space Check measurement
    /// 
    /// <remarks>Derived from <see cref="BravodexSpecificResult"/></remarks>
    /// </summary>
    public class BravodexSpaceCheckResult : BravodexSpecificResult
    {
        public BravodexSpaceCheckResult()
        {
        }

        /// <summary>
        /// Internal - called by the BravodexSystem to process an
        /// array of results into a Space Check result
        /// </summary>
        internal BravodexSpaceCheckResult(BravodexResult Result)
        {
            //
            // Do warning checks now (because not all the data is available during the result)
            //
            double[] UpVector = Result.StartQuat;
            // Compares the start orientation with the orientation at the last point. A change
            // beyond the level tolerances only raises a warning, and the result has no value
            // fields.
            double[] LastRotation = Result.Points.Last().Quat;

            // The second and third arguments are tolerances passed to IsLevel. This check uses
            // 0.15 instead of the 0.20 used by the E2E stationary check.
            if (!QuaternionMath.IsLevel(QuaternionMath.Divide(UpVector, LastRotation), 0.95, 0.15))
            {
                //
                // Not a big issue, just a warning.
                //
                Warnings.Add(new BravodexWarning()
                {
                    PointID = 0,
                    WarningType = BravodexWarning.BravodexWarningType.UnexpectedRotation,
                    LevelDetail = BravodexWarning.BravodexWarningDetail.PointedAtTarget,
                    Level = BravodexWarning.WarningLevel.Warning,
                    Timestamp = Result.InternalPoints.Last().Timestamp,
                    Step = Result.InternalPoints.Count - 1,
                    FromSpecificResult = true
                });
            }
        }

    }
}
