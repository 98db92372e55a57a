using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
namespace BravaFen
{
    /// <summary>
    /// Container for device definition properties.
    /// </summary>
    public class DeviceModel
    {
        /// <summary>
        /// DeviceModel with length, width, depth statThreshAccel, statThreshGyro
        /// </summary>
        /// <param name="length"></param>
        /// <param name="width"></param>
        /// <param name="depth"></param>
        /// <param name="statThreshAccel"></param>
        /// <param name="statThreshGyro"></param>
        public DeviceModel(double length, double width, double depth,
            double statThreshAccel, double statThreshGyro)
        {
            Length = length;
            Width = width;
            Depth = depth;
            accelStaticThresh = statThreshAccel;
            gyroStaticThresh = statThreshGyro;
        }

        /// <summary>
        /// DeviceModel copy constructor.
        /// </summary>
        /// <param name="model"></param>
        public DeviceModel(DeviceModel model)
        {
            Length = model.Length;
            Width = model.Width;
            Depth = model.Depth;
            accelStaticThresh = model.accelStaticThresh;
            gyroStaticThresh = model.gyroStaticThresh;
            accelNearStaticThresh = model.accelNearStaticThresh;
            gyroNearStaticThresh = model.gyroNearStaticThresh;
            gyroDtTolerance = model.gyroDtTolerance;
            accelDtTolerance = model.accelDtTolerance;
            SampleFreq_Gyro = model.SampleFreq_Gyro;
            SampleFreq_Accel = model.SampleFreq_Accel;
            MaxGyroDPS = model.MaxGyroDPS;
            MaxAccelMS2 = model.MaxAccelMS2;
            IsBravodexOne = model.IsBravodexOne;
            IsBravodex2 = model.IsBravodex2;
            IsPro = model.IsPro;
            FlagBravodexStick = model.FlagBravodexStick;

            // Copies the values into this instance's own arrays, so the copy shares no arrays with
            // model. The private constructor leaves these fields initialized, which is what makes
            // indexing into them valid here.
            for (int i = 0; i < 4; ++i)
                this.ImuBFCorrectQ[i] = model.ImuBFCorrectQ[i];

            for (int j = 0; j < 3; ++j)
                this.ImuToMeasPoint[j] = model.ImuToMeasPoint[j];

            // The three calibration arrays are assumed to hold 12 entries: a 3x3 matrix followed
            // by a 3-element offset.
            for (int i = 0; i < 12; ++i)
            {
                this.imuCalDataAccel[i] = model.imuCalDataAccel[i];
                this.imuCalDataGyro[i] = model.imuCalDataGyro[i];
                this.imuCalDataMag[i] = model.imuCalDataMag[i];
            }
        }

        /// <summary>  The length. </summary>
        private double deviceLength = 0;
        /// <summary> The Width </summary>
        private double deviceWidth = 0;
        /// <summary> The Depth </summary>
        private double deviceDepth = 0;
        /// <summary> The accel static thresh </summary>
        private double accelStatThresh = 0;
        /// <summary> The gyro static thresh </summary>
        private double gyroStatThresh = 0;
        /// <summary> The accel near static thresh </summary>
        private double accelNearStatThresh = 0;
        /// <summary> The gyro near static thresh </summary>
        private double gyroNearStatThresh = 0;
        /// <summary> The gyro delta t tolerance </summary>
        private double gyroDtTol = 0.5;
        /// <summary> The accel delta t tolerance</summary>
        private double accelDtTol = 0.5;
        /// <summary> The sample rate gyro</summary>
        private double sampleFreqGyro = 0;
        /// <summary> The sample rate accel</summary>
        private double sampleFreqAccel = 0;
        /// <summary> The Maximum gyro rad/s</summary>
        private double maxGyroDps = 600000;
        /// <summary> The Maximum accel m/s2 </summary>
        private double maxAccelMs2 = 10000;
        /// <summary> The imu to meas point in meters </summary>
        private double[] imuToMeasPoint = new double[3];
        /// <summary> The bore sighted correction quaternion </summary>
        private double[] imuBFCorrectQ = new double[] { 1.0, 0.0, 0.0, 0.0 };
        /// <summary> Whether the IsUseGyroCalibration parameter is set to true. </summary>
        private bool useGyroCal = false;
        /// <summary> whether this device is a Bravodex One device </summary>
        private bool isBravodexOne = false;
        /// <summary> whether this device is a Bravodex 2 device </summary>
        private bool isBravodex2 = false;
        /// <summary> whether this device is a PRO device </summary>
        private bool isPro = false;

