using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for a Levels measurement
    /// 
    /// <remarks>Derived from <see cref="BravodexSpecificResult"/></remarks>
    /// </summary>
    public class BravodexLevelsResult : BravodexSpecificResult
    {
        /// <summary>
        /// The total distance from the first point to the last point in the result.
        /// </summary>
        public double Distance;

        /// <summary>
        /// The vertical offset (with sign) between the first and last point in the result.
        /// </summary>
        public double Vertical;

        /// <summary>
        /// The horizontal offset between the first and last point in the result.
        /// </summary>
        public double Horizontal;

        public BravodexLevelsResult()
        {
            Distance = 0;
            Vertical = 0;
            Horizontal = 0;
        }

        /// <summary>
        /// Internal - called by the <see cref="BravodexSystem"/> to process an
        /// array of results into a Levels result
        /// </summary>
        internal BravodexLevelsResult(BravodexResult Result)
        {
            //
            // Get the distance between the first and last point.
            //
            double[] P = QuaternionMath.SubtractVectors(Result.Points.Last().XYZ, Result.Points[0].XYZ);

            // Distance is the full 3D length, but Horizontal is only the negated X component, not
            // the horizontal length.
            Distance = QuaternionMath.Norm(P);

            //
            // X Y Z from start position.
            //
            Vertical = P[2];

            //
            // Horizontal
            //
            Horizontal = -P[0];
        }
    }
}
