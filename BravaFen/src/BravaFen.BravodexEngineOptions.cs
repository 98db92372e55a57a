/*
 * Holds the tuning settings for a measurement engine: thresholds, durations, mode enums and
 * flight-point sampling, most with defaults from field or auto-property initialisers. Instances
 * come either from the DeviceModel constructor, which layers model overrides on those defaults, or
 * from CreateFromJSON, which deserialises with Newtonsoft.Json through the internal parameterless
 * constructor and then re-reads some keys and applies device, flight-point and
 * stationary-detection settings. ChangeStick can later rewrite the stick-dependent thresholds. The
 * RequestFlightPoints methods and DisableFlightPoints set the flight-point state, and
 * DescribeFlightPoints reports it in the same "Time-x"/"Dist-x" shape that CreateFromJSON parses.
 */
#region Using directives

using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;

#endregion

namespace BravaFen
{
    public class BravodexEngineOptions
    {
        /// <summary>
        /// The enum is marked as flags, yet NormalWithDiff (3) has the same numeric value as
        /// BiasOnly | ZVUPOnly, so combining those two flags yields NormalWithDiff.
        /// </summary>
        [Flags]
        public enum QHS2ModeEnum
        {
            Normal = 0,
            BiasOnly = 1,
            ZVUPOnly = 2,
            NormalWithDiff = 3,
            SFO = 4
        }

        public enum VHS2ModeEnum
        {
            Linear,
            Jerk, 
            AccelMagnitude
        }


        /// <summary>
        /// Left at its zero value, Normal, unless the DeviceModel constructor sets ZVUPOnly for a
        /// Bravodex2.
        /// </summary>
        private QHS2ModeEnum qhs2Mode;
        private bool vhs2DiscontinuityOverride;
        /// <summary>
        /// The default is AccelMagnitude rather than the enum's first member, Linear, so a new
        /// instance does not start at the zero value here.
        /// </summary>
        private VHS2ModeEnum vhs2Mode = VHS2ModeEnum.AccelMagnitude;
        private double vhs2DiscontinuityMinVOffset = 0.05;
        private double vhs2DiscontinuityMinAStep = 3.5;
        private IntegrationMethodEnum integrationMethod = IntegrationMethodEnum.TrapeziumRule;
        private bool abfHSUseNewAlgo = true;
        private bool alfHSUseNewAlgo = true;
        /// <summary>
        /// Defaults to Pause, not to the enum's zero member Deadband.
        /// </summary>
        private VErrModeEnum vErrMode = VErrModeEnum.Pause;
        public QHS2ModeEnum QHS2Mode
        {
            get
            {
                return this.qhs2Mode;
            }
            set
            {
                this.qhs2Mode = value;
            }
        }
        public VHS2ModeEnum VHS2Mode
        {
            get
            {
                return this.vhs2Mode;
            }
            set
            {
                this.vhs2Mode = value;
            }
        }
        public bool VHS2DiscontinuityOverride
        {
            get
            {
                return this.vhs2DiscontinuityOverride;
            }
            set
            {
                this.vhs2DiscontinuityOverride = value;
            }
        }
        public double VHS2DiscontinuityMinVOffset
        {
            get
            {
                return this.vhs2DiscontinuityMinVOffset;
            }
            set
            {
                this.vhs2DiscontinuityMinVOffset = value;
            }
        }
        public double VHS2DiscontinuityMinAStep
        {
            get
            {
                return this.vhs2DiscontinuityMinAStep;
            }
            set
            {
                this.vhs2DiscontinuityMinAStep = value;
            }
        }
        public IntegrationMethodEnum IntegrationMethod
        {
            get
            {
                return this.integrationMethod;
            }
            set
            {
                this.integrationMethod = value;
            }
        }
        public bool AbfHSUseNewAlgo
        {
            get
            {
                return this.abfHSUseNewAlgo;
            }
            set
            {
                this.abfHSUseNewAlgo = value;
            }
        }
        public bool AlfHSUseNewAlgo
        {
            get
            {
                return this.alfHSUseNewAlgo;
            }
            set
            {
                this.alfHSUseNewAlgo = value;
            }
        }
        public enum VErrModeEnum
        {
            Deadband,
            Pause
        }
        public VErrModeEnum VErrMode
        {
            get
            {
                return this.vErrMode;
            }
            set
            {
                this.vErrMode = value;
            }
        }
        public enum IntegrationMethodEnum
        {
            RectangleEnd,
            TrapeziumRule
        }

