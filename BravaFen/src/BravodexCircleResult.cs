using System;
using System.Collections.Generic;
using System.Linq;
using BravaFen.Utils;
using Newtonsoft.Json;

namespace BravaFen
{
    /// <summary>
    /// Result type for a Circle/arc measurement.
    /// </summary>
    public class BravodexCircleResult : BravodexSpecificResult
    {
        /// <summary>
        /// Circle radius (metres)
        /// </summary>
        public double Radius;

        /// <summary>
        /// Circle diameter (metres)
        /// </summary>
        public double Diameter;

        /// <summary>
        /// Circle circumference (metres)
        /// </summary>
        public double Circumference;

        /// <summary>
        /// Circle area (square metres)
        /// </summary>
        public double Area;

        /// <summary>
        /// Arc angle (degrees). For a Full Circle +360, for an Arc between 0 & 360
        /// </summary>
        public double ArcAngle;

        /// <summary>
        /// Arc length (circular arc length, in metres)
        /// </summary>
        public double ArcLength;

        /// <summary>
        /// Sector Area (square metres). This is the unbounded area, running from the arc to the chord.
        /// </summary>
        public double SegmentArea;

        /// <summary>
        /// Chord Length (metres). This is the chord length of the arc.
        /// </summary>
        public double ChordLength;
        
        /// <summary>
        /// Best-fit statistic, demonstrates how close the circle is to fitting the points.
        /// </summary>
        public double Confidence;

        /// <summary>
        /// The X offset of the circle centre from the first measured point.
        /// </summary>
        public double CentreX;

        /// <summary>
        /// The Y offset of the circle centre from the first measured point.
        /// </summary>
        public double CentreY;

        /// <summary>
        /// The Z offset of the circle centre from the first measured point.
        /// </summary>
        public double CentreZ;

        /// <summary>
        /// Measured arc start angle (degrees relative to +x)
        /// </summary>
        public double ArcAngleStart;

        /// <summary>
        /// Measured arc finish angle (degrees relative to +x)
        /// </summary>
        public double ArcAngleFinish;
        public double ArcAngleSagitta;
        public double ArcAngleSweep;

        public double Sagitta;

        public BravodexCircleResult()
        {
        }

        /// <summary>
        /// Internal - called by the BravodexSystem to process an
        /// array of results into a Circle result
        /// </summary>
        /// <param name="Results">Results from a measurement session</param>
        internal BravodexCircleResult(BravodexResult Results)
        {
            // Each point is copied before projection, so the projection cannot change the points
            // held in Results.
            List<BravodexPoint> Pts_Cpy = new List<BravodexPoint>();
            foreach(BravodexPoint mp in Results.Points)
            {
                Pts_Cpy.Add(new BravodexPoint(mp));
            }

            // The last projected point is not an arc point. It is kept apart as the rotation that
            // maps the fitted centre back to the measured frame at the end of the fit.
            List<double[]> Circle_Points = PlanarProjector.ProjectPoints(Pts_Cpy, true);
            double[] ArcPoint = Circle_Points.Last();
            // The arc points are every projected point except the last. At least one arc point is
            // needed, or the averages below divide by zero.
            List<double[]> Arc_Points = Circle_Points.GetRange(0, Circle_Points.Count - 1);

            //
            // Circle fitting function
            //
            CircleFitMethodImpl(Arc_Points, ArcPoint);
        }

