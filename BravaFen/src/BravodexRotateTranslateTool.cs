/*
 * Rotates all points of a result by a yaw angle about their flight-point centre and then shifts
 * them by a fixed offset. A tool is built directly or by ParseFromArgs, which reads the
 * comma-separated form that Describe writes. Calculate applies the tool through ApplyRotation.
 */
using System;
using System.Runtime.CompilerServices;

namespace BravaFen
{
    public class BravodexRotateTranslateTool : BravodexTool
    {
        private const int THE_SERIALISATION_ID = 1500;

        private const string STR_YAW = "8,";
        private const string STR_SPACE = ",";
        private double m_Yaw;
        private double[] m_translateXYZ;

        internal override int Limit()
        {
            return THE_SERIALISATION_ID;
        }

        internal override bool ModifiesPoints()
        {
            return true;
        }

        public BravodexRotateTranslateTool(double yaw, double[] translateXYZ)
        {
            m_Yaw = yaw;
            m_translateXYZ = new double[3];
            // A null or short array throws inside the loop and the exception is discarded, leaving
            // the remaining offsets at 0.
            try
            {
                for (int ix = 0; ix < 3; ix++)
                {
                    m_translateXYZ[ix] = translateXYZ[ix];
                }
            }
            catch (Exception)
            {
            }

        }

        internal override string Describe()
        {
            // Values are written with up to five decimals in invariant culture, so yaw 0.5 with
            // offset (1, 0, 2) becomes 8,0.5,1,0,2.
            return STR_YAW + m_Yaw.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture) + STR_SPACE + m_translateXYZ[0].ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture) + STR_SPACE + m_translateXYZ[1].ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture) + STR_SPACE + m_translateXYZ[2].ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static BravodexRotateTranslateTool ParseFromArgs(string[] splitParams)
        {
            double rotation = 0;
            double[] translateXYZ = new double[3];

            // Any other token count, or any token that fails to parse, leaves that value at 0.
            if (splitParams.Length == 5)
            {
                double.TryParse(splitParams[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out rotation);
                double.TryParse(splitParams[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out translateXYZ[0]);
                double.TryParse(splitParams[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out translateXYZ[1]);
                double.TryParse(splitParams[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out translateXYZ[2]);
            }
 
            return new BravodexRotateTranslateTool(rotation, translateXYZ);
        }

        public override void Calculate(BravodexResult result)
        {
            ApplyRotation(result, m_Yaw, m_translateXYZ);
        }

        internal static void ApplyRotation(BravodexResult result, double yaw, double[] translateXYZ)
        {
            // Any exception is discarded, so points already moved before it keep their new
            // positions.
            try
            {
                // A rotation by yaw radians about Z, as a quaternion with the scalar part first;
                // yaw 0 gives the identity, so only the offset applies.
                double[] rotQuat = new double[] { Math.Cos(yaw / 2), 0, 0, Math.Sin(yaw / 2) };

                double[] avgXYZ = Geometry.ComputeFlightPointCenter(result.Points, pnt => pnt.XYZ, null, false);
                double[] translateAvgToXYZ = QuaternionMath.AddVectors(avgXYZ, translateXYZ);

                foreach (BravodexPoint point in result.Points)
                {
                    // Each point is taken relative to the centre, turned, and placed back around
                    // the centre plus the offset. Orientations are turned by the same rotation.
                    double[] newpos = QuaternionMath.AddVectors(QuaternionMath.RotateVector(QuaternionMath.SubtractVectors(point.XYZ, avgXYZ), rotQuat, true), translateAvgToXYZ);
                    for (int ix = 0; ix < 3; ix++)
                    {
                        point.XYZ[ix] = newpos[ix];
                    }

                    if (point.Quat != null)
                    {
                        point.Quat = QuaternionMath.Multiply(rotQuat, point.Quat);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
