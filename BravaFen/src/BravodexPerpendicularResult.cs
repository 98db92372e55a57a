using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for a Perpendicular Distance measurement.
    /// 
    /// <remarks>Derived from <see cref="BravodexSpecificResult"/></remarks>
    /// </summary>
    public class BravodexPerpendicularResult : BravodexSpecificResult
    {
        /// <summary>
        /// The distance at right-angles from the first measured point to the plane from the last measured point (without redundant points).
        /// </summary>
        public double Distance;

        public BravodexPerpendicularResult()
        {
            Distance = 0;
        }

        /// <summary>
        /// Internal - called by the BravodexSystem to process an
        /// array of results into a Perpendicular result
        /// </summary>
        internal BravodexPerpendicularResult(BravodexResult Result)
        {
            //
            // Get the distance between the first and last point.
            //
            double[] P = QuaternionMath.SubtractVectors(Result.Points.Last().XYZ, Result.Points[0].XYZ);

            //
            // Get vector Orientation
            //
            double[] UpVector = QuaternionMath.RotateVector(new double[] { 0, 0, 1 }, Result.StartQuat, false);

            //
            // Normalise to XY plane
            //
            UpVector = QuaternionMath.RotateVector(UpVector, new double[] { 0.0, 0.0, 1.0, 0.0 } /*north neg z*/, false);

            //
            // Do the projection: dotp( Point, plane-normal ) * plane-normal
            //
            double[] Proj = QuaternionMath.Project(P, UpVector);

            //
            // Result
            //
            Distance = QuaternionMath.Norm(Proj);
        }
    }
}