        /// <summary>
        /// Leaves every initialiser default in place, with DevModel and SdaExperimentalConfig still
        /// null. CreateFromJSON lets Newtonsoft reach this non-public constructor, and then sets
        /// SdaExperimentalConfig itself.
        /// </summary>
        internal BravodexEngineOptions()
        {
        }
        /// <summary>
        /// Applies per-model overrides in order: stick speeds first, then move-time limits.
        /// Bravodex2 also switches QHS2Mode to ZVUPOnly. Models with neither flag keep the defaults
        /// of 4.2 s warn and 6.0 s error.
        /// </summary>
        public BravodexEngineOptions(DeviceModel dm)
        {
            this.DevModel = dm;
            // dm is dereferenced here, so a null model throws. These stick values are the same
            // ones ChangeStick(true) applies.
            if (dm.FlagBravodexStick)
            {
                this.DitheringThresholdSpeed = 0.01;
                this.AverageSpeedLowThreshold1 = 0.4;
            }
            if (dm.IsBravodexOne)
            {
                this.MaxMoveTimeWarn = 9;
                this.MaxMoveTimeError = 20;
            }
            // If a model reports both IsBravodexOne and IsBravodex2, both branches write the same
            // 9 and 20, and only this branch changes QHS2Mode.
            if (dm.IsBravodex2)
            {
                this.MaxMoveTimeWarn = 9;
                this.MaxMoveTimeError = 20;
                this.QHS2Mode = QHS2ModeEnum.ZVUPOnly;
            }
            // Every instance built through this path gets its own SdaExperimentalConfig with
            // default coefficients, rather than a null reference.
            this.StationaryDetectAlgorithm = StationaryDetectAlgorithmEnum.Standard;
            this.SdaExperimentalConfig = new SdaExperimentalConfig();
        }

        public void ChangeStick(bool useStick)
        {
            // The stick choice is recorded on DevModel before the thresholds change, so DevModel
            // must already be set when this is called.
            this.DevModel.FlagBravodexStick = useStick;
            if (useStick)
            {
                this.DitheringThresholdSpeed = 0.01;
                this.AverageSpeedLowThreshold1 = 0.4;
                // With the stick on, DitheringThresholdTime is left as it was.
                return;
            }
            // Switching the stick off restores the time and speed defaults, including
            // AverageSpeedLowThreshold1.
            this.DitheringThresholdTime = 1.5;
            this.DitheringThresholdSpeed = 0.02;
            this.AverageSpeedLowThreshold1 = 0.6;
        }

        /// <summary>
        /// Maps a numeric mode code to a mode. Codes 1 and 5 both give Space. Code 4, zero,
        /// negatives and anything above 16 fall through to Object. For example, 7 gives Piperun and
        /// 4 gives Object.
        /// </summary>
        public static BravodexModes BravodexModeFromCode(int code)
        {
            switch (code)
            {
                case 1:
                case 5:
                    return BravodexModes.Space;
                case 2:
                    return BravodexModes.AngleLines;
                case 3:
                    return BravodexModes.AngleSurfaces;
                case 6:
                    return BravodexModes.HeightDiff;
                case 7:
                    return BravodexModes.Piperun;
                case 8:
                    return BravodexModes.Circle;
                case 9:
                    return BravodexModes.Calibration;
                case 10:
                    return BravodexModes.Thickness;
                case 11:
                    return BravodexModes.Area2D;
                case 12:
                    return BravodexModes.Volume3D;
                case 13:
                    return BravodexModes.Points3D;
                case 14:
                    return BravodexModes.HLevel;
                case 15:
                    return BravodexModes.VLevel;
                case 16:
                    return BravodexModes.Gradient;
                default:
                    return BravodexModes.Object;
            }
        }


