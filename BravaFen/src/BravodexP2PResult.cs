using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for a Point-to-Point measurement
    /// 
    /// <remarks>Derived from <see cref="BravodexSpecificResult"/></remarks>
    /// </summary>
    public class BravodexP2PResult : BravodexSpecificResult
    {
        /// <summary>
        /// The distance from the first measured point to the last measured point (without redundant points).
        /// </summary>
        public double Distance;

        public BravodexP2PResult()
        {
            Distance = 0;
        }

        /// <summary>
        /// Internal - called by the <see cref="BravodexSystem"/> to process an
        /// array of results into a P2P result
        /// </summary>
        internal BravodexP2PResult(BravodexResult Result)
        {
            //
            // Get the distance between the first and last point.
            //
            double[] P = QuaternionMath.SubtractVectors(Result.Points.Last().XYZ, Result.Points[0].XYZ);

            // Needs at least one point. A single point gives a distance of 0.
            Distance = QuaternionMath.Norm(P);
        }
    }
}
