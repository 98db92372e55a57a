/*
 * Groups four coefficient sets, covering the accelerometer and the gyro with and without the
 * stick, together with sliding-window settings for the experimental stationary detector. The
 * constructor fills in every default. BravodexEngineOptions creates a fresh instance both in its
 * DeviceModel constructor and in CreateFromJSON, so the same defaults replace any values read from
 * JSON.
 */
#region Using directives

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace BravaFen
{
    public class SdaExperimentalConfig
    {
        /// <summary>
        /// The setters below accept any reference, including null, with no check.
        /// </summary>
        private SdaExperimentalCoeffs coeffsNonStickAccel;
        private SdaExperimentalCoeffs coeffsNonStickGyro;
        private SdaExperimentalCoeffs coeffsStickAccel;
        private SdaExperimentalCoeffs coeffsStickGyro;
        private bool useMaxSlide;
        private int slideWindow;
        public SdaExperimentalCoeffs CoeffsNonStickAccel
        {
            get
            {
                return this.coeffsNonStickAccel;
            }
            set
            {
                this.coeffsNonStickAccel = value;
            }
        }
        public SdaExperimentalCoeffs CoeffsNonStickGyro
        {
            get
            {
                return this.coeffsNonStickGyro;
            }
            set
            {
                this.coeffsNonStickGyro = value;
            }
        }
        public SdaExperimentalCoeffs CoeffsStickAccel
        {
            get
            {
                return this.coeffsStickAccel;
            }
            set
            {
                this.coeffsStickAccel = value;
            }
        }
        public SdaExperimentalCoeffs CoeffsStickGyro
        {
            get
            {
                return this.coeffsStickGyro;
            }
            set
            {
                this.coeffsStickGyro = value;
            }
        }
        public bool UseMaxSlide
        {
            get
            {
                return this.useMaxSlide;
            }
            set
            {
                this.useMaxSlide = value;
            }
        }
        public int SlideWindow
        {
            get
            {
                return this.slideWindow;
            }
            set
            {
                this.slideWindow = value;
            }
        }

        /// <summary>
        /// All four default sets have Dc2 and Avg of 1.0 and Hysteresis of 50, so ScaleByHysteresis
        /// multiplies their thresholds by 1.5. For example, CoeffsStickGyro's Max of 0.4 becomes
        /// 0.6. The stick sets differ from the non-stick sets only in Max, and in Dc1 for the
        /// accelerometer.
        /// </summary>
        public SdaExperimentalConfig()
        {
            this.CoeffsNonStickAccel = new SdaExperimentalCoeffs(0.0027, 1.0, 1.0, 0.05, 50.0);
            this.CoeffsNonStickGyro = new SdaExperimentalCoeffs(0.09, 1.0, 1.0, 0.2, 50.0);
            this.CoeffsStickAccel = new SdaExperimentalCoeffs(0.0035, 1.0, 1.0, 0.1, 50.0);
            this.CoeffsStickGyro = new SdaExperimentalCoeffs(0.09, 1.0, 1.0, 0.4, 50.0);
            // The sliding maximum is off by default, and the window defaults to 16. Neither setter
            // checks its range.
            this.UseMaxSlide = false;
            this.SlideWindow = 16;
        }
    }
}
