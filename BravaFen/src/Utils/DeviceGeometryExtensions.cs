/*
 * Provides geometry helpers for device measurements. GetCorrectedVectorBF and
 * AssignFrameCoordinates share one sequence. They rotate the zero-frame vector by the LF
 * quaternion, apply an optional dropper axis swap and an optional lever-arm correction for the
 * offset between IMU and measurement point, then rotate into the body frame with ImuBFCorrectQ.
 * AssignFrameCoordinates also writes a local-frame result onto the point. The other helpers label
 * stationary states, pick device dimensions, classify which axis a normalized vector lies along,
 * and measure the angle at a flight point between its nearest non-flight neighbours.
 */
using BravaFen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen.Utils
{
    internal static class DeviceGeometryExtensions
    {
        /// <summary>
        /// NA and any unlisted value keep the string-table default; only the three known states get
        /// literal text.
        /// </summary>
        public static string GetStationaryText(this StationaryEnum stationary)
        {
            string r = StringTable.Lookup(16258);
            switch (stationary)
            {
                case StationaryEnum.NA:
                    break;
                case StationaryEnum.Moving:
                    r = "Moving";
                    break;
                case StationaryEnum.NearStationary:
                    r = "Near Stationary";
                    break;
                case StationaryEnum.Stationary:
                    r = "Stationary";
                    break;
            }
            return r;
        }

        /// <summary>
        /// Returns a new array with x and y kept and z zeroed; the input needs at least two
        /// elements.
        /// </summary>
        public static double[] ToPlanarXY(this double[] v) { return new double[] { v[0], v[1], 0 }; }

        /// <summary>
        /// Returns the body-frame vector. With a lever arm present, the raw vector becomes raw + p
        /// - Q(p), where p is ImuToMeasPoint and Q is the rotation chosen below, before the
        /// ImuBFCorrectQ rotation. When Q leaves p unchanged the correction cancels, and raw is
        /// rotated as is.
        /// </summary>
        public static double[] GetCorrectedVectorBF(this DeviceModel dm, double[] XYZ_ZF, double[] XYZ_LF, double[] XYZ_GF, bool asDropper = false)
        {
            double[] XYZ_BF = null;

            double[] XYZ_Raw = QuaternionMath.RotateVector(XYZ_ZF, XYZ_LF, true);
            // Dropper mode conjugates both orientation quaternions, swaps x and y of the raw
            // vector and negates its z.
            if (asDropper)
            {
                XYZ_ZF = new double[] { XYZ_ZF[1], XYZ_ZF[0], -XYZ_ZF[2] };
                XYZ_LF = QuaternionMath.ConjugateSandwich(XYZ_LF);
                XYZ_GF = QuaternionMath.ConjugateSandwich(XYZ_GF);

                XYZ_Raw = new double[] { XYZ_Raw[1], XYZ_Raw[0], -XYZ_Raw[2] };
            }

            // Offsets with norm up to 0.001 count as absent, so the direct rotation at the end is
            // used.
            if (dm.ImuToMeasPoint != null && QuaternionMath.Norm(dm.ImuToMeasPoint) > 0.001)
            {
                double[] PosVec = new double[] { dm.ImuToMeasPoint[0], dm.ImuToMeasPoint[1], dm.ImuToMeasPoint[2] };
                // ImuBFCorrectQ must hold at least four components here.
                double[] ImuQv = new double[] { dm.ImuBFCorrectQ[0], dm.ImuBFCorrectQ[1], dm.ImuBFCorrectQ[2], dm.ImuBFCorrectQ[3] };

                double[] Vt1 = QuaternionMath.RotateVector(PosVec, XYZ_LF, false);
                // Compares the directions of p after rotation by GF and by LF; the thresholds keep
                // Divide away from nearly equal or nearly opposite directions.
                double qdot = QuaternionMath.Dot(QuaternionMath.Normalize(QuaternionMath.RotateVector(PosVec, XYZ_GF, false)), QuaternionMath.Normalize(Vt1));
                double[] QfromIMU;
                if (qdot > 0.9999)
                {
                    QfromIMU = new double[] { 1, 0, 0, 0 };
                }
                else if (qdot < -0.9999)
                {
                    QfromIMU = new double[] { 0, 0, 0, 1 };
                }
                else
                {
                    QfromIMU = QuaternionMath.Divide(XYZ_LF, XYZ_GF);
                }

                double[] XYZ_IMU_MP180 = PosVec;
                double[] Vt2 = QuaternionMath.RotateVector(XYZ_IMU_MP180, QfromIMU, false);
                double[] RawCorrect = new double[3];
                for (int i = 0; i < 3; ++i)
                {
                    RawCorrect[i] = XYZ_Raw[i] + XYZ_IMU_MP180[i] - Vt2[i];
                }

                XYZ_BF = QuaternionMath.RotateVector(RawCorrect, ImuQv, false);
            }

            // Reached only when no lever-arm correction was applied.
            if (XYZ_BF == null)
            {
                XYZ_BF = QuaternionMath.RotateVector(XYZ_Raw, dm.ImuBFCorrectQ, false);
            }
            return XYZ_BF;
        }

        /// <summary>
        /// Writes XYZ_BF and XYZ_LF onto the point. It uses the same raw vector, dropper handling
        /// and lever-arm correction as GetCorrectedVectorBF, except that the dropper branch leaves
        /// XYZ_ZF alone, which is not read after the raw rotation.
        /// </summary>
        public static void AssignFrameCoordinates(this DeviceModel dm, BravodexInternalPoint ip, double[] XYZ_ZF, double[] XYZ_LF, double[] XYZ_GF, bool asDropper = false)
        {
            bool useImuBF = true;

            // XYZ_Raw => Raw is measurment from the device measurement point to the surface being measured.
            double[] XYZ_Raw = QuaternionMath.RotateVector(XYZ_ZF, XYZ_LF, true);
            if (asDropper)
            {
                XYZ_LF = QuaternionMath.ConjugateSandwich(XYZ_LF);
                XYZ_GF = QuaternionMath.ConjugateSandwich(XYZ_GF);

                XYZ_Raw = new double[] { XYZ_Raw[1], XYZ_Raw[0], -XYZ_Raw[2] };
            }

            if (dm.ImuToMeasPoint != null && QuaternionMath.Norm(dm.ImuToMeasPoint) > 0.001)
            {
                double[] PosVec = new double[] { dm.ImuToMeasPoint[0], dm.ImuToMeasPoint[1], dm.ImuToMeasPoint[2] };
                double[] ImuQv = new double[] { dm.ImuBFCorrectQ[0], dm.ImuBFCorrectQ[1], dm.ImuBFCorrectQ[2], dm.ImuBFCorrectQ[3] };

                double[] Vt1 = QuaternionMath.RotateVector(PosVec, XYZ_LF, false);
                double qdot = QuaternionMath.Dot(QuaternionMath.Normalize(QuaternionMath.RotateVector(PosVec, XYZ_GF, false)), QuaternionMath.Normalize(Vt1));
                double[] QfromIMU;
                if (qdot > 0.9999)
                {
                    QfromIMU = new double[] { 1, 0, 0, 0 };
                }
                else if (qdot < -0.9999)
                {
                    QfromIMU = new double[] { 0, 0, 0, 1 }; // rotate 180 o about Z axis in LF
                }
                else
                {
                    QfromIMU = QuaternionMath.Divide(XYZ_LF, XYZ_GF);
                }

                // Transform the measurement point & Raw by Q
                double[] XYZ_IMU_MP180 = PosVec;
                double[] Vt2 = QuaternionMath.RotateVector(XYZ_IMU_MP180, QfromIMU, false);

                double[] RawCorrect = new double[3];
                for (int i = 0; i < 3; ++i)
                {
                    RawCorrect[i] = XYZ_Raw[i] + XYZ_IMU_MP180[i] - Vt2[i];
                }

                // Device frame is:     Y left, X backwards, Z up
                // Surveying frame is:  X right, Y forwards, Z up
                ip.XYZ_BF = QuaternionMath.RotateVector(RawCorrect, ImuQv, false);

                // The local-frame result rotates the corrected raw vector by LF, then by the fixed
                // quaternion {0, 0, 1, 0}.
                double[] RawinLF = QuaternionMath.RotateVector(RawCorrect, XYZ_LF, false);
                ip.XYZ_LF = QuaternionMath.RotateVector(RawinLF, new double[] { 0, 0, 1, 0 }, false);
                // Device frame is:     Y left, X backwards, Z up
                // Surveying frame is:  X right, Y forwards, Z up
                useImuBF = false;
            }

            // True only when the lever-arm branch was skipped, so the point's frames are written
            // exactly once.
            if (useImuBF)
            {
                ip.XYZ_BF = QuaternionMath.RotateVector(XYZ_Raw, dm.ImuBFCorrectQ, false);

                // Device frame is:     Y left, X backwards, Z up
                // Surveying frame is:  X right, Y forwards, Z up
                double[] RawinLF = QuaternionMath.RotateVector(XYZ_Raw, XYZ_LF, false);
                ip.XYZ_LF = QuaternionMath.RotateVector(RawinLF, new double[] { 0, 0, 1, 0 }, false);
            }
        }

        /// <summary>
        /// Returns Length when flag3A is true, else Width; GetWidthOrLength returns the other one
        /// for the same flag.
        /// </summary>
        public static double GetLengthOrWidth(this DeviceModel dm, bool flag3A)
        {
            if (flag3A == true)
            {
                return dm.Length;
            }
            else
            {
                return dm.Width;
            }
        }

        public static double GetWidthOrLength(this DeviceModel dm, bool flag3A)
        {
            if (flag3A == true)
            {
                return dm.Width;
            }
            else
            {
                return dm.Length;
            }
        }

        /// <summary>
        /// The flag is ignored; depth is the same either way.
        /// </summary>
        public static double GetDepth(this DeviceModel dm, bool flag3A)
        {
            return dm.Depth;
        }

        /// <summary>
        /// Normalizes XYZ_RawPreHS and returns 1 to 6 for +x, -x, +y, -y, +z or -z. A code applies
        /// when that signed component exceeds accMag and both other components stay below lim in
        /// magnitude; otherwise it returns 0. Example: (0.99, 0.05, 0.1) normalizes to about
        /// (0.994, 0.050, 0.100), so accMag 0.9 and lim 0.2 give 1.
        /// </summary>
        public static int ClassifyFace(this BravodexInternalPoint ip, double lim, double accMag)
        {
            double[] XYZ_RawPreHS = QuaternionMath.Normalize(ip.XYZ_RawPreHS);

            double x = XYZ_RawPreHS[0];
            double y = XYZ_RawPreHS[1];
            double z = XYZ_RawPreHS[2];

            int z_flatx = 0;
            if ((x > accMag) && (Math.Abs(y) < lim) && (Math.Abs(z) < lim))
            {
                z_flatx = 1;
            }
            else if ((x < -accMag) && (Math.Abs(y) < lim) && (Math.Abs(z) < lim))
            {
                z_flatx = 2;
            }
            else if ((y > accMag) && (Math.Abs(x) < lim) && (Math.Abs(z) < lim))
            {
                z_flatx = 3;
            }
            else if ((y < -accMag) && (Math.Abs(x) < lim) && (Math.Abs(z) < lim))
            {
                z_flatx = 4;
            }
            else if ((z > accMag) && (Math.Abs(x) < lim) && (Math.Abs(y) < lim))
            {
                z_flatx = 5;
            }
            else if ((z < -accMag) && (Math.Abs(x) < lim) && (Math.Abs(y) < lim))
            {
                z_flatx = 6;
            }

            return z_flatx;
        }

        /// <summary>
        /// Measures the angle in degrees at ips[Idx] between vectors from its nearest non-flight
        /// neighbours on each side. Reading ips[Idx] happens outside the try, so a bad Idx throws
        /// to the caller. Any failure inside, such as having no non-flight neighbour on one side,
        /// returns NaN.
        /// </summary>
        public static double GetFlightPointAngle(this List<BravodexInternalPoint> ips, int Idx, bool flag2A = true)
        {
            double[] XYZ_LFqm = ips[Idx].XYZ_LF;
            int nIdx = Idx - 1;
            int pIdx = Idx + 1;
            double Slope180 = Double.NaN;
            try
            {
                // Skips consecutive flight points backwards; if all earlier points are flight
                // points nIdx becomes -1, and indexing it throws into the catch.
                while (nIdx >= 0 && ips[nIdx].IsFlightPoint)
                {
                    --nIdx;
                }
                while (pIdx < ips.Count && ips[pIdx].IsFlightPoint)
                {
                    ++pIdx;
                };

                double[] QM = ips[nIdx].XYZ_LF;
                double[] QP = ips[pIdx].XYZ_LF;
                double[] vc1 = QuaternionMath.SubtractVectors(XYZ_LFqm, QM);
                double[] vc2 = QuaternionMath.SubtractVectors(XYZ_LFqm, QP);

                // With flag2A the z components are cleared, so only the horizontal angle is
                // measured.
                if (flag2A)
                {
                    vc1[2] = 0;
                    vc2[2] = 0;
                }

                double[] vct = QuaternionMath.RotationBetween(vc1, vc2, true);

                // Turns the first component of the rotation into degrees as 2·acos: a value of 0.5
                // gives 2 × 60 = 120 degrees.
                Slope180 = 2.0 * Math.Acos(vct[0]) * 180 / Math.PI;
            }
            catch (Exception)
            {
            }
            return Slope180;
        }
    }
}
