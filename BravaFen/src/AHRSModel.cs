/*
 * Holds one three-axis inertial reading with its derived state and writes it as one CSV row.
 * SetFrom loads a reading. ApplyTransform maps Raw through a matrix and offset into Current,
 * ApplyCorrections filters Current into Corrected, and IsNear checks Corrected against a
 * reference. UpdateStationary and the flag fields record the sample's classification. Each sample
 * owns its own AxisBuffers, and one static AxisBuffers is shared by every sample. After Release
 * nulls the arrays, no other call on that sample can be made.
 */
using System;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using BravaFen.Utils;

namespace BravaFen
{
    /// <summary>   Class to keep the state of calculated IMU values. </summary>
    internal class AxisBuffers
    {
        public AxisBuffers()
        {
        }

        /// <summary>
        /// Nulls every array except Residual, so after this call AppendResidual still has data
        /// while AppendBuffers is handed null arrays.
        /// </summary>
        internal void ClearBuffers()
        {
            Quaternion = null;
            Gravity = null;
            Rotation = null;
            Offset = null;
            Scale = null;
            Bias = null;
            Correction = null;
        }

        /// <summary>
        /// Writes six arrays in this fixed order with round-trip G17 formatting; Rotation, being
        /// two-dimensional, is never written.
        /// </summary>
        internal void AppendBuffers(ref StringBuilder a)
        {
            ArrayFormatter.AppendFormatted(ref a, this.Quaternion, "G17");
            ArrayFormatter.AppendFormatted(ref a, this.Gravity, "G17");
            ArrayFormatter.AppendFormatted(ref a, this.Offset, "G17");
            ArrayFormatter.AppendFormatted(ref a, this.Scale, "G17");
            ArrayFormatter.AppendFormatted(ref a, this.Bias, "G17");
            ArrayFormatter.AppendFormatted(ref a, this.Correction, "G17");
        }

        internal void AppendResidual(ref StringBuilder a)
        {
            ArrayFormatter.AppendFormatted(ref a, this.Residual, "");
        }

        /// <summary>   The quaternion. </summary>
        internal double[] Quaternion = new double[]{ double.NaN, double.NaN, double.NaN, double.NaN };
        internal double[] Gravity = new double[3];
        internal double[,] Rotation = new double[3,3];
        internal double[] Offset = new double[3];
        internal double[] Scale = new double[3];
        internal double[] Bias = new double[3];
        internal double[] Correction = new double[4];
        internal double[] Residual = new double[3];
    }
    /// <summary>   Container for IMU data. </summary>
    internal class MotionSample
    {
        /// <summary>   Default constructor. </summary>
        public MotionSample()
        {
        }

        /// <summary>
        /// A single static instance seen by every MotionSample, so a change to it shows up in every
        /// row that WriteCsv produces.
        /// </summary>
        static internal AxisBuffers SharedBuffers = new AxisBuffers();

        /// <summary>
        /// Must be the last call on a sample: Current, Raw, Corrected and the three per-axis
        /// buffers become null, so any later call, including a second Release, throws
        /// NullReferenceException.
        /// </summary>
        internal void Release()
        {
            this.Current = null;
            this.Raw = null;
            this.Corrected = null;

            this.AccelBuffers.ClearBuffers();
            this.AccelBuffers = null;
            this.GyroBuffers.ClearBuffers();
            this.GyroBuffers = null;
            this.MagBuffers.ClearBuffers();
            this.MagBuffers = null;
        }

        /// <summary>
        /// Used to swap x and Y axis and negate z axix for a 90 degree IMU clock wise rotaion around Z,
        /// </summary>
        internal void ResetState()
        {
            // Swaps X and Y and negates Z in place: Current (1, 2, 3) becomes (2, 1, -3). Both
            // steps undo themselves, so two calls restore the original Current.
            double temp = Current[0];
            Current[0] = Current[1];
            Current[1] = temp;
            Current[2] = -Current[2];

            for (int i = 0; i < 3; i++)
            {
                if (!this.Inverted)
                    this.Raw[i] = this.Current[i];
                else
                    this.Raw[i] = 0;
            }

            this.StationaryState = StationaryEnum.NA;
            this.IsStable = false;
            this.IsLocked = false;
            this.IsValid = false;
            this.IsWithinTolerance = false;
            this.HasAccel = true;
            this.HasGyro = true;
            this.HasMag = true;
            this.HasPressure = true;
        }