        /// <summary>
        /// Fits a circle in the XY plane through the origin, which is the first measured point. It
        /// then derives size, arc angles, chord, segment and sagitta, and finally maps the centre
        /// back with ArcPoint when one is given.
        /// </summary>
        void CircleFitMethodImpl(List<double[]> Arc_Points, double[] ArcPoint = null)
        {
            int NPoints = Arc_Points.Count;

            int NParms = 2;

            double Xs = 0;
            double Ys = 0;
            double Zs = 0;

            foreach (double[] p in Arc_Points)
            {
                Xs += p[0];
                Ys += p[1];
                Zs += p[2];
            }

            // The starting centre guess is the XY average of the arc points. The fitter refines
            // these two values in place, so InitialGuess holds the fitted centre afterwards.
            double[] InitialGuess = new double[2] { Xs / NPoints, Ys / NPoints };
            // Z is not fitted. The centre height is just the mean Z of the arc points.
            Zs /= NPoints;

            //
            //now fit parameters (to get R & centre offset)
            //

            //parinfo - can be null
            MPFitLib.ParameterInfo[] parInfo = null;

            //constraints - can be null
            MPFitLib.FitConfig config = null;

            MPFitLib.FitResult result = new MPFitLib.FitResult(NParms);
            result.Parameters = new double[NPoints];

            // circlefunc receives Arc_Points through the data argument, and it writes one residual
            // per point. That is why the point count is passed as the number of residuals.
            MPFitLib.Fitter.Solve(circlefunc, NPoints, NParms, InitialGuess, parInfo, config, Arc_Points, ref result, null);

            //
            //confidence
            //
            double R = Math.Sqrt((InitialGuess[0] * InitialGuess[0]) + (InitialGuess[1] * InitialGuess[1]));

            // This is the largest value in result.Parameters divided by the radius. For example,
            // 0.5 / 5 gives 0.1, which becomes 90% confidence below.
            double norm = result.Parameters.Max() / R;

            double Conf = 0.00;
            // An exact zero gives 100%. A ratio of 1 or more, or a negative ratio, gives 0%.
            // Anything between scales linearly.
            if (norm == 0)
            {
                Conf = 100.00;
            }
            else if ((norm >= 1) || (norm < 0))
            {
                Conf = 0.0;
            }
            else
            {
                Conf = (1 - norm) * 100.0;
            }
            //handle perfect fits.
            if (Arc_Points.Count < 4)
            {
                // Fewer than four arc points always fit a circle exactly, so the confidence is
                // forced to 0 instead of reporting a meaningless perfect fit.
                Conf = 0.0;
            }

            //
            //Commit result parameters to Bravodex result object
            Confidence = Conf;
            CentreX = InitialGuess[0];
            CentreY = InitialGuess[1];
            CentreZ = Zs;
            
            // The radius is the distance from the fitted centre to the origin, which matches the
            // model in circlefunc. A centre at (3, 4) gives R = 5.
            Radius = R;
            Diameter = 2.0 * R;
            Circumference = 2.0 * Math.PI * R;
            Area = Math.PI * R * R;

            double[] CentrePoint = new double[2] { CentreX, CentreY };
            // This is the point on the circle in the +X direction from the centre. Angles are
            // measured from this reference.
            double[] PointXPlus = new double[2] { CentreX + R, CentreY };

            double[] Point0 = new double[2] { Arc_Points.First()[0], Arc_Points.First()[1] };
            double[] Point99 = new double[2] { Arc_Points.Last()[0], Arc_Points.Last()[1] };

            //use xplus & centre to find arc angle start
            ArcAngleStart = QuaternionMath.AngleAtVertex(CentrePoint, Point0, PointXPlus) * Math.Sign(Point0[1] - PointXPlus[1]) * 180.0 / Math.PI;
            // AngleAtVertex gives an unsigned angle. The sign of the Y offset picks the
            // half-plane, so angles run from -180 to 180 degrees.
            ArcAngleFinish = QuaternionMath.AngleAtVertex(CentrePoint, Point99, PointXPlus) * Math.Sign(Point99[1] - PointXPlus[1]) * 180.0 / Math.PI;
            ArcAngleSweep = ArcAngleFinish - ArcAngleStart;
            // The sagitta angle is the middle of the direct sweep. With start 10 and finish 100,
            // it is 55.
            ArcAngleSagitta = ArcAngleStart + (ArcAngleSweep / 2.0);

            //
            // COMPLICATED arc angle verification.
            // calculates all the angles for the points and scans from the start angle to the finish angle,
            // any points that are within the scan step of the swept angles are removed from the list.
            //

            List<double> resids = new List<double>();

            double[] Point = new double[2];
            // The first and last points are skipped, because they define the start and finish
            // angles themselves.
            for (int index = 1; index < Arc_Points.Count - 1; index++)
            {
                Point[0] = Arc_Points[index][0];
                Point[1] = Arc_Points[index][1];

                resids.Add(QuaternionMath.AngleAtVertex(CentrePoint, Point, PointXPlus) * Math.Sign(Point[1] - PointXPlus[1]) * 180.0 / Math.PI);
            }

            //shrink /remove outliers
            int outlier_scanstep = 3;
            // The scan walks from start towards finish in 3 degree steps. It deletes every
            // intermediate angle within 3 degrees of each step, and notes whether the scan passes
            // the mid angle.
            double outlier_val = ArcAngleStart;
            bool revcw = false;

            if (ArcAngleStart < ArcAngleFinish)
            {
                while (outlier_val < ArcAngleFinish)
                {
                    outlier_val += outlier_scanstep;
                    resids.RemoveAll(x => (Math.Abs(x - outlier_val)) <= outlier_scanstep);

                    if (Math.Abs(ArcAngleSagitta - outlier_val) <= outlier_scanstep)
                    {
                        revcw = true;
                    }
                }
            }
            else
            {
                while (outlier_val > ArcAngleFinish)
                {
                    outlier_val -= outlier_scanstep;
                    resids.RemoveAll(x => (Math.Abs(x - outlier_val)) <= outlier_scanstep);

                    if (Math.Abs(ArcAngleSagitta - outlier_val) <= outlier_scanstep)
                    {
                        revcw = true;
                    }
                }
            }


            // This is how many leftover points are tolerated as noise: 0 for up to three points, 1
            // for four to six, and 2 above six.
            int MinPtNs = 0; //min points with a 3 degree window
            if (Arc_Points.Count > 3)
            {
                MinPtNs = 1;
                if (Arc_Points.Count > 6)
                {
                    MinPtNs = 2;//min acceptable points.
                }
            }

            //how many points are remaining?
            if (resids.Count > MinPtNs)
            {
                //correct sweep
                ArcAngleSweep -= (Math.Sign(ArcAngleSweep) * 360);
                //flip the direction
                revcw = !revcw;
            }

            // When the arc is not the direct one, the mid angle is turned to the opposite side. It
            // is then wrapped back into the range -180 to 180.
            if (!revcw)
            {
                //arc sagitta relative to x axis.
                ArcAngleSagitta += 180.0;

                if(ArcAngleSagitta > 180.0)
                {
                    //setting back to the original range
                    //(angles are -180>x>180 - we take north as the x axis)
                    ArcAngleSagitta -= 360.0;
                }
            }

            ArcAngle = Math.Abs(ArcAngleSweep);
            // The arc length is a fraction of the circumference. With R = 5 and an angle of 90, it
            // is 31.416 × 90 / 360 ≈ 7.85.
            ArcLength = Circumference * ArcAngle / 360.0;

            double[] PAA = PointOnCircleFromAngle(CentrePoint, Radius, ArcAngleStart);
            double[] PBB = PointOnCircleFromAngle(CentrePoint, Radius, ArcAngleFinish);
            double[] PCC = PointOnCircleFromAngle(CentrePoint, Radius, ArcAngleSagitta);

            // The chord is measured between ideal circle points at the start and finish angles,
            // not between the raw measured points.
            ChordLength = QuaternionMath.Norm(QuaternionMath.SubtractVectors(PBB, PAA));

            double SA = Math.PI * Radius * Radius * ArcAngle / 360.0;
            // The sector area is πR²·angle/360. The chord term is then subtracted to leave the
            // area between the arc and the chord.
            SegmentArea = SA - 0.5 * ChordLength * R * Math.Cos(ArcAngle * Math.PI / 360.0);

            // Sagitta = R - √(R² - c²/4). With R = 5 and chord 8, this gives 5 - 3 = 2. A chord of
            // 2R or more makes the root term non-positive, so the sagitta falls back to R.
            double SAGITTA = (Radius * Radius) - ((ChordLength * ChordLength) / 4.0);
            if(SAGITTA <= 0.0)
            {
                Sagitta = Radius;
            }
            else
            {
                Sagitta = Radius - Math.Sqrt(SAGITTA);
            }
            
            //finally rotate the centre point (as if all the other points have been)
            if (ArcPoint != null)
            {
                // Only the centre is rotated here. The other fields are lengths and angles, and do
                // not depend on the frame.
                double[] CenterPointXYZ = new double[3] { CentreX, CentreY, CentreZ };
                CenterPointXYZ = QuaternionMath.RotateVector(CenterPointXYZ, ArcPoint, true);
                CentreX = CenterPointXYZ[0];
                CentreY = CenterPointXYZ[1];
                CentreZ = CenterPointXYZ[2];
            }
        }