        /// <summary> The Calibration matrix and offsets for the accelerometer </summary>
        private double[] imuCalDataAccel = new double[12];
        /// <summary> The Calibration matrix and offsets for the gyroscope </summary>
        private double[] imuCalDataGyro = new double[12];
        /// <summary> The Calibration matrix and offsets for the magnetometer </summary>
        private double[] imuCalDataMag = new double[12];
        /// <summary>
        /// Kept for JSON deserialization and the factory methods. It leaves every field at its
        /// declared default.
        /// </summary>
        private DeviceModel()
        {
        }


        /// <summary>
        /// The result depends on how Json.NET binds to the private constructor and the properties.
        /// The ImuCalData setters copy into existing arrays rather than replacing them.
        /// </summary>
        internal static DeviceModel FromJson(string a)
        {
            return JsonConvert.DeserializeObject<DeviceModel>(a);
        }

        /// <summary>
        /// Gets or sets the Length of the deivce in meters.
        /// </summary>
        /// <value>   The Length. </value>
        public double Length
        {
            get { return this.deviceLength; }
            set { deviceLength = value; }
        }

        /// <summary>
        /// Gets or sets the Width of the deivce in meters.
        /// </summary>
        /// <value>   The Width. </value>
        public double Width
        {
            get { return this.deviceWidth; }
            set { deviceWidth = value; }
        }

        /// <summary>
        /// Gets or sets the Depth of the deivce in meters.
        /// </summary>
        /// <value>   The Depth. </value>
        public double Depth
        {
            get { return this.deviceDepth; }
            set { deviceDepth = value; }
        }

        /// <summary>
        /// Gets or sets the accel static thresh.
        /// </summary>
        /// <value>   The accelStaticThresh. </value>
        public double accelStaticThresh
        {
            get { return this.accelStatThresh; }
            set { accelStatThresh = value; }
        }

        /// <summary>
        /// Gets or sets the gyro static thresh.
        /// </summary>
        /// <value>   The gyroStaticThresh. </value>
        public double gyroStaticThresh
        {
            get { return this.gyroStatThresh; }
            set { gyroStatThresh = value; }
        }

        /// <summary>
        /// Gets or sets the accel near static thresh.
        /// </summary>
        /// <value>   The accelNearStaticThresh. </value>
        public double accelNearStaticThresh
        {
            get { return this.accelNearStatThresh; }
            set { accelNearStatThresh = value; }
        }

        /// <summary>
        /// Gets or sets the gyro near static thresh.
        /// </summary>
        /// <value>   The gyroNearStaticThresh. </value>
        public double gyroNearStaticThresh
        {
            get { return this.gyroNearStatThresh; }
            set { gyroNearStatThresh = value; }
        }

        /// <summary>   Gets or sets the millisecond tolerance for duplicate gyroscope samples. </summary>
        /// <value>   The gyroscope delta t tolerance. </value>
        public double gyroDtTolerance
        {
            get { return this.gyroDtTol; }
            set { gyroDtTol = value; }
        }

        /// <summary>   Gets or sets the millisecond tolerance for duplicate accelerometer samples. </summary>
        /// <value>   The accelerometer delta t tolerance. </value>
        public double accelDtTolerance
        {
            get { return this.accelDtTol; }
            set { accelDtTol = value; }
        }   

