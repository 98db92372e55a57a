/*
 * Fits a circle or arc to the pause points of a path and derives its measurements and a set of
 * generated points. The internal constructor trims a closing duplicate and projects the points
 * into a plane through PlanarProjector. The projector's last two returned entries carry the
 * rotation back out of the plane and the plane normal. FitCircle then runs a one-parameter
 * Levenberg-Marquardt solve through BisectorCircleResiduals, sets the centre, radius, confidence
 * and signed arc angles, and decides which way round the arc runs. The constructor finally rotates
 * the centre and evenly spaced arc points out of the plane, numbering them after the highest
 * existing point ID.
 */
using MPFitLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BravaFen
{
    public class BravodexCircleFixedPointsResult : BravodexCircleResult
    {
        /// <summary>
        /// Fitted centre rotated out of the projection plane, with the next free ID after the
        /// result's points and the path's last timestamp.
        /// </summary>
        public BravodexPoint CentrePoint;
        /// <summary>
        /// A copy of the path's first point, then one generated point per step of at most 5
        /// degrees, then a copy of the last point, or of the first point again for a full circle.
        /// </summary>
        public List<BravodexPoint> ArcPoints = new List<BravodexPoint>();
        /// <summary>
        /// Unit normal of the projection plane, taken from the last projector entry;
        /// GetArcCenterAndAnglesForDxf builds its axes from it.
        /// </summary>
        public double[] Normal;
        public bool FlagFullCircle;

        public BravodexCircleFixedPointsResult()
        {

        }
        internal BravodexCircleFixedPointsResult(BravodexPath inPath, CancellationToken token, bool FlagFullCircle = false)
        {
            this.FlagFullCircle = FlagFullCircle;
            List<BravodexPoint> internalPointsThisPath = inPath.m_PointsPause;
            // If the last point and first point are the same, then remove the last duplicate point.
            if (QuaternionMath.Norm(QuaternionMath.SubtractVectors(internalPointsThisPath.First().XYZ, internalPointsThisPath.Last().XYZ)) == 0)
            {
                // Only an exact zero distance counts as a duplicate; a near miss keeps both
                // points.
                internalPointsThisPath = internalPointsThisPath.GetRange(0, internalPointsThisPath.Count - 1);
            }
            List<double[]> projectedPoints = PlanarProjector.ProjectPathPoints(inPath, internalPointsThisPath, true);
            // The second-to-last entry is used as the rotation that maps plane coordinates back,
            // and the last entry as the plane normal.
            double[] projectNormal = projectedPoints[projectedPoints.Count - 2];
            Normal = QuaternionMath.Normalize(projectedPoints.Last());

            // remove artificial points
            projectedPoints.RemoveRange(projectedPoints.Count - 2, 2);
            List<double[]> points = projectedPoints;

            FitCircle(points, token);
            // A full circle forces a 360 degree sweep for the generated points, but start and
            // finish keep the values FitCircle set.
            if (FlagFullCircle)
            {
                ArcAngleSweep = 360;
            }

            // New IDs continue after the largest ID in the result, so the centre and arc points do
            // not reuse an ID already in inPath.Result.Points.
            int pointID = inPath.Result.Points.Max(p => p.ID) + 1;

            double[] center = new double[] { CentreX, CentreY, CentreZ };
            CentrePoint = BravodexPoint.MakeCentrePoint(QuaternionMath.RotateVector(center, projectNormal, true));
            CentrePoint.ID = pointID;
            CentrePoint.Timestamp = inPath.LastPoint.Timestamp;
            pointID++;

            BravodexPoint temp = new BravodexPoint(inPath.FirstPoint);
            temp.BravodexPointType = BravodexPoint.BravodexPointTypeEnum.ArcPoint;
            temp.ID = pointID;
            pointID++;
            ArcPoints.Add(temp);

            // calculate required timestamp
            double startTimestamp = inPath.FirstPoint.Timestamp;
            double totalDtTimestamp = inPath.LastPoint.Timestamp - startTimestamp;

            // This counts the generated points between the two end copies. A 90 degree sweep gives
            // ceil(18) - 1 = 17 points at 5 degree spacing, with dt one eighteenth of the time
            // span. A full circle gives 71 points. The count uses the absolute sweep, while the
            // angle below keeps its sign.
            int iterations = (int)Math.Ceiling(Math.Abs(ArcAngleSweep) / 5.0) - 1;
            double dt = totalDtTimestamp / (iterations + 1);

            for (int ix = 0; ix < iterations; ix++)
            {
                double angle = ArcAngleStart + ((ix + 1) * ArcAngleSweep) / (iterations + 1);
                double[] newPoint2D = PointOnCircleFromAngle(new double[2] { CentreX, CentreY }, Radius, angle);
                // Every generated point uses CentreZ before being rotated back, so all of them
                // share the plane of the fitted centre.
                BravodexPoint newPoint = BravodexPoint.MakeArcPoint(QuaternionMath.RotateVector(new double[] { newPoint2D[0], newPoint2D[1], CentreZ }, projectNormal, true));
                newPoint.ID = pointID;
                newPoint.Timestamp = startTimestamp + ((ix + 1) * dt);
                pointID++;

                ArcPoints.Add(newPoint);
            }
            if (FlagFullCircle)
            {
                temp = new BravodexPoint(inPath.FirstPoint);
            }
            else
            {
                temp = new BravodexPoint(inPath.LastPoint);
            }
            temp.BravodexPointType = BravodexPoint.BravodexPointTypeEnum.ArcPoint;
            temp.ID = pointID;
            pointID++;
            ArcPoints.Add(temp);
        }

        /// <summary>
        /// Sets every circle and arc property from the projected points. The first and last points
        /// are treated as exact arc ends, and the points between them only score the fit.
        /// </summary>
        internal void FitCircle(List<double[]> points, CancellationToken token)
        {
            //
            //  Levenberg-Marquardt estimation of circle passing through defined Points
            //  The centre is searched along the perpendicular bisector of the first and last point,
            //  starting at the midpoint between them.

            int p = points.Count - 2;
            // p is the residual count, one per interior point; n is the single unknown, the
            // centre's offset along the bisector.
            int n = 1;

            double[] worldP0 = points.First();
            double[] worldP1 = points.Last();
            double[] focus = new double[] { (worldP0[0] + worldP1[0]) / 2.0, (worldP0[1] + worldP1[1]) / 2.0 };
            double[] vecP0P1 = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(worldP1, worldP0));
            double[] normal = new double[2];
            // A horizontal chord gets a vertical bisector directly, which avoids dividing by a
            // zero Y. Otherwise (1, -x/y) is perpendicular to the chord, because its dot product
            // with (x, y) is x - x = 0.
            if (vecP0P1[1] == 0)
            {
                normal[0] = 0;
                normal[1] = 1;
            }
            else
            {
                normal[0] = 1;
                normal[1] = -vecP0P1[0] / vecP0P1[1];
            }
            normal = QuaternionMath.Normalize(normal);

            // initial guess for parameters
            double[] initU = new double[] { 0 };

            ParameterInfo[] parameterInfos = null;
            FitConfig config = new FitConfig();
            config.MaxFev = 100;
            FitResult result = new FitResult(n);
            result.Parameters = new double[p];

            // The fourth item is the residual count, so BisectorCircleResiduals scores points 1 to
            // Count - 2.
            Tuple<List<double[]>, double[], double[], int, CancellationToken> tuple = new Tuple<List<double[]>, double[], double[], int, CancellationToken>(points, focus, normal, points.Count - 2, token);

            // Solve updates initU in place, so afterwards initU[0] holds the fitted offset that
            // the next line turns into the centre.
            Fitter.Solve(new mp_func(BisectorCircleResiduals), p, n, initU, parameterInfos, config, tuple, ref result, null);

            double[] c = new double[] { focus[0] + (normal[0] * initU[0]), focus[1] + (normal[1] * initU[0]) };
            double xx = points[0][0] - c[0];
            double yy = points[0][1] - c[1];
            // The radius is measured to the first point; with the centre on the bisector, the last
            // point is the same distance away.
            double radius = Math.Sqrt(xx * xx + yy * yy);

            // The largest value in result.Parameters is taken as the fit error and divided by the
            // radius, which makes the confidence relative to the circle's size.
            double sumOfSquares = result.Parameters.Max();
            double scaled = sumOfSquares / radius;
            double value = 0.0;

            // Confidence is 100 for zero error and 0 once the error reaches the radius or is
            // negative, falling linearly in between: an error of 0.02 radius gives 98.
            if (scaled == 0)
            {
                value = 100.0;
            }
            else
            if (scaled >= 1.0 || scaled < 0)
            {
                value = 0;
            }
            else
            {
                value = (1.0 - scaled) * 100;
            }

            // This sets how many interior points may be left unexplained by the direction scan
            // below: 0 for up to 3 points, 1 for 4 to 6, and 2 for 7 or more.
            int num_of_blinds = 0;
            if (points.Count > 3)
            {
                num_of_blinds = 1;
                if (points.Count > 6)
                {
                    num_of_blinds = 2;
                }
            }
            // With fewer than 4 points there is at most one interior point to check the fit
            // against, so confidence is forced to 0.
            if (points.Count < 4)
            {
                value = 0.0;
            }
            Confidence = value;

            CentreX = c[0];
            CentreY = c[1];
            CentreZ = (worldP0[2] + worldP1[2]) / 2.0; // average the projected z values
            Radius = radius;
            Diameter = 2 * radius;
            Circumference = 2 * Math.PI * radius;
            Area = Math.PI * radius * radius;

            double[] centreXY = new double[] { CentreX, CentreY };
            double[] endEtalonXY = new double[] { CentreX + radius, CentreY };
            double[] startXY = new double[] { points.First()[0], points.First()[1] };
            double[] endXY = new double[] { points.Last()[0], points.Last()[1] };

            // Each angle is measured at the centre against a reference point one radius along +X.
            // It is signed by whether the point lies above or below the centre's Y, giving degrees
            // from -180 to 180; a point straight above the centre gives +90.
            ArcAngleStart = QuaternionMath.AngleAtVertex(centreXY, startXY, endEtalonXY) * Math.Sign(startXY[1] - endEtalonXY[1]) * 180 / Math.PI;
            ArcAngleFinish = QuaternionMath.AngleAtVertex(centreXY, endXY, endEtalonXY) * Math.Sign(endXY[1] - endEtalonXY[1]) * 180 / Math.PI;
            ArcAngleSweep = ArcAngleFinish - ArcAngleStart;

            // test if points placed on a circle or contiguous line.
            if (Math.Abs(ArcAngleSweep) < 0.01)
            {
                // set 360 degree mesurment.
                ArcAngleSweep = 360;
                // The finish is placed a full turn from the start in the direction that keeps it
                // between -360 and 360, so the scan below covers the whole circle.
                if (ArcAngleStart > 0)
                {
                    ArcAngleFinish = ArcAngleStart - 360;
                }
                else
                {
                    ArcAngleFinish = ArcAngleStart + 360;
                }
            }

            // The sagitta angle starts as the midpoint of the direct sweep and is moved by 180
            // below if the arc runs the other way.
            ArcAngleSagitta = ArcAngleStart + ArcAngleSweep / 2.0;
            List<double> CalcPoints = new List<double>();
            double[] pointsI = new double[2];
            for (int i = 1; i < points.Count - 1; ++i)
            {
                pointsI[0] = points[i][0];
                pointsI[1] = points[i][1];
                CalcPoints.Add(QuaternionMath.AngleAtVertex(centreXY, pointsI, endEtalonXY) * Math.Sign(pointsI[1] - endEtalonXY[1]) * 180 / Math.PI);
            }
            // The scan walks from start to finish the direct way in 3 degree steps. At each step
            // it removes every interior angle within 3 degrees and records whether the sagitta
            // angle was passed.
            double scanStep = 3;
            double currentAngle = ArcAngleStart;
            bool passedSagitta = false;
            if (ArcAngleStart < ArcAngleFinish)
            {
                while (currentAngle < ArcAngleFinish)
                {
                    currentAngle += scanStep;
                    CalcPoints.RemoveAll(X => Math.Abs(X - currentAngle) <= scanStep);
                    if (Math.Abs(ArcAngleSagitta - currentAngle) <= scanStep)
                        passedSagitta = true;
                }
            }
            else
            {
                while (currentAngle > ArcAngleFinish)
                {
                    currentAngle -= scanStep;
                    CalcPoints.RemoveAll(X => Math.Abs(X - currentAngle) <= scanStep);
                    if (Math.Abs(ArcAngleSagitta - currentAngle) <= scanStep)
                        passedSagitta = true;
                }
            }
            // Too many leftover interior points means they lie on the far side, so the arc runs
            // the long way: start 10 and finish 100 turn a sweep of 90 into 90 - 360 = -270.
            if (CalcPoints.Count > num_of_blinds)
            {
                ArcAngleSweep -= 360 * Math.Sign(ArcAngleSweep);
                passedSagitta = !passedSagitta; // reverse direction!
            }
            // In the same example, 55 was passed, so the flipped flag is false. 55 + 180 = 235
            // then wraps to -125, which is 10 - 270 / 2, the midpoint of the long arc.
            if (!passedSagitta)
            {
                ArcAngleSagitta += 180;
                if (ArcAngleSagitta > 180)
                    ArcAngleSagitta -= 360;
            }

            ArcAngle = Math.Abs(ArcAngleSweep);
            ArcLength = Circumference * ArcAngle / 360.0;
            double[] resStartArcXY = PointOnCircleFromAngle(centreXY, Radius, ArcAngleStart);
            double[] resEndArcXY = PointOnCircleFromAngle(centreXY, Radius, ArcAngleFinish);
            double[] resSagittaXY = PointOnCircleFromAngle(centreXY, Radius, ArcAngleSagitta);
            ChordLength = QuaternionMath.Norm(QuaternionMath.SubtractVectors(resEndArcXY, resStartArcXY));
            double SectArea = Area * ArcAngle / 360.0;
            // The triangle between the centre and the chord has height radius times cos(angle /
            // 2). Past 180 degrees the cosine is negative, so the triangle is added to the sector
            // instead of subtracted.
            SegmentArea = SectArea - 0.5 * ChordLength * radius * Math.Cos(ArcAngle * Math.PI / 360.0);
            double rad2 = Radius * Radius - (ChordLength * ChordLength / 4.0);

            // rad2 is the squared distance from the centre to the chord. When it is zero or below,
            // as for a 180 degree arc or rounding past it, the sagitta is set to the radius.
            if (rad2 <= 0)
                Sagitta = Radius;
            else
                Sagitta = Radius - Math.Sqrt(rad2);

        }

        /// <summary>
        /// Returns the centre expressed in a frame built from the plane normal, plus the start and
        /// finish angles shifted by the angle between world X and that frame's first axis.
        /// </summary>
        public Tuple<double[], double, double> GetArcCenterAndAnglesForDxf()
        {
            double[] Axis = new double[3];

            // The CAD coordinate system has Axis Y colinear with the Normal.
            // This calculation is to find the unknown Axis X parallel with the circle's plane.
            double MAX_ERROR = 1.0 / 64.0;
            double[] vB;
            QuaternionMath.Norm(CentrePoint.XYZ);
            // A normal close to world Z is crossed with Y instead of Z, because crossing nearly
            // parallel vectors gives a near-zero, unstable axis.
            if (Math.Abs(Normal[0]) < MAX_ERROR && Math.Abs(Normal[1]) < MAX_ERROR)
            {
                vB = QuaternionMath.Normalize(QuaternionMath.Cross(new double[] { 0.0, 1.0, 0.0 }, Normal));
            }
            else
            {
                vB = QuaternionMath.Normalize(QuaternionMath.Cross(new double[] { 0.0, 0.0, 1.0 }, Normal));
            }
            double[] vC = QuaternionMath.Normalize(QuaternionMath.Cross(Normal, vB));
            // The rows are vB, vC and Normal, so the product gives the centre's coordinates along
            // each of those axes.
            double[,] array = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                array[0, i] = vB[i];
                array[1, i] = vC[i];
                array[2, i] = Normal[i];
            }
            Axis = QuaternionMath.MultiplyMatrixVector(array, CentrePoint.XYZ);

            // offAngle is the rotation angle from world X to vB in degrees; both arc angles are
            // shifted back by it.
            double offAngle = QuaternionMath.GetAngle(QuaternionMath.RotationBetween(new double[] { 1, 0, 0 }, vB, true)) * 180 / Math.PI;
            
            double startAngle = ArcAngleStart - offAngle;
            double endAngle = ArcAngleFinish - offAngle;
            
            return new Tuple<double[], double, double>(Axis, startAngle, endAngle);
        }

        // Cost function: distance of each point from the circle whose centre lies on the bisector at parameter p[0].
        private static int BisectorCircleResiduals(double[] p, double[] fvec, IList<double>[] fjac, object userData)
        {
            System.Tuple<List<double[]>, double[], double[], int, CancellationToken> tuple = (Tuple<List<double[]>, double[], double[], int, CancellationToken>)userData;
            List<double[]> points = tuple.Item1;
            double[] focus = tuple.Item2;
            double[] normal = tuple.Item3;
            int n = tuple.Item4;
            // A requested cancellation throws here, so the solve ends through the exception rather
            // than through a return code.
            if (tuple.Item5.IsCancellationRequested)
            {
                tuple.Item5.ThrowIfCancellationRequested();
            }

            // {cx,cy} = F + normal * u[0]
            double[] c = new double[] { focus[0] + (normal[0] * p[0]), focus[1] + (normal[1] * p[0]) };

            double xx = points[0][0] - c[0];
            double yy = points[0][1] - c[1];
            double radius = Math.Sqrt(xx * xx + yy * yy);
            // Residual i belongs to point i + 1, so the first and last points, which fix the
            // radius, give no residual. Each residual is the absolute gap between a point's
            // distance to the centre and the radius.
            for (int i = 0; i < n; ++i)
            {
                double[] point1 = points[i + 1];
                double dx = point1[0] - c[0];
                double dy = point1[1] - c[1];
                fvec[i] = Math.Abs(Math.Sqrt(dx * dx + dy * dy) - radius);
            }

            // Returns 0 in every case; problems surface only as the cancellation exception.
            return 0;
        }

        /// <summary>
        /// Returns a point's signed angle around the centre in degrees, on the same -180 to 180
        /// scale as the arc angles: a point one radius above the centre gives 90. Dividing by a
        /// positive Radius does not change the angle.
        /// </summary>
        public double GetAngleFromPoint(double[] point)
        {
            double x = (point[0] - CentreX) / Radius;
            double y = (point[1] - CentreY) / Radius;
            double angle = Math.Atan2(y, x);
            return angle * 180 / Math.PI;
        }

        /// <summary>
        /// Projects a point radially onto the fitted circle by keeping its angle around the centre
        /// and replacing its distance with the radius.
        /// </summary>
        public double[] GetNearestArcPointFromPoint(double[] point)
        {
            double currentAngle = GetAngleFromPoint(point);
            return PointOnCircleFromAngle(new double[] { CentreX, CentreY, CentreZ }, Radius, currentAngle);
        }
    }
}
