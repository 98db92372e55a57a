using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for a Height Difference measurement
    /// 
    /// <remarks>Derived from <see cref="BravodexSpecificResult"/></remarks>
    /// </summary>
    public class BravodexHeightDiffResult : BravodexSpecificResult
    {
        /// <summary>
        /// The distance at right-angles from the first measured point to the plane from the last measured point (without redundant points).
        /// </summary>
        public double Distance;

        /// <summary>
        /// The position of the Z offset of the last point, relative to vertical from the start point.
        /// </summary>
        public bool Up;

        public BravodexHeightDiffResult()
        {
            Distance = 0;
            Up = false;
        }

        /// <summary>
        /// Internal - called by the BravodexSystem to process an
        /// array of results into a Height Diff result
        /// </summary>
        internal BravodexHeightDiffResult(BravodexResult Result)
        {
            //
            // Get the distance between the first and last point.
            //
            double[] P = QuaternionMath.SubtractVectors(Result.Points.Last().XYZ, Result.Points[0].XYZ);

            //
            // Grab the vertical axis, and take the absolute (irrespective of direction)
            //
            Distance = Math.Abs(P[2]);
            // Zero height counts as Up. Distance drops the sign, so Up is the only direction
            // information kept.
            Up = P[2] >= 0;
        }
    }
}