        /// <summary>
        /// Loads one reading from the first three elements of a. With b false, Raw is zeroed and
        /// Inverted is set, which later makes ApplyTransform skip the sample. With c true, the axes
        /// are first remapped as in ResetState, so a = (1, 2, 3) stores Current (2, 1, -3).
        /// </summary>
        internal void SetFrom(double[] a, bool b = true, bool c =false)
        {
            if (!c)
            {
                for (int i = 0; i < 3; ++i)
                {
                    this.Current[i] = a[i];

                    if (b)
                        this.Raw[i] = a[i];
                    else
                        this.Raw[i] = 0;
                }
            }
            else
            {
                this.Current[0] = a[1];
                this.Current[1] = a[0];
                this.Current[2] = -a[2];

                for (int i = 0; i < 3; ++i)
                {
                    if (b)
                        this.Raw[i] = this.Current[i];
                    else
                        this.Raw[i] = 0;
                }
            }

            this.Inverted = !b;
        }

        /// <summary>
        /// Keeps the strongest state reported since the last reset, ranked Stationary,
        /// NearStationary, Moving, NA, and ignores any other value. Reporting Moving, then
        /// NearStationary, then Moving leaves NearStationary.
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
        /// a needs at least 12 elements: a[9..11] is subtracted from Raw and the row-major 3x3
        /// matrix in a[0..8] is applied to the result. With the identity matrix 1,0,0,0,1,0,0,0,1
        /// and offset (1, 1, 1), Raw (2, 3, 4) gives Current (1, 2, 3).
        /// </summary>
        internal void ApplyTransform(double[] a)
        {
            if (!this.Inverted)
            {
                double[] temp = new double[3];
                for (int j = 0; j < 3; ++j)
                    temp[j] = this.Raw[j] - a[j + 9];

                for (int k = 0; k < 3; ++k)
                {
                    int l = k * 3;
                    double m = (0.0);
                    for (int i = 0; i < 3; i++)
                        m += a[l + i] * temp[i];

                    this.Current[k] = m;
                }
            }
        }

        /// <summary>
        /// a must hold at least three filters in X, Y, Z order; only Corrected is written.
        /// </summary>
        internal void ApplyCorrections(Filter[] a)
        {
            for (int i = 0; i < 3; ++i)
                this.Corrected[i] = a[i].Transform(this.Current[i]);
        }

        /// <summary>
        /// Each axis is tested on its own against the inclusive bound a, and the result is cached
        /// in IsWithinTolerance for WriteCsv. A NaN on any axis makes its comparison false, so the
        /// result is false.
        /// </summary>
        internal Boolean IsNear(double a, double[] b)
        {
            this.IsWithinTolerance = ( (Math.Abs(this.Corrected[0] - b[0]) <= a)
                            && (Math.Abs(this.Corrected[1] - b[1]) <= a)
                            && (Math.Abs(this.Corrected[2] - b[2]) <= a)
                      );

            return IsWithinTolerance;
        }

