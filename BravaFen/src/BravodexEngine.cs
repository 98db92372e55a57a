/*
 * Turns timestamped three-axis sensor samples into measurement results. Gyro samples go to an
 * OrientationTracker, whose running peak is fed into a MeasurementProcessor that handles
 * accelerometer samples. User actions such as pause, resume, tag, path change and ignore-point are
 * logged with the current stream time and forwarded to the measurement processor. Both processors
 * hold a reference back to the engine and report through RaiseError, which raises Error at once,
 * and PublishResult, which raises BravodexUpdate on a task. GetDebugData ends the stream and dumps
 * settings, processor data and JSON diagnostics, so Reset must run before another measurement.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using BravaFen.Utils;
using System.Globalization;

namespace BravaFen
{
    /// <summary>
    /// Measurement engine.
    /// </summary>    
    public class BravodexEngine
    {
        internal static readonly int MajorVersion = 3; // constant - MAJOR version number
        internal static readonly int MinorVersion = 3; // constant - MINOR version number
        internal static readonly int PatchVersion = 6; // constant - PATCH number
        internal static readonly int BuildNumber = 358; // variable - BUILD number

        public static string Version { get { return string.Format("v{0}.{1}.{2}.{3}", MajorVersion, MinorVersion, PatchVersion, BuildNumber); } }
                

        /// <summary>
        /// Event reporting new results from the engine.
        /// </summary>
        public event EventHandler<BravodexEventArgs> BravodexUpdate;

        /// <summary>
        /// Raised when we encounter an error.
        /// </summary>
        public event EventHandler<BravodexErrorArgs> Error;

        /// <summary>
        /// Raised streaming data is arriving.
        /// </summary>
        public event EventHandler<bool> FirstData;

        /// <summary>
        /// Holds one entry per user action, each stamped with lastTimestamp to three decimals, such
        /// as "[PauseMeasuring at 12.346s]" for 12.3456. It is cleared by Reset and serialized into
        /// the DebugEvents entry of GetDebugData.
        /// </summary>
        internal List<string> eventLog = new List<string>();

        /// <summary>
        /// Create the BravodexEngine with specified options and metadata.
        /// </summary>
        /// <param name="options">Engine options.</param>
        /// <param name="metadata">Additional metadata to be added to results.</param>
        public BravodexEngine(BravodexEngineOptions options, string metadata = "")
        {
            // Both fields must be assigned before Init, because Init reads options.MeasurementType
            // and builds processors that are handed this engine.
            this.options = options;
            this.metadata = metadata;

            Init();
        }

        /// <summary>
        /// Reset the measurement structures ready for another measurement.
        /// </summary>
        public void Reset()
        {
            // Clearing streamEnd lets AddSensorSample accept samples again after a failure or
            // after GetDebugData. peakValue, dataReceived and currentResult are not cleared here,
            // so they carry over to the next measurement on the same engine.
            streamEnd = false;
            accelProcessor.Reset();
            gyroProcessor.Reset();
            // NaN marks that no sample has arrived yet. Without it, the field would keep its
            // default of 0, the first sample would not set the origin and timestamps would not be
            // rebased.
            firstTimestamp = double.NaN;
            eventLog.Clear();
            dataCorrupt = false;
        }

        /// <summary>
        /// Changes the measurement path during a measurement.
        /// </summary>
        /// <param name="pathType">Path type.</param>
        public bool ChangePathType(BravodexPath.BravodexPathType pathType)
        {
            // The action is logged before the call, so the log keeps the request even when
            // TrySetPathType returns false.
            eventLog.Add("[ChangePathType at " + lastTimestamp.ToString("F3", CultureInfo.InvariantCulture) + "s] " + pathType.ToString());
            return accelProcessor.TrySetPathType(pathType);
        }

        /// <summary>
        /// Ignore the specified BravodexPoint
        /// </summary>
        /// <param name="point">BravodexPooint to be ignored/unignored</param>
        /// <param name="ignore">Ignore or unignore the point</param>
        public void IgnorePoint(BravodexPoint point, bool ignore = true)
        {
            // The entry records the current stream time, the point's own timestamp and the ignore
            // flag, joined by a separator string from StringTable.
            eventLog.Add("[IgnorePoint at " + lastTimestamp.ToString("F3", CultureInfo.InvariantCulture) + StringTable.Lookup(14263) + point.Timestamp.ToString("F3", CultureInfo.InvariantCulture) + StringTable.Lookup(14263) + ignore.ToString(CultureInfo.InvariantCulture));
            accelProcessor.SetPointIgnored(point, ignore);
        }

        /// <summary>
        /// Remove the last BravodexPoint that was added if there was one added.
        /// </summary>
        public void DeleteLastPoint()
        {
            // When flight points are enabled this returns at once, with no log entry and no change
            // to the processor.
            if (options.FlightPointsEnabled)
                return;

            eventLog.Add("[DeleteLastPoint at " + lastTimestamp.ToString("F3", CultureInfo.InvariantCulture) + "s]");
            accelProcessor.ConfirmPauseSegment();
        }

        /// <summary>
        /// Resumes on-going measurement after a pause.
        /// </summary>
        public void ResumeMeasuring()
        {
            eventLog.Add("[ResumeMeasuring at " + lastTimestamp.ToString("F3", CultureInfo.InvariantCulture) + "s]");
            accelProcessor.ConfirmRestart();
        }

        /// <summary>
        /// Pauses on-going measurement.
        /// </summary>
        public void PauseMeasuring()
        {
            eventLog.Add("[PauseMeasuring at " + lastTimestamp.ToString("F3", CultureInfo.InvariantCulture) + "s]");
            accelProcessor.RequestRestart();
        }

        /// <summary>
        /// Tags and increments "Tag number" for new tag.
        /// </summary>
        public void TagIncrement()
        {
            eventLog.Add("[TagIncrement at " + lastTimestamp.ToString("F3", CultureInfo.InvariantCulture) + "s]");
            accelProcessor.MarkPause();
        }

        /// <summary>
        /// Add a data sample to the engine.
        /// </summary>
        public bool AddSensorSample(SensorType type, double[] values, double timestamp, double temperature = 0)
        {
            // Once the stream has ended, every sample is refused until Reset runs.
            if (streamEnd)
                return false;

            // Validate data array dimensions
            if (values.Length != 3)
                return false;

            // Modify timestamps so they start at 0
            if (double.IsNaN(firstTimestamp))
                firstTimestamp = timestamp;

            // Rebases times to the first accepted sample. If the first sample came at 1000.5 and
            // this one at 1002.0, the stored time is 1.5.
            timestamp -= firstTimestamp;
            // Kept so the action log entries carry the stream time of the latest sample.
            lastTimestamp = timestamp;

            // Stays false for any SensorType other than GYRO or ACCEL. Such a sample still sets
            // the time origin and lastTimestamp.
            bool addedOK = false;

            // Check for non-finite values and correct them
            for (int i = 0; i < 3; i++)
            {
                // Infinite components are replaced with NaN in the caller's own array, because
                // arrays are passed by reference. NaN values are left as they are.
                if (double.IsInfinity(values[i]))
                    values[i] = double.NaN;
            }

            if (type == SensorType.GYRO)
            {
                addedOK = gyroProcessor.PushGyroSample(values, timestamp, temperature);

                if (addedOK)
                {
                    // EvaluateStationary is called only after a gyro sample is accepted. peakValue
                    // keeps the largest value returned so far, and that running maximum is passed
                    // to the measurement processor on each accepted accelerometer sample.
                    double maxAccel = gyroProcessor.EvaluateStationary();
                    if (maxAccel > peakValue)
                        peakValue = maxAccel;

                    // dataReceived is never reset, so FirstData fires once per engine, on the
                    // first accepted sample of either type.
                    if (!dataReceived)
                    {
                        dataReceived = true;
                        FirstData?.Invoke(this, true);
                    }
                } else
                {
                    // A refused sample ends the stream either way. MissingSamples is raised only
                    // if no CorruptData error has already been reported through RaiseError, so a
                    // corrupt stream produces a single error.
                    if (dataCorrupt)
                        streamEnd = true;
                    else
                    {
                        streamEnd = true;
                        BravodexErrorArgs e = new BravodexErrorArgs();
                        e.ErrorType = BravodexErrorArgs.BravodexErrorType.MissingSamples;
                        RaiseError(e);
                    }
                }
            } else if (type == SensorType.ACCEL)
            {
                addedOK = accelProcessor.AddSample(values, timestamp, temperature);

                if (addedOK)
                {
                    // Update runs after every accepted accelerometer sample and uses the peak
                    // gathered from gyro samples so far. It is the path by which the processor can
                    // reach PublishResult.
                    accelProcessor.Update(peakValue);

                    if (!dataReceived)
                    {
                        dataReceived = true;
                        FirstData?.Invoke(this, true);
                    }
                }
                else
                {
                    if (dataCorrupt)
                        streamEnd = true;
                    else
                    {
                        streamEnd = true;
                        BravodexErrorArgs e = new BravodexErrorArgs();
                        e.ErrorType = BravodexErrorArgs.BravodexErrorType.MissingSamples;
                        RaiseError(e);
                    }
                }
            }

            // Returns true only when the sample passed the checks and was accepted by its
            // processor.
            return addedOK;
        }

        /// <summary>
        /// Returns the most recent BravodexResult.
        /// </summary>
        /// <returns>Up-to-date BravodexResult.</returns>
        public BravodexResult GetResult()
        {
            // Returns null until the first PublishResult call. It is not cleared by Reset.
            return currentResult;
        }

        /// <summary>
        /// Returns debug data formatted correctly.
        /// </summary>
        public string GetDebugData()
        {
            // Ending the stream here freezes the processor data being dumped. Later samples are
            // refused until Reset.
            streamEnd = true;
            StringBuilder sb = new StringBuilder();
            sb.Append(StringTable.Lookup(14239));
            sb.Append(StringTable.Lookup(14212));
            // The text header has one value per line, each ending in debugEndl, with section
            // labels from StringTable between groups.
            sb.Append(options.DevModel.SizeToCSV());
            sb.Append(options.Latitude.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(options.Longitude.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(options.Altitude.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(accelProcessor.GetWindowSize().ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(gyroProcessor.GetWindowLength().ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(StringTable.Lookup(14218));
            sb.Append(accelProcessor.GetPointCount().ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(gyroProcessor.SampleCount().ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(StringTable.Lookup(14221));
            sb.Append(StringTable.Lookup(14198));
            // The accelerometer, gyro and magnetometer calibration arrays are written in that
            // order, with debugEndl as the separator.
            sb.Append(ArrayFormatter.FormatToString(options.DevModel.ImuCalData_Accel, debugEndl));
            sb.Append(ArrayFormatter.FormatToString(options.DevModel.ImuCalData_Gyro, debugEndl));
            sb.Append(ArrayFormatter.FormatToString(options.DevModel.ImuCalData_Mag, debugEndl));
            sb.Append(options.DevModel.SampleFreq_Accel.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(options.DevModel.SampleFreq_Gyro.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(options.MinDurationCal.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(options.MinDurationFL.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(options.MinDurationSL.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(options.MinDurationPL.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(options.DeadBandTime.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(options.AutoFinish.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(options.DevModel.accelStaticThresh.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(options.DevModel.gyroStaticThresh.ToString(CultureInfo.InvariantCulture) + debugEndl);
            sb.Append(debugFlag ? StringTable.Lookup(14183) : StringTable.Lookup(14218));
            sb.AppendLine();
            // Both processors append their raw dumps to the same builder: gyro samples first, then
            // measurement points, all before the JSON block.
            gyroProcessor.AppendSampleDump(ref sb);
            accelProcessor.DumpPoints(ref sb);
                        
            // The JSON block follows the text dump. JObject.Add throws if a property name repeats,
            // so any new entry needs a name not already used here.
            JObject jsonAppData = new JObject();
            jsonAppData.Add("MeasurementType", (int)options.MeasurementType);
            jsonAppData.Add("DevModel", options.DevModel.IsBravodexOne);
            jsonAppData.Add("DevModelNo", options.DevModel.IsPro);
            jsonAppData.Add("FlagBravodexStick", options.DevModel.FlagBravodexStick);
            jsonAppData.Add("Version", Version);
            jsonAppData.Add("FilterType", options.FilterType.ToString());
            jsonAppData.Add("Ignored", false);
            jsonAppData.Add("QHS2Mode", options.QHS2Mode.ToString());
            jsonAppData.Add("VHS2Mode", options.VHS2Mode.ToString());
            jsonAppData.Add("VErrMode", options.VErrMode.ToString());
            jsonAppData.Add("PausedTime", options.DescribeFlightPoints());
            jsonAppData.Add("MaxMoveTimeWarn", options.MaxMoveTimeWarn);
            jsonAppData.Add("ImuToMeasPoint", ArrayFormatter.FormatToString(options.DevModel.ImuToMeasPoint, ""));
            jsonAppData.Add("ImuBFCorrectQ", ArrayFormatter.FormatToString(options.DevModel.ImuBFCorrectQ, ""));
            jsonAppData.Add("VHS2DiscontinuityOverride", options.VHS2DiscontinuityOverride.ToString(CultureInfo.InvariantCulture));
            if (options.VHS2DiscontinuityOverride)
            {
                // The two discontinuity thresholds appear only when the override is on, formatted
                // with a StringTable format string.
                jsonAppData.Add("VHS2DiscontinuityMinVOffset", options.VHS2DiscontinuityMinVOffset.ToString(StringTable.Lookup(13450), CultureInfo.InvariantCulture));
                jsonAppData.Add("VHS2DiscontinuityMinAStep", options.VHS2DiscontinuityMinAStep.ToString(StringTable.Lookup(13450), CultureInfo.InvariantCulture));
            }

            jsonAppData.Add("AbfHSUseNewAlgo", options.AbfHSUseNewAlgo.ToString(CultureInfo.InvariantCulture));
            jsonAppData.Add("AlfHSUseNewAlgo", options.AlfHSUseNewAlgo.ToString(CultureInfo.InvariantCulture));

            // ForcedMeasTypes is left out entirely when there are no pause indices.
            if (accelProcessor.pauseIndices.Count > 0)
                jsonAppData.Add("ForcedMeasTypes", JsonConvert.SerializeObject(accelProcessor.pauseIndices));

            jsonAppData.Add("OptionA", options.OptionA);
            jsonAppData.Add("OptionB", options.OptionB);
            jsonAppData.Add("CrashImpactLowThreshold", options.CrashImpactLowThreshold);
            jsonAppData.Add("CrashImpactHighThreshold", options.CrashImpactHighThreshold);
            jsonAppData.Add("RotateTooFastLowThreshold", options.RotateTooFastLowThreshold);
            jsonAppData.Add("RotateTooFastHighThreshold", options.RotateTooFastHighThreshold);
            jsonAppData.Add("AverageSpeedLowThreshold1", options.AverageSpeedLowThreshold1);
            jsonAppData.Add("AverageSpeedLowThreshold2", options.AverageSpeedLowThreshold2);
            jsonAppData.Add("AverageSpeedTimeAllowance", options.AverageSpeedTimeAllowance);
            jsonAppData.Add("AverageSpeedMinDistance1", options.AverageSpeedMinDistance1);
            jsonAppData.Add("AverageSpeedMinDistance2", options.AverageSpeedMinDistance2);
            jsonAppData.Add("AverageSpeedMinTime", options.AverageSpeedMinTime);
            jsonAppData.Add("DitheringThresholdTime", options.DitheringThresholdTime);
            jsonAppData.Add("DitheringThresholdSpeed", options.DitheringThresholdSpeed);
            jsonAppData.Add("MaxBodyZRotationThreshold", options.MaxBodyZRotationThreshold);
            // Pitch and roll limits are kept in radians but reported in degrees, so 0.5236 rad
            // appears as about 30.
            jsonAppData.Add("ExcessPitchRollLimit1", options.ExcessPitchRollLimit1_Rad * 180.0 / System.Math.PI);
            jsonAppData.Add("ExcessPitchRollLimit2", options.ExcessPitchRollLimit2_Rad * 180.0 / System.Math.PI);
            jsonAppData.Add("ExcessPitchRollLimit0", options.ExcessPitchRollLimit0_Rad * 180.0 / System.Math.PI);
            jsonAppData.Add("ExcessPitchRollOption", options.ExcessPitchRollOption);
            // SerializeObject returns a string, so this entry and the other serialized ones are
            // stored as JSON text nested inside a string value.
            jsonAppData.Add("BravodexEngineOptions", JsonConvert.SerializeObject(options));
            jsonAppData.Add("DebugEvents", JsonConvert.SerializeObject(eventLog));
            // Each count is written next to the serialized list it counts.
            jsonAppData.Add("IMUQ Count", gyroProcessor.InterpolatedGaps.Count);
            jsonAppData.Add("MPMQ Count", accelProcessor.Discontinuities.Count);
            jsonAppData.Add("IMUQ", JsonConvert.SerializeObject(gyroProcessor.InterpolatedGaps));
            jsonAppData.Add("MPMQ", JsonConvert.SerializeObject(accelProcessor.Discontinuities));
            jsonAppData.Add("StationaryDetectAlgorithm", options.StationaryDetectAlgorithm.ToString());
            jsonAppData.Add("SdaExp_UseMaxSlide", options.SdaExperimentalConfig.UseMaxSlide);
            jsonAppData.Add("SdaExp_SlideWindow", options.SdaExperimentalConfig.SlideWindow);
            jsonAppData.Add("SdaExp_CoeffsNonStickAccel", JsonConvert.SerializeObject(options.SdaExperimentalConfig.CoeffsNonStickAccel));
            jsonAppData.Add("SdaExp_CoeffsNonStickGyro", JsonConvert.SerializeObject(options.SdaExperimentalConfig.CoeffsNonStickGyro));
            jsonAppData.Add("SdaExp_CoeffsStickAccel", JsonConvert.SerializeObject(options.SdaExperimentalConfig.CoeffsStickAccel));
            jsonAppData.Add("SdaExp_CoeffsStickGyro", JsonConvert.SerializeObject(options.SdaExperimentalConfig.CoeffsStickGyro));
            jsonAppData.Add("Metadata", metadata);

            // JObject.ToString writes indented JSON. A blank line then closes the dump.
            sb.AppendLine(jsonAppData.ToString());
            sb.AppendLine();

            return sb.ToString();
        }
        
        /// <summary>
        /// Gates FirstData so it is raised once.
        /// </summary>
        private bool dataReceived;
        private double firstTimestamp;
        private BravodexResult currentResult;
        internal OrientationTracker gyroProcessor;
        internal MeasurementProcessor accelProcessor;
        private string metadata;
        /// <summary>
        /// Set when a processor refuses a sample or when GetDebugData runs. While set,
        /// AddSensorSample returns false.
        /// </summary>
        private bool streamEnd;
        internal BravodexEngineOptions options;
        internal bool useAlternateMode;
        internal bool debugFlag;
        /// <summary>
        /// The running maximum of EvaluateStationary results, starting at 0, so negative results
        /// never replace it.
        /// </summary>
        internal double peakValue = 0;
        /// <summary>
        /// Set only by RaiseError for CorruptData and cleared by Reset. It suppresses the
        /// MissingSamples error in AddSensorSample.
        /// </summary>
        private bool dataCorrupt;
        /// <summary>
        /// The rebased time of the latest sample, used only to stamp action log entries. It stays 0
        /// before any sample arrives.
        /// </summary>
        private double lastTimestamp = 0;
        private static readonly string debugEndl = StringTable.Lookup(14216);

        private void Init()
        {
            // Set only for Calibration and never cleared, so the choice is fixed by the options at
            // construction.
            if (options.MeasurementType == BravodexModes.Calibration)
                useAlternateMode = true;

            // Both processors get this engine as a back-reference, through which they reach
            // options, flags, RaiseError and PublishResult.
            gyroProcessor = new OrientationTracker(this);
            accelProcessor = new MeasurementProcessor(this);
            
            // Reset also sets the NaN time origin that timestamp rebasing depends on.
            Reset();
        }

        internal void RaiseError(BravodexErrorArgs args)
        {

            // The flag must be set before handlers run, so a sample refused later ends the stream
            // without also reporting MissingSamples.
            if (args.ErrorType == BravodexErrorArgs.BravodexErrorType.CorruptData)
                dataCorrupt = true;

            // Handlers run on the calling thread, before RaiseError returns.
            Error?.Invoke(this, args);
        }

        internal void PublishResult(bool Stationary, StatusFlag Status, BravodexResult Result, bool statusHasChanged, bool paused, int tagNumber)
        {
            BravodexEventArgs args = new BravodexEventArgs();

            args.Stationary = Stationary;
            args.Status = Status;
            args.Result = Result;
            args.StatusHasChanged = statusHasChanged;
            args.Paused = paused;
            args.TagNumber = tagNumber;
            // currentResult is updated on the calling thread before the task starts, so GetResult
            // sees the new result even before any handler runs.
            currentResult = Result;

            // Handlers run on a separate task scheduled on the current TaskScheduler. Successive
            // updates can therefore reach handlers concurrently or out of order, and handler
            // exceptions stay in the task instead of reaching the caller.
            Task task = new Task(() => BravodexUpdate?.Invoke(this, args));
            task.Start();
        }
    }
}