        public double Latitude
        {
            set;
            get;
        }
        public double Longitude
        {
            set;
            get;
        }
        public double Altitude
        {
            set;
            get;
        }
        public BravodexModes MeasurementType
        {
            set;
            get;
        }
        public ProjectionModeEnum ProjectionMode
        {
            set;
            get;
        }
        public bool AutoFinish
        {
            set;
            get;
        }
        /// <summary>
        /// These initialiser defaults apply to constructed instances and also to JSON input that
        /// lacks the matching key, because Newtonsoft assigns only the members present in the text.
        /// </summary>
        public double MinDurationFL
        {
            set;
            get;
        } = 0.8;
        public double MinDurationPL
        {
            set;
            get;
        } = 0.8;
        public double MinDurationSL
        {
            set;
            get;
        } = 2.0;
        public double MinDurationCal
        {
            set;
            get;
        } = 1.0;
        public double DeadBandTime
        {
            set;
            get;
        } = 0.1;
        public double MaxDurationFL
        {
            set;
            get;
        } = 3.0;
        public double MaxDurationPL
        {
            set;
            get;
        } = 3.0;
        public double StatDetMeanDuration
        {
            set;
            get;
        } = 0.8;
        public double CalThresh1G
        {
            set;
            get;
        } = 0.8153;
        public double CalThresh0G
        {
            set;
            get;
        } = 0.2038;
        /// <summary>
        /// A public field, which Newtonsoft also fills from a "DevModel" key. It is set by the
        /// DeviceModel constructor, and CreateFromJSON overwrites it when flagBravodexONE is true.
        /// </summary>
        public DeviceModel DevModel;
        public int AlgoNum
        {
            set;
            get;
        }
        public double AlgoVal1
        {
            set;
            get;
        }
        public double AlgoVal2
        {
            set;
            get;
        }
        public double AlgoVal3
        {
            set;
            get;
        }
        public double AlgoVal4
        {
            set;
            get;
        }
        public double AlgoVal5
        {
            set;
            get;
        }
        public double AlgoVal6
        {
            set;
            get;
        }
        /// <summary>
        /// Both creation paths force this to Standard, so any value supplied in JSON is discarded.
        /// </summary>
        public StationaryDetectAlgorithmEnum StationaryDetectAlgorithm;
        public double CrashImpactLowThreshold
        {
            set;
            get;
        } = 19.6254;
        public double CrashImpactHighThreshold
        {
            set;
            get;
        } = 39.2508;
        public double RotateTooFastLowThreshold
        {
            set;
            get;
        } = 600.0;
        public double RotateTooFastHighThreshold
        {
            set;
            get;
        } = 1000.0;
        public double AverageSpeedLowThreshold1
        {
            set;
            get;
        } = 0.6;
        public double AverageSpeedLowThreshold2
        {
            set;
            get;
        } = 0.8;
        public double AverageSpeedTimeAllowance
        {
            set;
            get;
        } = 1.5;
        public double AverageSpeedMinDistance1
        {
            set;
            get;
        } = 0.5;
        public double AverageSpeedMinDistance2
        {
            set;
            get;
        } = 1.5;
        public double AverageSpeedMinTime
        {
            set;
            get;
        } = 3.0;
        public double DitheringThresholdTime
        {
            set;
            get;
        } = 1.5;
        public double DitheringThresholdSpeed
        {
            set;
            get;
        } = 0.02;
        public double MaxBodyZRotationThreshold
        {
            set;
            get;
        } = 45.0;
        /// <summary>
        /// With the defaults, the three limits rise in order: Limit0 &lt; Limit1 &lt; Limit2.
        /// CreateFromJSON re-reads all three together whenever the Limit0 key is present.
        /// </summary>
        public double ExcessPitchRollLimit1_Rad
        {
            set;
            get;
        } = 0.8726646259971648;
        public double ExcessPitchRollLimit2_Rad
        {
            set;
            get;
        } = 1.3962634015954636;
        public double ExcessPitchRollLimit0_Rad
        {
            set;
            get;
        } = 0.017453292519943295;
        public enum ExcessPitchRollOptionEnum { None, DeductNM2, DeductAll }
        /// <summary>
        /// An int rather than ExcessPitchRollOptionEnum. The default 2 matches the underlying value
        /// of DeductAll, since None is 0 and DeductNM2 is 1.
        /// </summary>
        public int ExcessPitchRollOption
        {
            set;
            get;
        } = 2;
        /// <summary>
        /// Null until assigned. Nothing in this class fills it.
        /// </summary>
        public double[] Parameters
        {
            set;
            get;
        }
        public enum FilterTypeEnum
        {
            Standard,
            TypeB_25,
            TypeB_100
        }
        public FilterTypeEnum FilterType
        {
            set;
            get;
        } = FilterTypeEnum.TypeB_25;
        /// <summary>
        /// Null until assigned. It is kept separate from FilterType, which defaults to TypeB_25.
        /// </summary>
        public double[] FilterCoeff
        {
            set;
            get;
        }
        public SdaExperimentalConfig SdaExperimentalConfig
        {
            set;
            get;
        }
        public enum StationaryDetectAlgorithmEnum
        {
            Standard,
            Experimental
        }
        public double JerkThreshold
        {
            set;
            get;
        } = 20.0;
        public double NoJerkWindow
        {
            set;
            get;
        } = 0.6;
        /// <summary>
        /// Internal, so Newtonsoft does not set it by default. It starts false and changes only
        /// through the RequestFlightPoints methods and DisableFlightPoints.
        /// </summary>
        internal bool FlightPointsEnabled
        {
            get;
            set;
        }
        internal enum FlightPointStepMode
        {
            TimeSteps,
            DistanceSteps
        }


