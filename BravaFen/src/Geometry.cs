/*
 * Static geometry helpers over point lists and raw XYZ arrays: axis-aligned bounding boxes and
 * their centres, mean-centring, a least-squares plane normal, a shoelace area, and line and
 * segment intersections. The point-based helpers filter by BravodexPointType and read coordinates
 * through caller-supplied accessors or through the XYZ, WorkXYZ and ProjXYZ members.
 * FitPlaneNormal fits a plane through the origin, so its input has to be centred first, which is
 * the form CenterPoints and ComputeCentroidAndOffsets produce. The helpers share no state apart
 * from the tolerance constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    internal class Geometry
    {
        /// <summary>
        /// This is the smallest determinant FitPlaneNormal accepts when it picks an axis on its
        /// own. Below it, that 2x2 system is treated as singular.
        /// </summary>
        private static readonly double NON_ZERO_DOUBLE = 1e-8;

        /// <summary>
        /// Grows one box over seed, flight, arc and target points. A target is widened by
        /// TargetRadius on both sides of every axis. With flag_IncludeNormals the normal components
        /// are folded into the same min/max as the coordinates, so func_getNormal must then be
        /// non-null. If no point qualifies, min stays at double.MaxValue and max at
        /// double.MinValue, which gives a Range of negative infinity and a Centroid of 0.
        /// </summary>
        public static Utils.BoundingData ComputeBoundingBox(List<BravodexPoint> listPoints,
            Func<BravodexPoint, double[]> func_getPt, Func<BravodexPoint, double[]> func_getNormal = null,
            bool flag_IncludeNormals = false)
        {

            Utils.BoundingData box = new Utils.BoundingData();

            foreach (var curr in listPoints)
            {
                // Only seed, flight, arc and target points are included
                if (curr.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.Default &&
                    curr.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.FlightPoint &&
                    curr.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.ArcPoint &&
                    curr.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.TargetPoint)
                {
                    continue;
                }

                double[] pt = func_getPt(curr);
                double[] nml = null;
                if (func_getNormal != null)
                {
                    nml = func_getNormal(curr);
                }
                
                // Use the same index for X, Y and Z
                for (int index = 0; index < 3; index++)
                {
                    // Test to see if we should replace Min and Max for this direction (index)
                    if (curr.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.TargetPoint)
                    {
                        // A target at x 2 with radius 0.5 pushes the X bounds out to at least 1.5
                        // and 2.5.
                        if (pt[index] - curr.TargetRadius < box.MinMax[index, 0])
                        {
                            box.MinMax[index, 0] = pt[index] - curr.TargetRadius;
                        }
                        if (pt[index] + curr.TargetRadius > box.MinMax[index, 1])
                        {
                            box.MinMax[index, 1] = pt[index] + curr.TargetRadius;
                        }

                    }
                    else
                    {
                        if (pt[index] < box.MinMax[index, 0])
                        {
                            box.MinMax[index, 0] = pt[index];
                        }
                        if (pt[index] > box.MinMax[index, 1])
                        {
                            box.MinMax[index, 1] = pt[index];
                        }
                    }

                    if (flag_IncludeNormals)
                    {
                        if (nml[index] < box.MinMax[index, 0])
                        {
                            box.MinMax[index, 0] = nml[index];
                        }
                        if (nml[index] > box.MinMax[index, 1])
                        {
                            box.MinMax[index, 1] = nml[index];
                        }
                    }
                }
            }


            // Use the same index for X, Y and Z
            for (int i = 0; i < 3; i++)
            {
                // Range and Centroid are computed only after every point has been seen, from the
                // final bounds.
                box.Range[i] = box.MinMax[i, 1] - box.MinMax[i, 0];
                box.Centroid[i] = (box.MinMax[i, 0] + box.MinMax[i, 1]) / 2.0;

            }

            return box;
        }

        /// <summary>
        /// Centre of the bounding box of the seed and flight points only
        /// </summary>
        public static double[] ComputeFlightPointCenter(List<BravodexPoint> listPoints,
            Func<BravodexPoint, double[]> func_getPt, Func<BravodexPoint, double[]> func_getNormal = null,
            bool flag_IncludeNormals = false)
        {
            // Uses the same min/max scan as ComputeBoundingBox, but only over Default and
            // FlightPoint types and with no target radius. The result is the midpoint of the box,
            // not the mean, and it is 0 on each axis when no point qualifies.
            double[,] minMax = new double[3, 2] {{double.MaxValue, double.MinValue},
                                           {double.MaxValue, double.MinValue},
                                           {double.MaxValue, double.MinValue} };

            foreach (var curr in listPoints)
            {
                if (curr.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.Default &&
                    curr.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.FlightPoint)
                {
                    continue;
                }

                double[] pt = func_getPt(curr);
                double[] nml = null;
                if (func_getNormal != null)
                {
                    nml = func_getNormal(curr);
                }

                for (int index = 0; index < 3; index++)
                {
                    if (pt[index] < minMax[index, 0])
                    {
                        minMax[index, 0] = pt[index];
                    }
                    if (pt[index] > minMax[index, 1])
                    {
                        minMax[index, 1] = pt[index];
                    }

                    if (flag_IncludeNormals)
                    {
                        if (nml[index] < minMax[index, 0])
                        {
                            minMax[index, 0] = nml[index];
                        }
                        if (nml[index] > minMax[index, 1])
                        {
                            minMax[index, 1] = nml[index];
                        }
                    }
                }
            }

            double[] centroid = new double[3];
            for (int i = 0; i < 3; i++)
            {
                centroid[i] = (minMax[i, 0] + minMax[i, 1]) / 2.0;
            }
            return centroid;
        }

        /// <summary>
        /// Centre of the bounding box of a list of XYZ arrays
        /// </summary>
        internal static double[] ComputeArrayCenter(List<double[]> points)
        {
            // Returns the midpoint of the box, not the mean: for X values 0, 2 and 10 the centre
            // is 5, while the mean is 4. Each array needs at least three elements.
            double[,] minMax = new double[3, 2] {{double.MaxValue, double.MinValue},
                                           {double.MaxValue, double.MinValue},
                                           {double.MaxValue, double.MinValue} };

            foreach (var pt in points)
            {
                for (int index = 0; index < 3; index++)
                {
                    if (pt[index] < minMax[index, 0])
                    {
                        minMax[index, 0] = pt[index];
                    }
                    if (pt[index] > minMax[index, 1])
                    {
                        minMax[index, 1] = pt[index];
                    }
                }
            }

            double[] centroid = new double[3];
            for (int i = 0; i < 3; i++)
            {
                centroid[i] = (minMax[i, 0] + minMax[i, 1]) / 2.0;
            }
            return centroid;
        }

        /// <summary>
        /// Returns copies of the points centred on their mean, together with that mean
        /// </summary>
        public static Tuple<List<BravodexPoint>, double[]> CenterPoints(List<BravodexPoint> points)
        {
            // Null or empty input returns null rather than an empty tuple, so callers must check
            // for it.
            if (points == null || points.Count == 0)
            {
                return null;
            }

            List<BravodexPoint> centred = new List<BravodexPoint>();
            double[] mean = new double[3];
            foreach (var mp in points)
            {
                for (int i = 0; i < 3; i++)
                {
                    mean[i] += mp.XYZ[i];
                }
            }
            for (int i = 0; i < 3; i++)
            {
                // The mean is taken over all points regardless of type, unlike
                // ComputeCentroidAndOffsets.
                mean[i] /= points.Count;
            }

            foreach (var mp in points)
            {
                double[] xyz = QuaternionMath.SubtractVectors(mp.XYZ, mean);
                // Each copy carries only the offset coordinates, the type and the ID.
                centred.Add(new BravodexPoint(xyz, mp.BravodexPointType, mp.ID));
            }
            return new Tuple<List<BravodexPoint>, double[]>(centred, mean);
        }

        /// <summary>
        /// Mean of the seed and flight points; every point gets its offset from it as WorkXYZ
        /// </summary>
        public static double[] ComputeCentroidAndOffsets(List<BravodexPoint> points)
        {
            // Null or empty input returns null.
            if (points == null || points.Count == 0)
            {
                return null;
            }

            double[] centroid = new double[3];
            int count = 0;
            // Only Default and FlightPoint points contribute to the mean.
            foreach (var mp in points)
            {
                if (mp.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default ||
                    mp.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        centroid[i] += mp.XYZ[i];
                    }
                    count++;
                }
            }
            for (int i = 0; i < 3; i++)
            {
                centroid[i] /= count;
            }

            // Every point, including arc and target points, has its WorkXYZ overwritten with its
            // offset from that mean, so this method changes the points in the caller's list.
            foreach (var mp in points)
            {
                mp.WorkXYZ = QuaternionMath.SubtractVectors(mp.XYZ, centroid);
            }
            return centroid;
        }

        /// <summary>
        /// Least squares plane normal through the points; axis (1, 2 or 3) forces the component set to 1
        /// </summary>
        public static double[] FitPlaneNormal(List<double[]> points, int axis = -1)
        {
            // The second-moment sums are taken about the origin, so the fitted plane passes
            // through the origin and the points need centring beforehand. Fixing one normal
            // component to 1 leaves a 2x2 least-squares system in the other two; detX, detY and
            // detZ are the determinants of those systems.
            double sumXX = 0;
            double sumYY = 0;
            double sumZZ = 0;
            double sumXY = 0;
            double sumYZ = 0;
            double sumXZ = 0;
            double[] normal;

            foreach (var pt in points)
            {
                sumXX += pt[0] * pt[0];
                sumYY += pt[1] * pt[1];
                sumZZ += pt[2] * pt[2];
                sumXY += pt[0] * pt[1];
                sumYZ += pt[1] * pt[2];
                sumXZ += pt[0] * pt[2];
            }

            double detX = sumYY * sumZZ - sumYZ * sumYZ;
            double detY = sumXX * sumZZ - sumXZ * sumXZ;
            double detZ = sumXX * sumYY - sumXY * sumXY;

            // With no forced axis, the component whose determinant is largest and at least
            // NON_ZERO_DOUBLE is fixed to 1; axis 1, 2 or 3 forces X, Y or Z. Example: points
            // (±1,0,0) and (0,±1,0) give sumXX = sumYY = 2 and all other sums 0. That makes detX =
            // detY = 0 and detZ = 4, so the normal is (0, 0, 1). The result is not normalised to
            // unit length.
            if ((detX >= detY && detX >= detZ && detX >= NON_ZERO_DOUBLE && axis != 2 && axis != 3) || axis == 1)
            {
                normal = new double[] { 1, -(sumXY * sumZZ - sumXZ * sumYZ) / detX, -(sumXZ * sumYY - sumXY * sumYZ) / detX };
            }
            else if ((detY >= detZ && detY >= detX && detY >= NON_ZERO_DOUBLE && axis != 3) || axis == 2)
            {
                normal = new double[] { -(sumXY * sumZZ - sumYZ * sumXZ) / detY, 1, -(sumXX * sumYZ - sumXZ * sumXY) / detY };
            }
            else if ((detZ >= detX && detZ >= detY && detZ >= NON_ZERO_DOUBLE) || axis == 3)
            {
                normal = new double[] { (sumYZ * sumXY - sumXZ * sumYY) / detZ, (sumXY * sumXZ - sumXX * sumYZ) / detZ, 1 };
            }
            else
            {
                // Null is returned when every determinant is below the tolerance and no axis is
                // forced, for example when all the points lie on one line through the origin.
                normal = null;
            }
            return normal;
        }

        /// <summary>
        /// Shoelace area of the projected points, plus twice the given margin
        /// </summary>
        internal static double ComputePolygonArea(List<BravodexPoint> points, double margin)
        {
            // Needs at least one point. The loop adds the trapezoid terms for consecutive pairs,
            // and the following line closes the polygon from the last point back to the first; Abs
            // makes the winding direction irrelevant. The unit square (0,0),(1,0),(1,1),(0,1) sums
            // to 2, giving an area of 1 before the margin. The margin is added as a flat 2 ×
            // margin.
            double area = 0;
            for (int i = 0; i < points.Count - 1; i++)
            {
                area += (points[i + 1].ProjXYZ[0] + points[i].ProjXYZ[0]) * (points[i + 1].ProjXYZ[1] - points[i].ProjXYZ[1]);
            }
            int last = points.Count - 1;
            area += (points[0].ProjXYZ[0] + points[last].ProjXYZ[0]) * (points[0].ProjXYZ[1] - points[last].ProjXYZ[1]);
            area = Math.Abs(area / 2.0);
            area += 2.0 * margin;
            return area;
        }

        /// <summary>
        /// Intersection on the XY plane of segment p1-p2 with segment q1-q2, or null
        /// </summary>
        internal static double[] IntersectSegments(double[] p1, double[] p2, double[] q1, double[] q2)
        {
            double[] result = null;
            // Solves p1 + t(p2−p1) = q1 + u(q2−q1) in X and Y only. When |denom| is below 1e-6 the
            // segments are parallel or degenerate, and the result is null.
            double denom = (p2[0] - p1[0]) * (q1[1] - q2[1]) - (p2[1] - p1[1]) * (q1[0] - q2[0]);
            if (!(Math.Abs(denom) < 1e-6))
            {
                double t = ((q1[0] - q2[0]) * (p1[1] - q1[1]) - (q1[1] - q2[1]) * (p1[0] - q1[0])) / denom;
                double u = ((p1[0] - q1[0]) * (p2[1] - p1[1]) - (p1[1] - q1[1]) * (p2[0] - p1[0])) / denom;
                // Both parameters must lie strictly inside (0, 1), so segments that meet only at
                // an endpoint do not count. The point is built from the q segment and has two
                // elements.
                if (t > 0 && t < 1 && u > 0 && u < 1)
                {
                    result = new double[] { q1[0] + (q2[0] - q1[0]) * u, q1[1] + (q2[1] - q1[1]) * u };
                }
            }
            return result;
        }

        /// <summary>
        /// Intersection on the XY plane of the ray from origin along dir with the line through point along lineDir, or null
        /// </summary>
        internal static double[] IntersectRayLine(double[] origin, double[] dir, double[] point, double[] lineDir)
        {
            double[] result = null;
            // Any Z components are ignored. Only an exactly zero denominator, meaning parallel
            // directions, gives null. t is not limited in sign, so the result can lie behind
            // origin along dir; its Z is always 0.
            double denom = -lineDir[0] * dir[1] + dir[0] * lineDir[1];
            if (denom != 0)
            {
                double t = (lineDir[0] * (origin[1] - point[1]) - lineDir[1] * (origin[0] - point[0])) / denom;
                result = new double[] { origin[0] + t * dir[0], origin[1] + t * dir[1], 0 };
            }
            return result;
        }

        /// <summary>
        /// Moves origin along dir until it meets the line through point along lineDir, or null
        /// </summary>
        public static double[] ProjectAlongDirection(double[] origin, double[] dir, double[] point, double[] lineDir)
        {
            double[] result = null;
            // Works in 3D. For origin + s·dir to lie on the line, lineDir × (origin + s·dir −
            // point) must be zero, so |s| is |lineDir × diff| / |lineDir × dir| and its sign comes
            // from the dot product of the two cross products. Example: origin (0,0,0), dir
            // (1,0,0), point (3,5,0) and lineDir (0,1,0) give cross products (0,0,−3) and
            // (0,0,−1), a scale of 3 and the result (3,0,0).
            double[] diff = QuaternionMath.SubtractVectors(point, origin);
            double[] crossDiff = QuaternionMath.Cross(lineDir, diff);
            double[] crossDir = QuaternionMath.Cross(lineDir, dir);
            double magDiff = QuaternionMath.Norm(crossDiff);
            double magDir = QuaternionMath.Norm(crossDir);
            // If dir is nearly parallel to lineDir, so that their cross product has length at most
            // 1e-6, the result is null.
            if (magDiff >= 0 && magDir > 1e-6)
            {
                double dot = QuaternionMath.Dot(crossDiff, crossDir);
                double scale = magDiff / magDir;
                result = new double[3];
                for (int i = 0; i < 3; i++)
                {
                    result[i] = origin[i] + Math.Sign(dot) * scale * dir[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Distance from point to the line through lineStart and lineEnd
        /// </summary>
        public static double DistanceToLine(double[] lineStart, double[] lineEnd, double[] point)
        {
            // Measures distance to the infinite line, not to the segment. t is the parameter of
            // the foot of the perpendicular, and diff + t·dir is the vector from point to that
            // foot. The line (0,0,0)–(2,0,0) and the point (1,3,0) give t = 0.5 and a distance of
            // 3.
            double[] diff = QuaternionMath.SubtractVectors(lineStart, point);
            double[] dir = QuaternionMath.SubtractVectors(lineEnd, lineStart);
            double lenSq = Math.Pow(QuaternionMath.Norm(dir), 2);
            double t = -QuaternionMath.Dot(diff, dir) / lenSq;
            return Math.Sqrt(Math.Pow(diff[0] + dir[0] * t, 2) + Math.Pow(diff[1] + dir[1] * t, 2) + Math.Pow(diff[2] + dir[2] * t, 2));
        }

    }
}