        internal bool HasNaN()
        {
            if (double.IsNaN(this.Current[0]) || double.IsNaN(this.Current[1]) || double.IsNaN(this.Current[2]))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Each value carries its own trailing comma and uses the invariant culture, so the columns
        /// depend only on call order. Moving or inserting a call shifts every later column.
        /// </summary>
        internal void WriteCsv(ref StringBuilder a)
        {
            a.Append(this.Timestamp.ToString(CultureInfo.InvariantCulture)+ ",");
            a.Append(this.SampleInterval.ToString(CultureInfo.InvariantCulture)+ ",");
            ArrayFormatter.AppendFormatted(ref a, this.Raw, "G17");
            ArrayFormatter.AppendFormatted(ref a, this.Current, "G17");

            a.Append(this.Inverted ? "1," : "0,");
            ArrayFormatter.AppendFormatted(ref a, this.Corrected, "G17");
            a.Append(this.IsWithinTolerance ? "1," : "0,");
            a.Append(DeviceGeometryExtensions.GetStationaryText(this.StationaryState));
            a.Append(this.IsStable ? "1," : "0,");
            a.Append(this.Count.ToString(CultureInfo.InvariantCulture)+",");
            a.Append(this.IsValid ? "1," : "0,");
            a.Append(this.HasAccel ? "1," : "0,");
            a.Append(this.HasGyro ? "1," : "0,");
            a.Append(this.HasMag ? "1," : "0,");
            a.Append(this.HasPressure ? "1," : "0,");

            this.AccelBuffers.AppendBuffers(ref a);
            this.GyroBuffers.AppendBuffers(ref a);
            this.MagBuffers.AppendBuffers(ref a);
            a.Append(this.Status.ToString() + ",");
            a.Append(this.IsStick ? "1," : "0,");
            // The shared buffers are written twice, so every row carries two identical copies of
            // them.
            SharedBuffers.AppendBuffers(ref a); SharedBuffers.AppendBuffers(ref a);
            this.GyroBuffers.AppendResidual(ref a);
            ArrayFormatter.AppendFormatted(ref a, this.Extra, "");

            a.AppendLine();
        }

        /// <summary>
        /// Interpolates Current linearly and clamps c into [a.Timestamp, b.Timestamp]. With a at
        /// time 10 and X = 4, b at time 20 and X = 8, and c = 12.5, the fraction is 0.25 and X
        /// becomes 5. Division happens only when a.Timestamp &lt; c &lt; b.Timestamp, so equal
        /// timestamps never divide by zero.
        /// </summary>
        public static MotionSample Interpolate(MotionSample a, MotionSample b, double c)
        {
            double[] values = new double[3];
            double weightA, weightB;
            if (c <= a.Timestamp)
            {
                weightA = 1;
                weightB = 0;
                c = a.Timestamp;
            }
            else if (c >= b.Timestamp)
            {
                weightA = 0;
                weightB = 1;
                c = b.Timestamp;
            }
            else
            {
                double fraction = (c - a.Timestamp) / (b.Timestamp - a.Timestamp);
                weightA = 1.0 - fraction;
                weightB = fraction;
            }

            for (int i = 0; i < 3; ++i)
            {
                values[i] = weightA * a.Current[i] + weightB * b.Current[i];
            }

            // SetFrom with b false zeroes Raw and sets Inverted; all other fields keep their
            // defaults.
            MotionSample sample = new MotionSample();
            sample.SetFrom(values, false, false);
            sample.Timestamp = c;
            return sample;
        }

        internal bool Inverted = false;

        internal double[] Current = new double[3];
        internal double[] Raw = new double[3];
        internal double[] Corrected = new double[3];
        internal double[] Previous = new double[3];
        internal double[] Offsets = new double[3];
        internal double[] Extra = new double[3];

        internal StationaryEnum StationaryState;
        internal bool IsStable;
        internal bool IsLocked;
        internal bool IsValid;
        internal bool IsWithinTolerance;

        internal bool HasAccel = true;
        internal bool HasGyro = true;
        internal bool HasMag = true;
        internal bool HasPressure = true;

        internal AxisBuffers AccelBuffers = new AxisBuffers();
        internal AxisBuffers GyroBuffers = new AxisBuffers();
        internal AxisBuffers MagBuffers = new AxisBuffers();
        internal AxisBuffers SpareBuffers = new AxisBuffers();

        /// <summary>   The timestamp of the raw sample. </summary>
        internal double Timestamp;
        internal double SampleInterval;
        internal StatusFlag Status;

        internal bool IsStick = true;

        internal int Count;
    }
}