        /// <summary>   Gets or sets a sample rate gyroscope. </summary>
        /// <value>   The gyroscope sample rate. </value>
        public double SampleFreq_Gyro
        {
            get { return this.sampleFreqGyro; }
            set { sampleFreqGyro = value; }
        }


        /// <summary> Gets or sets a sample rate accelerometer. </summary>
        /// <value>   The accelerometer sample rate. </value>
        public double SampleFreq_Accel
        {
            get { return this.sampleFreqAccel; }
            set { sampleFreqAccel = value; }
        }
        
        /// <summary>   Gets or sets a gyroscope maximum measure threshold. </summary>
        /// <value>   The gyroscope maximum. </value>
        public double MaxGyroDPS
        {
            get { return maxGyroDps; }
            set { maxGyroDps = value; }
        }

        /// <summary>   Gets or sets a accelerometer maximum measure threshold. </summary>
        /// <value>   The accelerometer maximum. </value>
        public double MaxAccelMS2
        {
            get { return maxAccelMs2; }
            set { maxAccelMs2 = value; }
        }

        /// <summary>   Gets or sets a IMU position offset for measurement point in meters. </summary>
        /// <value>   The offset. </value>
        public double [] ImuToMeasPoint
        {
            get { return imuToMeasPoint; }
            set { imuToMeasPoint = value; }
        }

        /// <summary>   Gets or sets the IMU bore sighted correction quaternion. </summary>
        /// <value>   The quaternion. </value>
        public double[] ImuBFCorrectQ
        {
            get { return imuBFCorrectQ; }
            set { imuBFCorrectQ = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use gyro calibration].
        /// </summary>
        /// <value>   true if [use gyro calibration], false if not. </value>
        public bool UseGyroCal
        {
            get { return useGyroCal; }
            set { useGyroCal = value; }
        }

        internal bool IsBravodexOne
        {
            get { return isBravodexOne; }
            private set { isBravodexOne = value; }
        }

        internal bool IsBravodex2
        {
            get { return isBravodex2; }
            private set { isBravodex2 = value; }
        }

        internal bool IsPro
        {
            get { return isPro; }
            private set { isPro = value; }
        }

        private bool flagBravodexStick = true;

        /// <summary> Set to true if using a Bravodex Stick </summary>
        public bool FlagBravodexStick
        {
            get { return flagBravodexStick; }
            set { flagBravodexStick = value; }
        }

        /// <summary>   Gets or sets an accelerometer IMU  gain/offset calibration array. </summary>
        /// <value>   The calibration array. </value>
        public double[] ImuCalData_Accel
        {
            get { return imuCalDataAccel; }
            // Copies exactly 12 elements into the existing array. A shorter value throws, and
            // extra elements beyond 12 are ignored.
            set { for (int i = 0; i < 12; ++i) imuCalDataAccel[i] = value[i]; }
        }

        /// <summary>   Gets or sets an gyroscope IMU  gain/offset calibration array. </summary>
        /// <value>   The calibration array. </value>
        public double[] ImuCalData_Gyro
        {
            get { return imuCalDataGyro; }
            set { for (int i = 0; i < 12; ++i) imuCalDataGyro[i] = value[i]; }
        }

        /// <summary>   Gets or sets an magnetometer IMU  gain/offset calibration array. </summary>
        /// <value>   The calibration array. </value>
        public double[] ImuCalData_Mag
        {
            get { return imuCalDataMag; }
            set { for (int i = 0; i < 12; ++i) imuCalDataMag[i] = value[i]; }
        }

        /// <summary>
        /// Can copy Size (x,y,z in meters), Gyro and Accel IMU Gain/Offset calibartions, Staionary
        /// thresholds from another DeviceModel.
        /// </summary>
        /// <param name="model">   The model. may be obtained from an IMU backed device. </param>
        public void CopyFrom(DeviceModel model)
        {
            Length = model.Length;
            Width = model.Width;
            Depth = model.Depth;
            accelStaticThresh = model.accelStaticThresh;
            gyroStaticThresh = model.gyroStaticThresh;

            for (int i = 0; i < 4; ++i)
                ImuBFCorrectQ[i] = model.ImuBFCorrectQ[i];

            for (int j = 0; j < 3; ++j)
                ImuToMeasPoint[j] = model.ImuToMeasPoint[j];

            for (int i = 0; i < 12; ++i)
            {
                this.imuCalDataAccel[i] = model.imuCalDataAccel[i];
                this.imuCalDataGyro[i] = model.imuCalDataGyro[i];
                this.imuCalDataMag[i] = model.imuCalDataMag[i];
            }

        }

        /// <summary>
        /// Measurement point offsets in meters, one for the plain device and one for the stick.
        /// They are cloned before being assigned, so no model can alter the shared static arrays.
        /// </summary>
        private static double[] measPointOffset = new double[] { -0.005900000000000001, -0.0395, 0.0125 };
        private static double[] stickMeasPointOffset = new double[] { -0.005900000000000001, -0.0455, 0.0225 };

        /// <summary>
        /// Returns an object representing a Bravodex ONE device.
        /// </summary>
        /// <returns> </returns>
        public static DeviceModel CreateBravodexONE(bool useStick = false)
        {
            DeviceModel result = new DeviceModel();
            result.Length = 0.06;
            result.Width = 0.06;
            result.Depth = 0.018;
            result.accelStaticThresh = 0.05;
            result.gyroStaticThresh = 0.5;
            // A rotation about the z axis: cos(22.5°) ≈ 0.9239 and sin(22.5°) ≈ 0.3827, so this is
            // a 45° turn.
            result.ImuBFCorrectQ = new double[] { 0.923879532511, 0.0, 0.0, 0.382683432365 };
            result.ImuToMeasPoint = (double[])(useStick ? stickMeasPointOffset : measPointOffset).Clone();

            // Identity calibration: the identity matrix with a zero offset, so ApplyCalibration
            // returns the input unchanged.
            result.ImuCalData_Accel = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
            result.ImuCalData_Gyro = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
            result.ImuCalData_Mag = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };

            result.SampleFreq_Accel = 100;
            result.SampleFreq_Gyro = 100;

            result.IsBravodexOne = true;
            result.FlagBravodexStick = useStick; 
            result.IsBravodex2 = false;
            result.IsPro = false;
            return result;
        }

   