        //
        // Finds a point on the circle - the point is in units based on the input coordinates (metres)
        //
        public static double[] PointOnCircleFromAngle(double[] centre, double radius, double angleDeg)
        {
            //flexible - may be 2d or 3d or even 4d (unit scale) point.
            int nDims = centre.Length;
            // Dimensions after the first two are copied from the centre, so the returned point has
            // the same length as centre.
            double[] newPoint = new double[nDims];

            double rads = angleDeg * Math.PI / 180;
            newPoint[0] = centre[0] + radius * Math.Cos(rads);
            newPoint[1] = centre[1] + radius * Math.Sin(rads);
            if(nDims > 2)
            {
                for(int i = 2; i < nDims;i++)
                {
                    newPoint[i] = centre[i]; //forced to the centre
                }
            }

            return newPoint;
        }
        public static double[] PointOnCircleFromAngle(double cX, double cY, double radius, double angleDeg)
        {
            // This 2D form takes the centre as separate X and Y values. It gives the same XY
            // result as the array overload.
            double[] newPoint = new double[2];

            double rads = angleDeg * Math.PI / 180;
            newPoint[0] = cX + radius * Math.Cos(rads);
            newPoint[1] = cY + radius * Math.Sin(rads);

            return newPoint;
        }

        //
        // 2D Circle equation - z is ignored
        //
        static int circlefunc(double[] p, double[] fvec, IList<double>[] dvec, object dataiter)
        {
            // dataiter must be the List<double[]> passed to Fit. Any other type throws an
            // InvalidCastException here.
            List<double[]> Pts = (List<double[]>)dataiter;

            for (int i = 0; i < Pts.Count; i++)
            {
                double[] pt = Pts[i];
                double x = p[0];//Xo
                double y = p[1];//Yo

                // The radius is implied by the centre alone. This constrains the circle to pass
                // through the origin, so only two parameters are fitted.
                double rad = Math.Sqrt((x * x) + (y * y));

                double xp = (pt[0] - x);
                double yp = (pt[1] - y);

                double a = xp * xp;
                double b = yp * yp;

                // The residual is how far this point lies off the circle, taken as an absolute
                // value.
                fvec[i] = Math.Abs(Math.Sqrt(a + b) - rad);
            }

            return 0;
        }

