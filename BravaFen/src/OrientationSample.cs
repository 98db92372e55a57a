/*
 * Holds one three-axis orientation sample with its working vectors and four quaternions, and
 * writes them as a CSV row. SetFrom loads a reading and can calibrate it through ApplyCalibration.
 * SubtractBias and ApplyCorrections then refine Current into Corrected, and UpdateStationary keeps
 * the strongest classification reported. Interpolate builds a time-blended sample from two
 * neighbours. ResetState remaps Previous and starts a fresh cycle.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.Numerics;

using FftSharp;
using Newtonsoft.Json;
using BravaFen.Utils;

namespace BravaFen
{
    /// <summary>   A measure state. </summary>
    internal class OrientationSample
    {
        internal double[] Current = new double[3];
        internal double[] Previous = new double[3];
        internal double[] Raw = new double[3];
        internal double[] Velocity = new double[3];
        internal double[] Corrected = new double[3];
        internal double[] Spare = new double[3];

        internal bool Inverted = false;
        internal StationaryEnum StationaryState;
        internal StationaryEnum PrevStationaryState;
        internal bool IsValid = true;

        internal double[] Quat = new double[]{ 1.0, 0.0, 0.0, 0.0};
        internal double[] PrevQuat = new double[]{ 1.0, 0.0, 0.0, 0.0 };
        internal double[] BaseQuat = new double[] { 1.0, 0.0, 0.0, 0.0 };

        internal double[] TargetQuat = new double[] { 1.0, 0.0, 0.0, 0.0 };

        internal double[] Accum = new double[3];
        internal double[] Delta = new double[3];
        internal double[] Gain = new double[3];
        internal double[] Error = new double[3];
        /// <summary>   The timestamp of the raw sample. </summary>
        internal double Timestamp=0;
        internal double SampleInterval=0;

        internal void ResetState()
        {
            // Swaps X and Y of Previous and negates its Z, then copies the result into Current:
            // Previous (1, 2, 3) gives Current (2, 1, -3). Raw, Inverted and Timestamp are left
            // unchanged.
            double tmp = this.Previous[0];
            this.Previous[0] = this.Previous[1];
            this.Previous[1] = tmp;
            this.Previous[2] = -this.Previous[2];

            for (int i = 0; i < 3; i++)
            {
                this.Current[i] = this.Previous[i];
                this.Velocity[i]=0;
                this.Corrected[i]=0;

                this.Accum[i] = 0;
                this.Delta[i] = 0;
                this.Gain[i] = 0;
                this.Error[i] = 0;

                // Together with the lines below, this restores only Quat to (1, 0, 0, 0);
                // PrevQuat, BaseQuat and TargetQuat end with all four elements zero.
                this.Quat[i+1] = 0;
                this.PrevQuat[i+1] = 0;
                this.BaseQuat[i+1] = 0;
                this.TargetQuat[i+1] = 0;
            }
            this.StationaryState = StationaryEnum.NA;
            this.PrevStationaryState = StationaryEnum.NA;

            this.IsValid = true;

            this.Quat[0] = 1;
            this.PrevQuat[0] = 0;
            this.BaseQuat[0] = 0;
            this.TargetQuat[0] = 0;

        }

        /// <summary>
        /// With c true the axes are remapped (a = (1, 2, 3) becomes (2, 1, -3)) into a new array,
        /// so the caller's array is not changed. With b true, Current and Previous take the
        /// calibrated values and Raw keeps the uncalibrated ones; with b false, d is ignored, Raw
        /// is zeroed and Inverted is set.
        /// </summary>
        internal void SetFrom(double[] a, bool b = true, bool c = false, double[] d =null )
        {
            double[] myZeroed;
            if(c)
            {
                myZeroed = new double[3];
                myZeroed[0] = a[1];
                myZeroed[1] = a[0];
                myZeroed[2] = -a[2];
            }
            else
            {
                myZeroed = a;
            }

            if (b)
            {
                double[] temp = ApplyCalibration(myZeroed, d);

                for (int i = 0; i < 3; i++)
                {
                    this.Current[i] = temp[i];
                    this.Previous[i] = temp[i];
                    this.Raw[i] = myZeroed[i];
                }
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    this.Current[i] = myZeroed[i];
                    this.Previous[i] = myZeroed[i];
                    this.Raw[i] = 0;
                }
            }
            this.Inverted = !b;
        }

        /// <summary>
        /// With a null b, the input array itself is returned, not a copy. Otherwise b needs at
        /// least 12 elements: b[9..11] is subtracted and the row-major matrix in b[0..8] is
        /// applied. With the identity matrix and offset (1, 1, 1), (2, 3, 4) becomes (1, 2, 3).
        /// </summary>
        internal static double[] ApplyCalibration(double[] a, double[] b)
        {
            if (b == null)
            {
                return a;
            }
            else
            {
                double[] c = new double[3];
                double[] d = new double[3];

                for (int i = 0; i < 3; ++i)
                {
                    c[i] = a[i] - b[i + 9];
                }

                for (int i = 0; i < 3; ++i)
                {
                    int j = i * 3;
                    double v = 0.0;
                    for (int k = 0; k < 3; k++)
                    {
                        v += b[j + k] * c[k];
                    }
                    d[i] = v;
                }

                 return d;

            }
        }
        /// <summary>
        /// Only Current changes; Previous still holds the value from before the bias was removed.
        /// </summary>
        public void SubtractBias(double[] a)
        {
            for (int i = 0; i < 3; ++i)
            {
                this.Current[i] -= a[i];
            }
        }

        public void ApplyCorrections(Filter[] a)
        {
            for (int i = 0; i < 3; ++i)
            {
               this.Corrected[i]= a[i].Transform(this.Current[i]);
            }
        }

        /// <summary>
        /// Same ranking as the other UpdateStationary: Stationary over NearStationary over Moving
        /// over NA. PrevStationaryState is not touched here.
        /// </summary>
        internal void UpdateStationary(StationaryEnum a)
        {
            if (a== StationaryEnum.Stationary)
            {
                this.StationaryState = a;
                return;
            }
            else if (a== StationaryEnum.NearStationary)
            {
                if (this.StationaryState != StationaryEnum.Stationary)
                    this.StationaryState = a;
                return;
            }
            else if (a== StationaryEnum.Moving)
            {
                if (this.StationaryState == StationaryEnum.NA)
                    this.StationaryState = a;
            }
        }

        /// <summary>
        /// Interpolates Current linearly with c clamped to the two timestamps, so a at 0 with X =
        /// 2, b at 4 with X = 6, and c = 1 gives X = 3. The result has Previous equal to Current,
        /// Raw zeroed and Inverted set.
        /// </summary>
        public static OrientationSample Interpolate(OrientationSample a, OrientationSample b, double c)
        {
            double[] temp = new double[3];
            double firstCoeff,secondCoeff;
            if (c <= a.Timestamp)
            {
                firstCoeff = 1;
                secondCoeff = 0;
                c = a.Timestamp;
            }
            else if (c >= b.Timestamp)
            {
                firstCoeff = 0;
                secondCoeff = 1;
                c = b.Timestamp;
            }
            else
            {
                double f2 = (c - a.Timestamp) / (b.Timestamp - a.Timestamp);
                firstCoeff = 1.0 - f2;
                secondCoeff = f2;
            }

            for (int i = 0; i < 3; ++i)
            {
                temp[i] = firstCoeff * a.Current[i] + secondCoeff * b.Current[i];
            }

            OrientationSample result = new OrientationSample();
            result.SetFrom(temp, false, false,null );
            result.Timestamp = c;
            return result;
        }

        internal bool HasNaN()
        {
            if (double.IsNaN(this.Current[0]) || double.IsNaN(this.Current[1]) || double.IsNaN(this.Current[2]))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The column order follows the call order, with PrevStationaryState written before
        /// StationaryState, and every array uses an empty format string.
        /// </summary>
        internal void WriteCsv(ref StringBuilder a)
        {
            a.Append(this.Timestamp.ToString(CultureInfo.InvariantCulture)+",");
            a.Append(this.SampleInterval.ToString(CultureInfo.InvariantCulture)+",");
            ArrayFormatter.AppendFormatted(ref a, this.Current, "");
            a.Append(Inverted? "1," : "0,");
            ArrayFormatter.AppendFormatted(ref a, this.Corrected, "");
            a.Append(DeviceGeometryExtensions.GetStationaryText(this.PrevStationaryState));
            a.Append(DeviceGeometryExtensions.GetStationaryText(this.StationaryState));
            ArrayFormatter.AppendFormatted(ref a, this.Velocity, "");

            ArrayFormatter.AppendFormatted(ref a, this.Quat, "");
            ArrayFormatter.AppendFormatted(ref a, this.Accum, "");
            ArrayFormatter.AppendFormatted(ref a, this.PrevQuat, "");
            ArrayFormatter.AppendFormatted(ref a, this.Delta, "");
            ArrayFormatter.AppendFormatted(ref a, this.BaseQuat, "");
            ArrayFormatter.AppendFormatted(ref a, this.Gain, "");
            ArrayFormatter.AppendFormatted(ref a, this.Raw, "");
            ArrayFormatter.AppendFormatted(ref a, this.TargetQuat, "");
            ArrayFormatter.AppendFormatted(ref a, this.Error, "");
            a.Append(IsValid? "1," : "0,");

            ArrayFormatter.AppendFormatted(ref a, this.Previous, "");
            // Pads the row with 24 zero columns after Previous.
            for (int i = 0; i < 24; ++i)
            {
                a.Append("0,");
            }
            a.AppendLine();
        }
    }
}
