using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for a Gradient measurement
    /// 
    /// <remarks>Derived from <see cref="BravodexSpecificResult"/></remarks>
    /// </summary>
    public class BravodexGradientResult : BravodexSpecificResult
    {
        /// <summary>
        /// The total distance from the first point to the last point in the result.
        /// </summary>
        public double Distance;

        /// <summary>
        /// The calculated gradient (in percent) between the first and last point in the result.
        /// </summary>
        public double Gradient;

        /// <summary>
        /// The vertical offset (with sign) between the first and last point in the result.
        /// </summary>
        public double Vertical;

        /// <summary>
        /// The horizontal offset between the first and last point in the result.
        /// </summary>
        public double Horizontal;

        public BravodexGradientResult()
        {
            Distance = 0;
            Gradient = 0;
            Vertical = 0;
            Horizontal = 0;
        }

        /// <summary>
        /// Internal - called by the <see cref="BravodexSystem"/> to process an
        /// array of results into a Gradient result
        /// </summary>
        internal BravodexGradientResult(BravodexResult Result)
        {
            //
            // Get the distance between the first and last point.
            //
            double[] P = QuaternionMath.SubtractVectors(Result.Points.Last().XYZ, Result.Points[0].XYZ);

            // This is the full 3D straight-line distance. Vertical and Horizontal below are its
            // components, using Z as the up axis.
            Distance = QuaternionMath.Norm(P);

            //
            // X Y Z from start position.
            //
            Vertical = P[2];

            //
            // Horizontal
            //
            Horizontal = Math.Sqrt((P[0] * P[0]) + (P[1] * P[1]));

            //
            // Gradient
            //
            if (Horizontal > 0)
            {
                // The gradient is rise over run as a percentage. A rise of 0.5 over a run of 2
                // gives 25%. A purely vertical move reports 0 instead of infinity.
                Gradient = 100.00 * Vertical / Horizontal;
            }
            else
            {
                //
                // to protect from divide by zero
                //
                Gradient = 0;
            }
        }

        /// <summary>
        /// Internal - called by the <see cref="BravodexSystem"/> to process an
        /// array of results into a Gradient result
        /// </summary>
        internal BravodexGradientResult(BravodexResult Result, BravodexPoint StartPoint, BravodexPoint EndPoint)
        {
            //
            // Get the distance between the first and last point.
            //
            double[] P = QuaternionMath.SubtractVectors(EndPoint.XYZ, StartPoint.XYZ);

            // The order matters: EndPoint minus StartPoint. Swapping them flips the sign of
            // Vertical and Gradient.
            Distance = QuaternionMath.Norm(P);

            //
            // X Y Z from start position.
            //
            Vertical = P[2];

            //
            // Horizontal
            //
            Horizontal = Math.Sqrt((P[0] * P[0]) + (P[1] * P[1]));

            //
            // Gradient
            //
            if (Horizontal > 0)
            {
                Gradient = 100.00 * Vertical / Horizontal;
            }
            else
            {
                //
                // to protect from divide by zero
                //
                Gradient = 0;
            }
        }
    }

}