        /// <summary>
        /// Chord length of the arc
        /// </summary>
        /// <returns>Distance between the first and last arc points</returns>
        static double centre_chord(List<double[]> arc_pts)
        {
            // There must be at least one point. With a single point, the chord is 0.
            double[] first = arc_pts[0];
            double[] last = arc_pts[arc_pts.Count - 1];
            return QuaternionMath.Norm(QuaternionMath.SubtractVectors(last, first));
        }

        /// <summary>
        /// Computes the arc angle, start angle and sweep of the fitted circle.
        /// </summary>
        static Tuple<double, double, double> ComputeArcAngles(double Radius, double[] Centre, List<double[]> Pts)
        {
            // Sweepangle in radians
            double theta = 0.0;

            // Angle starting point in RADIANS
            double thetaS = 0.0;

            // Angle finishing point in RADIANS
            double thetaF = 0.0;

            double[] p0 = Pts[0];
            double[] pf = Pts[Pts.Count - 1];

            //find the distance between the start and the end of the arc
            double l = Math.Sqrt(((pf[0] - p0[0]) * (pf[0] - p0[0])) + ((pf[1] - p0[1]) * (pf[1] - p0[1])));
            // This is the law of cosines for an isosceles triangle: chord² = 2R²(1 - cos θ). A
            // chord of R√2 gives θ = 90°. A chord longer than 2R makes Acos return NaN.
            theta = Math.Acos(1 - ((l*l) / (2 * Radius * Radius)));

            // This is the slope of the chord line. Equal X values at the two ends give an infinite
            // or NaN slope.
            double m = (p0[1] - pf[1]) / (p0[0] - pf[0]);

            double a = -1;
            double c = p0[1] - (m * p0[0]);

            bool is_reflex = false;

            // An intermediate point farther from the chord line than the radius means the arc
            // bulges past the centre. The arc is then treated as reflex, meaning more than 180
            // degrees.
            for (int index = 1; index < Pts.Count - 1; index++)
            {
                double[] p = Pts[index];
                double dist = Math.Abs((m * p[0]) + (a * p[1]) + (c)) / Math.Sqrt((m * m) + (a * a));

                if (dist > Radius)
                {
                    is_reflex = true;
                }
            }

            if (is_reflex)
            {
                if (theta < Math.PI)
                {
                    theta = (2.0 * Math.PI) - theta;
                }
            }

            //unrotated horiontal base line to find the start angle.
            double[] p1 = new double[2] { Centre[0] + Radius, Centre[1] };

            double[] pts = new double[2] { p0[0], p0[1] };
            double[] ptf = new double[2] { pf[0], pf[1] };

            // These angles are unsigned, from 0 to 180 degrees. Unlike the fit method, no
            // half-plane sign is applied.
            thetaS = QuaternionMath.AngleAtVertex(Centre, pts, p1);
            thetaF = QuaternionMath.AngleAtVertex(Centre, ptf, p1);

            //convert to degrees
            theta *= (180.0 / Math.PI);
            thetaS *= (180.0 / Math.PI);
            thetaF *= (180.0 / Math.PI);

            double delta = thetaF - thetaS;

            return new Tuple<double, double, double>(theta, thetaS, delta);//[0] = arc angle, [1] = start, [2] sweep
        }
    }
}
