/*
 * Holds five coefficients for the experimental stationary detector and builds derived copies from
 * them. ScaleByHysteresis raises the four thresholds by the Hysteresis percentage, and ToRadians
 * converts them from degrees. Both methods return a new object and leave the original unchanged,
 * so callers can chain them.
 */
#region Using directives

using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace BravaFen
{
    public class SdaExperimentalCoeffs
    {
        private double dc1;
        private double dc2;
        private double avg;
        private double max;
        private double hysteresis;
        public double Dc1
        {
            get
            {
                return this.dc1;
            }
            set
            {
                this.dc1 = value;
            }
        }
        public double Dc2
        {
            get
            {
                return this.dc2;
            }
            set
            {
                this.dc2 = value;
            }
        }
        public double Avg
        {
            get
            {
                return this.avg;
            }
            set
            {
                this.avg = value;
            }
        }
        public double Max
        {
            get
            {
                return this.max;
            }
            set
            {
                this.max = value;
            }
        }
        public double Hysteresis
        {
            get
            {
                return this.hysteresis;
            }
            set
            {
                this.hysteresis = value;
            }
        }

        /// <summary>
        /// Leaves all five values at zero. ToRadians relies on it together with an object
        /// initialiser.
        /// </summary>
        internal SdaExperimentalCoeffs()
        {
        }
        public SdaExperimentalCoeffs(double dc1, double dc2, double avg, double max, double hysteresis)
        {
            this.Dc1 = dc1;
            this.Dc2 = dc2;
            this.Avg = avg;
            this.Max = max;
            this.Hysteresis = hysteresis;
        }

        /// <summary>
        /// The factor is (100 + Hysteresis) / 100. With Hysteresis 50 it is 1.5, so Max 0.05
        /// becomes 0.075. The copy's Hysteresis is 0, so scaling the result again multiplies by 1
        /// and changes nothing. A Hysteresis of -100 zeroes all four values.
        /// </summary>
        internal SdaExperimentalCoeffs ScaleByHysteresis()
        {
            double num = (100.0 + this.Hysteresis) / 100.0;
            SdaExperimentalCoeffs result = new SdaExperimentalCoeffs(this.Dc1, this.Dc2, this.Avg, this.Max, 0.0);
            result.Dc1 *= num;
            result.Dc2 *= num;
            result.Avg *= num;
            result.Max *= num;
            return result;
        }

        /// <summary>
        /// Multiplies each threshold by π/180, so 0.2 becomes about 0.00349. Hysteresis is copied
        /// unchanged because it is a percentage, not an angle.
        /// </summary>
        internal SdaExperimentalCoeffs ToRadians()
        {
            return new SdaExperimentalCoeffs
            {
                Dc1 = this.Dc1 * Math.PI / 180.0,
                Dc2 = this.Dc2 * Math.PI / 180.0,
                Avg = this.Avg * Math.PI / 180.0,
                Max = this.Max * Math.PI / 180.0,
                Hysteresis = this.Hysteresis
            };
        }
    }
}