        /// <summary>
        /// Returns an object representing the next generation Bravodex device.
        /// </summary>
        /// <returns> </returns>
        public static DeviceModel CreateBravodex2(bool isPro = false, bool isHighDataRate=false, bool useStick=false)
        {
            DeviceModel result = new DeviceModel();
            result.Length = 0.06;
            result.Width = 0.06;
            result.Depth = 0.018;
            result.accelStaticThresh = 0.05;
            result.gyroStaticThresh = 0.5;
            result.ImuBFCorrectQ = new double[] { 0.923879532511, 0.0, 0.0, 0.382683432365 };
            result.ImuToMeasPoint = (double[])(useStick ? stickMeasPointOffset : measPointOffset).Clone();

            result.ImuCalData_Accel = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
            result.ImuCalData_Gyro = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };
            result.ImuCalData_Mag = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };

            // 200 Hz only when both isPro and isHighDataRate are true. Otherwise 100 Hz, so a high
            // data rate on a non-Pro device is ignored.
            var frequencySample = isHighDataRate && isPro ? 200 : 100;
            result.SampleFreq_Accel = frequencySample;
            result.SampleFreq_Gyro = frequencySample;

            result.IsBravodexOne = false;
            result.IsBravodex2 = true;
            result.IsPro = isPro;
            result.FlagBravodexStick = useStick;

            return result;
        }

        /// <summary>
        /// Leaves a trailing comma so that more columns can follow in the same line.
        /// </summary>
        public string SizeToCSV()
        {
            return this.Length.ToString(CultureInfo.InvariantCulture) + ","+ this.Width.ToString(CultureInfo.InvariantCulture) + "," + this.Depth.ToString(CultureInfo.InvariantCulture) + ",";
        }
    }
}
