using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for a Rectangle Area Auto measurement.
    /// 
    /// <remarks>Derived from <see cref="BravodexRectangleAreaResult "/></remarks>
    /// </summary>
    public class BravodexRectangleAreaAutoResult : BravodexRectangleAreaResult
    {

        public BravodexRectangleAreaAutoResult()
        {
            //zero
            X = 0;
            Y = 0;
            Area = 0;
        }

        /// <summary>
        /// Internal - called by the <see cref="BravodexSystem"/> to process an
        /// array of results into a Rectangle Area result
        /// </summary>
        internal BravodexRectangleAreaAutoResult(BravodexResult Result)
        {
            X = 0;
            Y = 0;
            
            // With exactly two points, only X is known. Y stays 0, so Area is 0.
            if (Result.Points.Count == 2)
            {
                //
                // Take the distance to the last point as X.
                //
                BravodexPoint P = Result.Points.Last();

                X = QuaternionMath.Norm(P.XYZ);
            }
            else if (Result.Points.Count > 2)
            {
                List<BravodexPoint> Pts = PlanarProjector.CreateProjectedPoints(Result.Points);

                double[] X_Diff = Pts.Last().XYZ;
                // The second point defines the direction of one side. The last point is split
                // along and across that direction to give X and Y.
                double[] Y_Diff = Pts[1].XYZ;

                //
                // Split the last point along and across the second point's direction.
                //
                double[] X_PointP = QuaternionMath.Project(X_Diff, Y_Diff);

                double[] Diag_Y = QuaternionMath.SubtractVectors(X_Diff, X_PointP);

                X = QuaternionMath.Norm(X_PointP);
                Y = QuaternionMath.Norm(Diag_Y);
            }

            // With fewer than two points, X and Y stay 0, so Area is 0.
            Area = X * Y;
        }
    }
}