        /// <summary>
        /// The step is read as seconds or metres depending on flightPointStepMode. This field is
        /// internal, so JSON does not set it either.
        /// </summary>
        internal double flightPointStep = 0.05;
        public double MaxMoveTimeWarn
        {
            set;
            get;
        } = 4.2;
        public double MaxMoveTimeError
        {
            set;
            get;
        } = 6.0;
        public int OptionA
        {
            set;
            get;
        } = 1;
        public int OptionB
        {
            set;
            get;
        } = 1;
        /// <summary>
        /// Builds options from JSON and then applies overrides. Invalid JSON makes
        /// DeserializeObject throw, and the text "null" leaves me null, which then throws on use.
        /// When flagBravodexONE is false, DevModel comes only from the JSON, so it may be null.
        /// </summary>
        public static BravodexEngineOptions CreateFromJSON(string json, bool flagBravodexONE = true, bool flagBravodexStick = false, string flightPointSetup = "")
        {
            var jsonSettings = new JsonSerializerSettings();
            // The parameterless constructor is internal, so without this setting Newtonsoft would
            // not use it to create the instance.
            jsonSettings.ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor;
            BravodexEngineOptions me = JsonConvert.DeserializeObject<BravodexEngineOptions>(json, jsonSettings);
            if (flagBravodexONE)
            {
                // Overwrites any DevModel read from the JSON. ChangeStick is not called here, so
                // the stick speed thresholds keep their JSON or default values even when
                // flagBravodexStick is true.
                me.DevModel = DeviceModel.CreateBravodexONE(flagBravodexStick);
            }
            // The JSON is parsed a second time as a JObject only to test whether keys are present.
            JObject jObject = JObject.Parse(json);

            // The presence of the Limit0 key is taken to mean that the Limit1 and Limit2 keys are
            // present as well.
            if (jObject.ContainsKey("ExcessPitchRollLimit0_Rad"))
            {
                me.ExcessPitchRollLimit0_Rad = (double)jObject["ExcessPitchRollLimit0_Rad"];
                me.ExcessPitchRollLimit1_Rad = (double)jObject["ExcessPitchRollLimit1_Rad"];
                me.ExcessPitchRollLimit2_Rad = (double)jObject["ExcessPitchRollLimit2_Rad"];
            }
            // The expected shape is "Dist-<number>" or "Time-<number>". For example, "Dist-0.5"
            // splits on '-' into "Dist" and "0.5", parses to 0.5 and requests distance steps.
            // "Time--1" yields an empty second element, which fails TryParse and is ignored. A
            // string with no '-' makes the [1] index throw, the empty catch swallows it, and
            // flight points stay as deserialised, which is disabled. Any other prefix is ignored.
            // TryParse uses the current culture.
            if (!string.IsNullOrEmpty(flightPointSetup))
            {
                try
                {
                    if (flightPointSetup.StartsWith("Dist"))
                    {
                        if (double.TryParse(flightPointSetup.Split(new char[] { '-' })[1], out var stepDistanceMeter))
                        {
                            me.RequestFlightPoints_DistanceSteps(stepDistanceMeter);
                        }
                    }
                    else if (flightPointSetup.StartsWith("Time")
                        && double.TryParse(flightPointSetup.Split(new char[] { '-' })[1], out var stepTime))
                    {
                        me.RequestFlightPoints_TimeSteps(stepTime);
                    }
                }
                catch(Exception)
                { }
            }
            // Whatever the JSON held for these two members is replaced, matching the DeviceModel
            // constructor.
            me.StationaryDetectAlgorithm = StationaryDetectAlgorithmEnum.Standard;
            me.SdaExperimentalConfig = new SdaExperimentalConfig(); 
            return me;
        }


