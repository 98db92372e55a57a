/*
 * Holds the eight corners of a box one unit square wide and 0.3 high, and reshapes them in place.
 * Both transform methods move the corners so their center is at the origin, rotate each corner
 * through QuaternionMath.RotateVector, then shift all corners so corner 0 sits at the origin.
 * SwapAxesFlipZ instead rewrites each corner directly. Every loop assumes PointsXYZ holds exactly
 * eight entries.
 */
using System;
using System.Collections.Generic;

namespace BravaFen
{
    public class BravodexModulePoints
    {
        public List<double[]> PointsXYZ;
        public List<double[]> Points2D;

        /// <summary>
        /// Corners 0, 5, 6 and 7 lie at z = 0, and corners 1 to 4 lie at z = 0.3; Points2D starts
        /// empty.
        /// </summary>
        internal BravodexModulePoints()
        {
            PointsXYZ = new List<double[]>();
            PointsXYZ.Add(new double[] { 0, 0, 0 });
            PointsXYZ.Add(new double[] { 0, 0, 0.3 });
            PointsXYZ.Add(new double[] { 1, 0, 0.3 });
            PointsXYZ.Add(new double[] { 1, -1, 0.3 });
            PointsXYZ.Add(new double[] { 0, -1, 0.3 });
            PointsXYZ.Add(new double[] { 1, 0, 0 });
            PointsXYZ.Add(new double[] { 1, -1, 0 });
            PointsXYZ.Add(new double[] { 0, -1, 0 });
            Points2D = new List<double[]>();

        }

        internal void TransformPoints(double[] r, Boolean t = false)
        {
            double[] center = Geometry.ComputeArrayCenter(PointsXYZ);
            for (int x = 0; x < 8; x++)
            {
                double[] c = QuaternionMath.SubtractVectors(PointsXYZ[x], center);

                c = QuaternionMath.RotateVector(c, r, t);
                PointsXYZ[x] = c;
            }

            // Corner 0 is read after the rotation, so subtracting it leaves corner 0 at {0, 0, 0}
            // and places every other corner relative to it.
            double[] c_p = PointsXYZ[0];
            for (int x = 0; x < 8; x++)
            {
                double[] c = QuaternionMath.SubtractVectors(PointsXYZ[x], c_p);
                PointsXYZ[x] = c;
            }
        }
        /// <summary>
        /// Turns (x, y, z) into (y, x, -z), so (1, 0, 0.3) becomes (0, 1, -0.3); this is a half
        /// turn about the line x = y in the z = 0 plane.
        /// </summary>
        internal void SwapAxesFlipZ()
        {
            for (int x = 0; x < 8; x++)
            {
                double[] c = PointsXYZ[x];

                PointsXYZ[x] = new double[] { c[1], c[0], -c[2] };
            }
        }


        internal static double[] PlaneZ = new double[] { 0, 0, 1, 0 };
        /// <summary>
        /// Each corner is rotated by r1 with the flag set, then by r2, then by PlaneZ, and each
        /// step acts on the result of the one before.
        /// </summary>
        internal void TransformByTwoVectors(double[] r1, double[] r2)
        {
            double[] center = Geometry.ComputeArrayCenter(PointsXYZ);
            for (int x = 0; x < 8; x++)
            {

                double[] c = QuaternionMath.SubtractVectors(PointsXYZ[x], center);
                c = QuaternionMath.RotateVector(c, r1, true);
                c = QuaternionMath.RotateVector(c, r2, false);
                c = QuaternionMath.RotateVector(c, PlaneZ, false);
                PointsXYZ[x] = c;
            }
            double[] c_p = PointsXYZ[0];
            for (int x = 0; x < 8; x++)
            {
                double[] c = QuaternionMath.SubtractVectors(PointsXYZ[x], c_p);
                PointsXYZ[x] = c;
            }
        }

    }
}
