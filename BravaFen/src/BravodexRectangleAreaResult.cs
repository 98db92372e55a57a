using BravaFen.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Result type for a Rectangle Area measurement.
    /// 
    /// <remarks>Derived from <see cref="BravodexSpecificResult"/></remarks>
    /// </summary>
    public class BravodexRectangleAreaResult : BravodexSpecificResult
    {
        public double X;
        public double Y;
        public double Area;

        public BravodexRectangleAreaResult()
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
        internal BravodexRectangleAreaResult(BravodexResult Result)
        {
            X = 0;
            Y = 0;
            Area = 0;

            //
            // grab the first point
            //
            if (Result.Points.Count > 1)
            {
                // Needs at least two points. Otherwise every value stays zero.
                List<BravodexPoint> Pts = PlanarProjector.CreateProjectedPoints(Result.Points);

                // X_Point is the last point sharing the first point's Tag. The X side runs from
                // the origin to that point.
                BravodexPoint X_Point = Pts.FindLast(Cand => Cand.Tag == Pts[0].Tag);
                if (X_Point == null)
                {
                    return;
                }

                BravodexPoint Y_Point = Pts.Last();
                if (Y_Point == null)
                {
                    return;
                }

                double[] X_PointP = X_Point.XYZ;
                double[] Y_PointP = Y_Point.XYZ;

                X = QuaternionMath.Norm(X_PointP);

                // Y is the part of the last point perpendicular to the X side. Any slant along X
                // does not enlarge the area.
                double[] Perp_Y_PointP = QuaternionMath.Project(Y_PointP, X_PointP);

                double[] Diag_Y = QuaternionMath.SubtractVectors(Y_PointP, Perp_Y_PointP);
                Y = QuaternionMath.Norm(Diag_Y);

                // For example, X = 3 and Y = 2 give an area of 6.
                Area = X * Y;
            }
        }
    }
}