        /// <summary>
        /// There is no validation, so a zero or negative step is stored as given. Each request
        /// overwrites the previous mode and step.
        /// </summary>
        public void RequestFlightPoints_TimeSteps(double stepTimeSeconds)
        {
            FlightPointsEnabled = true;
            flightPointStepMode = FlightPointStepMode.TimeSteps;
            flightPointStep = stepTimeSeconds;
        }

        public void RequestFlightPoints_DistanceSteps(double stepDistanceMeter)
        {
            FlightPointsEnabled = true;
            flightPointStepMode = FlightPointStepMode.DistanceSteps;
            flightPointStep = stepDistanceMeter;
        }

        /// <summary>
        /// Only the enable flag is cleared. Mode and step keep their values, but
        /// DescribeFlightPoints ignores them while flight points are disabled.
        /// </summary>
        public void DisableFlightPoints()
        {
            FlightPointsEnabled = false;
        }

        /// <summary>
        /// Returns "Disable" when off, otherwise the mode tag, a dash and the step. With format
        /// "0.0###", 0.05 gives "Time-0.05", 2 gives "2.0" and 0.123456 gives "0.1235". The format
        /// uses the current culture, so the decimal separator can vary, as it does in
        /// CreateFromJSON's parse.
        /// </summary>
        internal string DescribeFlightPoints()
        {
            if (!FlightPointsEnabled)
            {
                return "Disable";
            }
            string str;
            switch (flightPointStepMode)
            {
                case FlightPointStepMode.TimeSteps:
                    str = "Time";
                    break;
                case FlightPointStepMode.DistanceSteps:
                    str = "Dist";
                    break;
                default:
                    // Reached only by a FlightPointStepMode value outside its two named members,
                    // such as one cast from an int.
                    str = "UNKNOWN";
                    break;
            }
            return str + "-" + flightPointStep.ToString("0.0###");
        }

        /// <summary>
        /// Its zero value is TimeSteps, so a fresh instance reports time mode once flight points
        /// are enabled without an explicit mode.
        /// </summary>
        internal FlightPointStepMode flightPointStepMode;
    }
}
