using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BravaFen.Utils;

namespace BravaFen
{
	internal class MeasurementProcessor
	{
		/// <summary>
		/// Every sample in time order. segments, processIndex and lastProcessedIndex hold indices
		/// into this list, so entries are appended and rewritten in place; only Reset empties it,
		/// and InterpolateGaps may cut it down to the newest sample.
		/// </summary>
		internal List<MotionSample> Points;

		/// <summary>
		/// Source of options and of gyroProcessor, and receiver of RaiseError and PublishResult;
		/// most thresholds are read from engine.options at the moment they are used.
		/// </summary>
		private BravodexEngine engine;

		/// <summary>
		/// Stationary locations found so far, oldest first. Row and Column are inclusive sample
		/// indices, Scale and Limit their timestamps, Direction the average acceleration over
		/// Row..Column and Weight its norm.
		/// </summary>
		private List<IdentifiedItem> segments;

		/// <summary>
		/// Measured points in output order; UpdateResult assigns this list to
		/// result.InternalPoints, and ConfirmPauseSegment removes entries by the Id of segments it
		/// locks.
		/// </summary>
		private List<BravodexInternalPoint> measuredPoints;

		private BravodexResult result;

		/// <summary>
		/// Set whenever something worth publishing changed; Update publishes and clears it, and the
		/// methods that publish directly clear it too.
		/// </summary>
		private bool resultChanged;

		/// <summary>
		/// Passed to PublishResult with the result; set on status transitions and cleared together
		/// with resultChanged.
		/// </summary>
		private bool interfaceUpdate;

		/// <summary>
		/// Stationary flag last reported to PublishResult, changed when the locked state of
		/// processed samples flips.
		/// </summary>
		private bool isStationary;

		/// <summary>
		/// While set, new pause segments are created locked, so BeginSegment skips their
		/// corrections, and stick samples carry their previous correction instead of being
		/// integrated.
		/// </summary>
		private bool restartRequested;

		/// <summary>
		/// Set by ConfirmRestart outside Waiting_to_restart_moving; the next validated pause
		/// location then clears both restart flags and unfreezes the gyro processor.
		/// </summary>
		private bool restartConfirmed;

		/// <summary>
		/// Set only by RestartMeasurement; new samples are built with it, and quaternions written
		/// to points pass through ConjugateSandwich while it is on.
		/// </summary>
		private bool gimbalMode;

		/// <summary>
		/// At most one warning waiting for the next pause point; AddPausePoint attaches and clears
		/// it, and the start of a new movement in HandleMovingSample discards it.
		/// </summary>
		private BravodexWarning pendingWarning;

		/// <summary>
		/// Number of midpoint samples AddSample has inserted since the last reset.
		/// </summary>
		private int interpolatedCount;

		/// <summary>
		/// Assigned only on the filter path when the first filter is disabled: the smaller of the
		/// pause-location and first-location minimum durations, in samples.
		/// </summary>
		private int minStationarySamples;

		/// <summary>
		/// Zero selects per-sample classification in DetectStationaryPoints; a positive value
		/// classifies a trailing window of that many samples around its mean.
		/// </summary>
		private int meanWindowSamples;

		/// <summary>
		/// Next sample fed to the stationary detector; on the filter path it runs Order samples
		/// ahead of the sample being classified, on the window path it is the start of the next
		/// window.
		/// </summary>
		private int processIndex;

		/// <summary>
		/// Sample index where ProcessPoints resumes; finished samples have HasAccel cleared and are
		/// skipped when met again.
		/// </summary>
		private int lastProcessedIndex;

		/// <summary>
		/// Length of the current run of consecutive locked samples, so the current index minus this
		/// value is the first sample of the run.
		/// </summary>
		private int stationaryCount;

		/// <summary>
		/// Current step of the measurement state machine. It is also stamped onto samples, and
		/// HandleStationarySample switches on the sample's copy rather than on this field.
		/// </summary>
		private StatusFlag status;

		/// <summary>
		/// Value AppendPoint stamps onto new samples; SetStickRange and SetStickFrom change it
		/// together with the samples they touch.
		/// </summary>
		private bool isStick;

		/// <summary>
		/// Measured points added by AddPausePoint, the origin point included; UpdateResult extends
		/// paths only once this exceeds two.
		/// </summary>
		private int pointCount;

		/// <summary>
		/// Largest spacing still accepted as a normal step, e.g. 0.01 s at 100 Hz with a tolerance
		/// of 0.5 gives 0.015 s.
		/// </summary>
		private double maxSampleGap;

		private double samplePeriod;

		private double sampleFrequency;

		/// <summary>
		/// World vertical used by the dithering check in AddPausePoint.
		/// </summary>
		private double[] verticalAxis = new double[3] { 0.0, 0.0, 1.0 };

		/// <summary>
		/// Timestamp of the newest classified sample, or -1 before any; ProcessPoints never goes
		/// past it.
		/// </summary>
		private double lastDetectedTime;

		/// <summary>
		/// A deviation below this counts as static on that axis.
		/// </summary>
		private double staticThreshold;

		/// <summary>
		/// A deviation from staticThreshold up to below this counts as near-static; anything larger
		/// counts as moving.
		/// </summary>
		private double nearStaticThreshold;

		private double maxAccel;

		/// <summary>
		/// Samples trimmed from each edge of a stationary run before it becomes a location, e.g.
		/// 0.1 s at 100 Hz gives 10.
		/// </summary>
		private int deadBandSamples;

		/// <summary>
		/// Samples after the end of the previous location that are left out of the jerk sums in
		/// ComputeSegmentCorrections.
		/// </summary>
		private int noJerkSamples;

		/// <summary>
		/// One filter per axis on the standard detection path; filters[0].Order is taken as the
		/// delay for all three.
		/// </summary>
		private Filter[] filters;

		/// <summary>
		/// Tag given to new points; MarkPause increments it, and ProcessCalibrationSamples
		/// overwrites it with the face class.
		/// </summary>
		private int currentTag;

		/// <summary>
		/// measuredPoints.Count at each MarkPause call.
		/// </summary>
		internal List<int> pauseIndices;

		/// <summary>
		/// One flag per face tag 1 to 6; calibration is complete once all are set.
		/// </summary>
		private bool[] facesCalibrated;

		/// <summary>
		/// Timestamp and axis of each value InterpolateGaps filled in; entries are only ever added.
		/// </summary>
		internal List<(double, int)> Discontinuities = new List<(double, int)>();

		/// <summary>
		/// Default limit for IsNearVertical; 0.16 accepts a normalized first component above about
		/// 0.987 in magnitude.
		/// </summary>
		internal const double DefaultTiltLimit = 0.16;

		/// <summary>
		/// Path type given to paths that UpdateResult creates or extends.
		/// </summary>
		private BravodexPath.BravodexPathType pathType;

		/// <summary>
		/// Coefficients for entering the stationary state on the window path, chosen by whether the
		/// device is a stick.
		/// </summary>
		internal SdaExperimentalCoeffs ActiveCoeffs;

		/// <summary>
		/// Coefficients passed to IsMovingWindow; they are already ScaleByHysteresis output, and
		/// IsMovingWindow applies ScaleByHysteresis to them once more.
		/// </summary>
		internal SdaExperimentalCoeffs ActiveCoeffsScaled;

		/// <summary>
		/// Combined state carried from one window to the next; it selects which test
		/// ClassifyAxisWindow applies.
		/// </summary>
		internal StationaryEnum StationaryState;

		/// <summary>
		/// Per-axis copy of the current window, reused by every FFT call.
		/// </summary>
		internal double[][] AxisWindows;

		internal double[][] AxisScratch;

		/// <summary>
		/// 128 samples at 200 Hz, otherwise 64.
		/// </summary>
		internal int WindowLength;

		/// <summary>
		/// Step between window starts; halved for 64-sample windows, e.g. 32 becomes 16.
		/// </summary>
		internal int WindowSlide;

		/// <summary>
		/// Scratch arrays for the per-axis median in GetAverage, sized in InitializeDetection for
		/// the longest location and grown by GetAverage when a range is longer.
		/// </summary>
		internal double[] SortBufferX;

		internal double[] SortBufferY;

		internal double[] SortBufferZ;

		/// <summary>
		/// Reads the device rate and thresholds once, then Reset builds the remaining state; only
		/// RestartMeasurement reads sampleFrequency again.
		/// </summary>
		public MeasurementProcessor(BravodexEngine engine)
		{
			this.engine = engine;
			sampleFrequency = this.engine.options.DevModel.SampleFreq_Accel;
			staticThreshold = this.engine.options.DevModel.accelStaticThresh;
			nearStaticThreshold = this.engine.options.DevModel.accelNearStaticThresh;
			maxAccel = this.engine.options.DevModel.MaxAccelMS2;
			Points = new List<MotionSample>();
			segments = new List<IdentifiedItem>();
			measuredPoints = new List<BravodexInternalPoint>();
			Reset();
		}

		/// <summary>
		/// Returns every field to the start of a measurement and rebuilds the detector. Points is
		/// emptied, so indices held elsewhere no longer apply. samplePeriod must be set before the
		/// sample counts below and before InitializeDetection, which both divide by it.
		/// </summary>
		public void Reset()
		{
			Points.Clear();
			Points.TrimExcess();
			segments.Clear();
			segments.TrimExcess();
			measuredPoints = new List<BravodexInternalPoint>();
			samplePeriod = 1.0 / sampleFrequency;
			maxSampleGap = samplePeriod * (1.0 + engine.options.DevModel.gyroDtTolerance);
			lastDetectedTime = -1.0;
			resultChanged = false;
			interfaceUpdate = false;
			isStationary = false;
			restartRequested = false;
			restartConfirmed = false;
			gimbalMode = false;
			pendingWarning = null;
			interpolatedCount = 0;
			deadBandSamples = (int)Math.Round(engine.options.DeadBandTime / samplePeriod);
			// NoJerkWindow is multiplied by the rate, e.g. 0.2 at 100 Hz gives 20 samples.
			noJerkSamples = (int)Math.Round(engine.options.NoJerkWindow * sampleFrequency);
			lastProcessedIndex = 0;
			stationaryCount = 0;
			pointCount = 0;
			currentTag = 0;
			pauseIndices = new List<int>();
			facesCalibrated = new bool[6];
			// Alternate mode starts by waiting for a calibration location, otherwise for the first
			// location.
			status = ((!engine.useAlternateMode) ? StatusFlag.Waiting_for_valid_first_location : StatusFlag.Waiting_for_valid_calibration_location);
			isStick = true;
			result = new BravodexResult();
			result.Mode = engine.options.MeasurementType;
			result.DevModel = engine.options.DevModel;
			result.ProjectionMode = engine.options.ProjectionMode;
			// Smooth traces are used when flight points are produced, straight segments otherwise.
			if (engine.options.FlightPointsEnabled)
			{
				pathType = BravodexPath.BravodexPathType.SmoothTrace;
			}
			else
			{
				pathType = BravodexPath.BravodexPathType.Dot2Dot;
			}
			InitializeDetection();
		}

		/// <summary>
		/// Reports the filter order on the standard path and NaN on the window path.
		/// </summary>
		public double GetWindowSize()
		{
			if (engine.options.StationaryDetectAlgorithm == BravodexEngineOptions.StationaryDetectAlgorithmEnum.Standard)
			{
				return filters[0].Order;
			}

			return double.NaN;
		}

		public int GetPointCount()
		{
			return Points.Count;
		}

		/// <summary>
		/// Appends each sample as CSV to builder, in time order.
		/// </summary>
		public void DumpPoints(ref System.Text.StringBuilder builder)
		{
			foreach (MotionSample item in Points)
			{
				item.WriteCsv(ref builder);
			}
		}

		/// <summary>
		/// LastLeg is refused and the current type kept; any other type applies to paths
		/// UpdateResult creates or extends afterwards.
		/// </summary>
		public bool TrySetPathType(BravodexPath.BravodexPathType type)
		{
			if (type == BravodexPath.BravodexPathType.LastLeg)
			{
				return false;
			}

			pathType = type;
			return true;
		}

		/// <summary>
		/// Later points get the incremented tag, and the stored index marks where in measuredPoints
		/// the new tag begins.
		/// </summary>
		public void MarkPause()
		{
			currentTag++;
			pauseIndices.Add(measuredPoints.Count);
		}

		/// <summary>
		/// Rolls back to the previous pause. candidate is the newest selected unlocked segment and
		/// previous the newest such segment with a lower Id; every segment with a higher Id than
		/// previous, candidate included, is locked, its points dropped, and previous reactivated in
		/// the gyro processor. Without a previous segment nothing is locked; without a candidate
		/// nothing happens at all. It then requests a restart and publishes at once rather than
		/// waiting for Update.
		/// </summary>
		public void ConfirmPauseSegment()
		{
			IdentifiedItem candidate = segments.FindLast((IdentifiedItem item) => item.IsSelected && !item.IsLocked);
			if (candidate == null)
			{
				return;
			}

			IdentifiedItem previous = segments.FindLast((IdentifiedItem item) => item.IsSelected && !item.IsLocked && item.Id < candidate.Id);
			if (previous != null)
			{
				List<IdentifiedItem> newer = segments.FindAll((IdentifiedItem item) => item.Id > previous.Id);
				if (newer != null)
				{
					foreach (IdentifiedItem segment in newer)
					{
						segment.IsLocked = true;
						measuredPoints.RemoveAll((BravodexInternalPoint mip) => mip.ID == segment.Id);
					}
				}

				engine.gyroProcessor.ActivateSegment(previous);
			}

			restartRequested = true;
			resultChanged = true;
			engine.gyroProcessor.Freeze();
			result.ResetAutoIgnore();
			UpdateResult();
			engine.PublishResult(isStationary, status, result, true, restartRequested, currentTag);
			resultChanged = false;
			interfaceUpdate = false;
		}

		/// <summary>
		/// ByUser becomes the IsIgnored value, so passing false clears the flag; an unknown ID
		/// changes nothing, and a match republishes immediately.
		/// </summary>
		public void SetPointIgnored(BravodexPoint point, bool ByUser = true)
		{
			BravodexInternalPoint internalPoint = measuredPoints.Find((BravodexInternalPoint mip) => mip.ID == point.ID);
			if (internalPoint != null)
			{
				internalPoint.IsIgnored = ByUser;
				UpdateResult();
				engine.PublishResult(isStationary, status, result, true, restartRequested, currentTag);
				resultChanged = false;
				interfaceUpdate = false;
			}
		}

		/// <summary>
		/// Freezes the gyro processor and flags the result so that the next Update publishes the
		/// request; ConfirmRestart completes it.
		/// </summary>
		public void RequestRestart()
		{
			restartRequested = true;
			resultChanged = true;
			engine.gyroProcessor.Freeze();
		}

		/// <summary>
		/// Outside Waiting_to_restart_moving the confirmation is stored and acted on at the next
		/// validated pause location; in that state the request is dropped and the gyro processor
		/// resumes immediately.
		/// </summary>
		public void ConfirmRestart()
		{
			if (status != StatusFlag.Waiting_to_restart_moving)
			{
				restartConfirmed = true;
			}
			else
			{
				restartRequested = false;
				resultChanged = true;
				engine.gyroProcessor.Unfreeze();
			}
		}

		/// <summary>
		/// Returns false only for a corrupt sample or for a long gap when CanStartSegment refuses
		/// it. Duplicate or backwards timestamps are skipped but still return true.
		/// </summary>
		internal bool AddSample(double[] Acceleration, double Timestamp, double GimbalAngle = 0.0)
		{
			bool accepted = true;
			MotionSample sample = new MotionSample();
			sample.SetFrom(Acceleration, true, gimbalMode);
			sample.Timestamp = Timestamp;
			// CheckAcceleration may zero axes of the sample's Current values before the warning is
			// inspected.
			BravodexWarning warning = CheckAcceleration(sample.Current, maxAccel);
			if (warning != null)
			{
				if (warning.WarningType == BravodexWarning.BravodexWarningType.CorruptDataAcc)
				{
					BravodexErrorArgs e = new BravodexErrorArgs
					{
						ErrorType = BravodexErrorArgs.BravodexErrorType.CorruptData
					};
					engine.RaiseError(e);
					return false;
				}

				// Only the first saturation while no warning is pending raises an error, and the
				// held warning keeps that sample's timestamp.
				if (pendingWarning == null)
				{
					BravodexErrorArgs e2 = new BravodexErrorArgs
					{
						ErrorType = BravodexErrorArgs.BravodexErrorType.SaturationAccel
					};
					engine.RaiseError(e2);
					warning.Timestamp = Timestamp;
					pendingWarning = warning;
				}
			}

			if (Points.Count == 0)
			{
				AppendPoint(sample);
			}
			else
			{
				double gap = Timestamp - Points[Points.Count - 1].Timestamp;
				// A gap of zero or less means a repeated or out-of-order timestamp; the sample is
				// skipped.
				if (gap <= 0.0)
				{
					accepted = true;
				}
				else if (gap < maxSampleGap)
				{
					AppendPoint(sample);
				}
				else if (gap > maxSampleGap && gap < 4.0 * maxSampleGap)
				{
					// Gaps above maxSampleGap and below four times it are filled with a midpoint,
					// and the same sample is offered again until the gap fits. With maxSampleGap
					// 0.015 s, a 0.04 s gap gets midpoints 0.02 s and 0.03 s after the previous
					// sample, then the sample itself 0.01 s later.
					MotionSample midpoint = MotionSample.Interpolate(Points[Points.Count - 1], sample, (Timestamp + Points[Points.Count - 1].Timestamp) / 2.0);
					AppendPoint(midpoint);
					interpolatedCount++;
					accepted = AddSample(Acceleration, Timestamp, GimbalAngle);
				}
				else if (CanStartSegment())
				{
					// Reached for longer gaps and for a gap exactly equal to maxSampleGap; such a
					// sample is kept only when CanStartSegment allows it.
					AppendPoint(sample);
				}
				else
				{
					accepted = false;
				}
			}

			return accepted;
		}

		/// <summary>
		/// Stamps the current stick flag and status and records the spacing from the previous
		/// sample, giving the first sample the nominal period. Any failure is rethrown as an
		/// Exception with a string-table message and the original as inner exception.
		/// </summary>
		internal void AppendPoint(MotionSample sample)
		{
			try
			{
				sample.IsStick = isStick;
				sample.Status = status;
				if (Points.Count > 0)
				{
					sample.SampleInterval = sample.Timestamp - Points[Points.Count - 1].Timestamp;
				}
				else
				{
					sample.SampleInterval = samplePeriod;
				}

				Points.Add(sample);
			}
			catch (Exception innerException)
			{
				throw new Exception(StringTable.Lookup(16097), innerException);
			}
		}

		/// <summary>
		/// Always true in alternate mode; otherwise true only in the three states that wait for a
		/// location or for movement.
		/// </summary>
		internal bool CanStartSegment()
		{
			bool result = engine.useAlternateMode;
			if (status == StatusFlag.Waiting_for_valid_first_location || status == StatusFlag.Waiting_to_restart_moving || status == StatusFlag.Waiting_to_start_moving)
			{
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Dispatches to the configured detector; both return the newest classified sample index,
		/// or -1 when there are too few samples.
		/// </summary>
		public double UpdateStationaryState()
		{
			if (engine.options.StationaryDetectAlgorithm == BravodexEngineOptions.StationaryDetectAlgorithmEnum.Standard)
			{
				return DetectStationaryPoints();
			}

			return DetectWindows();
		}

		/// <summary>
		/// Sets up the detector the options select and resets processIndex, so the next detection
		/// pass starts again at sample 0.
		/// </summary>
		private void InitializeDetection()
		{
			if (engine.options.StationaryDetectAlgorithm == BravodexEngineOptions.StationaryDetectAlgorithmEnum.Standard)
			{
				filters = Filter.CreateFilters(engine.options, sampleFrequency, 3);
				// An enabled filter means its output is classified sample by sample. Otherwise a
				// mean window is used, e.g. StatDetMeanDuration 0.2 s at 100 Hz gives 20 samples,
				// truncated rather than rounded.
				if (filters[0].IsEnabled)
				{
					meanWindowSamples = 0;
				}
				else
				{
					// Both durations are rounded to samples: 0.5 s and 1.0 s at 100 Hz give 50 and
					// 100, so minStationarySamples is 50.
					int pauseSamples = (int)Math.Round(engine.options.MinDurationPL / samplePeriod);
					int firstSamples = (int)Math.Round(engine.options.MinDurationFL / samplePeriod);
					minStationarySamples = Math.Min(firstSamples, pauseSamples);
					meanWindowSamples = (int)(engine.options.StatDetMeanDuration / samplePeriod);
				}
			}
			else
			{
				// Rates within 0.1 Hz of 200 get 128-sample windows, all others 64.
				WindowLength = ((Math.Abs(engine.options.DevModel.SampleFreq_Accel - 200.0) < 0.1) ? 128 : 64);
				WindowSlide = engine.options.SdaExperimentalConfig.SlideWindow;
				if (WindowLength == 64)
				{
					WindowSlide /= 2;
				}

				AxisWindows = new double[3][];
				AxisScratch = new double[3][];
				for (int i = 0; i < 3; i++)
				{
					AxisWindows[i] = new double[WindowLength];
					AxisScratch[i] = new double[WindowLength];
				}

				if (engine.options.DevModel.FlagBravodexStick)
				{
					ActiveCoeffs = engine.options.SdaExperimentalConfig.CoeffsStickAccel;
					ActiveCoeffsScaled = engine.options.SdaExperimentalConfig.CoeffsStickAccel.ScaleByHysteresis();
				}
				else
				{
					ActiveCoeffs = engine.options.SdaExperimentalConfig.CoeffsNonStickAccel;
					ActiveCoeffsScaled = engine.options.SdaExperimentalConfig.CoeffsNonStickAccel.ScaleByHysteresis();
				}

				StationaryState = StationaryEnum.Moving;
				// On this path DetectWindows overwrites Corrected[0] with ±1 labels, so an OptionB
				// of 1, which averages Corrected in GetAverage, is moved to mode 2, the per-axis
				// median of Current. OptionA gets the same change from 1 to 2, and both writes
				// alter the shared engine options.
				if (engine.options.OptionA == 1)
				{
					engine.options.OptionA = 2;
				}

				if (engine.options.OptionB == 1)
				{
					engine.options.OptionB = 2;
				}
			}

			// Sized for the longest allowed location: 100 Hz with maximum durations of 3 s and 5 s
			// gives 501 entries.
			int bufferLength = (int)Math.Round(engine.options.DevModel.SampleFreq_Accel * Math.Max(engine.options.MaxDurationPL, engine.options.MaxDurationFL)) + 1;
			SortBufferX = new double[bufferLength];
			SortBufferY = new double[bufferLength];
			SortBufferZ = new double[bufferLength];
			processIndex = 0;
		}

		/// <summary>
		/// Slides windows of WindowLength samples from processIndex in steps of WindowSlide. Each
		/// axis is classified on its own; all stationary gives stationary, none moving keeps the
		/// previous state, and any moving gives moving. E.g. 100 samples, length 64 and slide 16
		/// process windows at 0, 16 and 32, return 95 and leave processIndex at 48.
		/// </summary>
		public double DetectWindows()
		{
			int lastStart = Points.Count - WindowLength;
			if (lastStart < 0)
			{
				return -1.0;
			}

			int lastIndex = processIndex;
			while (processIndex <= lastStart)
			{
				StationaryEnum stateX = ClassifyAxisWindow(processIndex, 0, StationaryState);
				StationaryEnum stateY = ClassifyAxisWindow(processIndex, 1, StationaryState);
				StationaryEnum stateZ = ClassifyAxisWindow(processIndex, 2, StationaryState);
				StationaryEnum combined = StationaryEnum.Moving;
				bool moving = false;
				bool stationary = false;
				if (stateX == StationaryEnum.Stationary && stateY == StationaryEnum.Stationary && stateZ == StationaryEnum.Stationary)
				{
					combined = StationaryEnum.Stationary;
					stationary = true;
				}
				else if (stateX != StationaryEnum.Moving && stateY != StationaryEnum.Moving && stateZ != StationaryEnum.Moving)
				{
					combined = StationaryState;
				}
				else
				{
					combined = StationaryEnum.Moving;
					moving = true;
				}

				StationaryState = combined;
				// Only samples still at NA are labelled, so the first window covering a sample
				// decides it, with Corrected[0] set to +1 for moving and -1 for stationary. When
				// the state was merely kept, unlabelled samples default to moving.
				for (int i = 0; i < WindowLength; i++)
				{
					MotionSample sample = Points[processIndex + i];
					if (sample.StationaryState == StationaryEnum.NA)
					{
						if (moving)
						{
							sample.StationaryState = StationaryEnum.Moving;
							sample.Corrected[0] = 1.0;
						}
						else if (stationary)
						{
							sample.StationaryState = StationaryEnum.Stationary;
							sample.Corrected[0] = -1.0;
						}
						else if (sample.StationaryState == StationaryEnum.NA)
						{
							sample.StationaryState = StationaryEnum.Moving;
							sample.Corrected[0] = 1.0;
						}
					}
				}

				lastIndex = processIndex + WindowLength - 1;
				processIndex += WindowSlide;
			}

			// If no window fitted in this call, lastIndex is still the old processIndex, and that
			// sample's timestamp is reported.
			if (lastIndex >= 0)
			{
				lastDetectedTime = Points[lastIndex].Timestamp;
			}

			return lastIndex;
		}

		/// <summary>
		/// Copies one axis of the window into its buffer, takes the FFT magnitude with FftSharp and
		/// applies hysteresis. From moving, IsStationaryWindow must pass to switch; from any other
		/// state, IsMovingWindow must fire; otherwise PrevOut is returned unchanged.
		/// </summary>
		public StationaryEnum ClassifyAxisWindow(int start, int axis, StationaryEnum PrevOut)
		{
			for (int i = 0; i < WindowLength; i++)
			{
				AxisWindows[axis][i] = Points[start + i].Current[axis];
			}

			double[] spectrum = FftSharp.FFT.Magnitude(FftSharp.FFT.Forward(AxisWindows[axis]), true);
			if (PrevOut == StationaryEnum.Moving)
			{
				if (IsStationaryWindow(spectrum, ActiveCoeffs))
				{
					return StationaryEnum.Stationary;
				}
			}
			else if (IsMovingWindow(spectrum, ActiveCoeffsScaled))
			{
				return StationaryEnum.Moving;
			}

			return PrevOut;
		}

		/// <summary>
		/// Quiet when bins 1 and 2 stay within Dc1 and Dc2 and the mean and maximum over all bins
		/// from 1 up stay within Avg and Max. Bin 0 is excluded and equality still passes; e.g.
		/// bins 9, 1, 2, 3, 2 give mean 2 and maximum 3.
		/// </summary>
		internal static bool IsStationaryWindow(double[] DFTOutput, SdaExperimentalCoeffs c)
		{
			if (DFTOutput[1] > c.Dc1)
			{
				return false;
			}

			if (DFTOutput[2] > c.Dc2)
			{
				return false;
			}

			int length = DFTOutput.Length;
			double maximum = 0.0;
			double average = 0.0;
			for (int i = 1; i < length; i++)
			{
				if (DFTOutput[i] > maximum)
				{
					maximum = DFTOutput[i];
				}

				average += DFTOutput[i] / (length - 1);
			}

			if (average > c.Avg)
			{
				return false;
			}

			if (maximum > c.Max)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs the four tests of IsStationaryWindow against c after ScaleByHysteresis and reports
		/// movement as soon as any limit is exceeded.
		/// </summary>
		internal static bool IsMovingWindow(double[] DFTOutput, SdaExperimentalCoeffs c)
		{
			bool quiet = true;
			SdaExperimentalCoeffs scaled = c.ScaleByHysteresis();
			if (DFTOutput[1] > scaled.Dc1)
			{
				quiet = false;
			}

			if (DFTOutput[2] > scaled.Dc2)
			{
				quiet = false;
			}

			int length = DFTOutput.Length;
			double maximum = 0.0;
			double average = 0.0;
			for (int i = 1; i < length; i++)
			{
				if (DFTOutput[i] > maximum)
				{
					maximum = DFTOutput[i];
				}

				average += DFTOutput[i] / (length - 1);
			}

			if (average > scaled.Avg)
			{
				quiet = false;
			}

			if (maximum > scaled.Max)
			{
				quiet = false;
			}

			return !quiet;
		}

		/// <summary>
		/// Filters each axis with a delay of filters[0].Order samples: the output produced when
		/// sample n goes in becomes Corrected of sample n - Order, e.g. with Order 10, sample 10's
		/// input fills sample 0. Returns -1 before Order plus the mean window have arrived, or when
		/// nothing new was classified, and otherwise the newest classified index.
		/// </summary>
		public int DetectStationaryPoints()
		{
			if (Points.Count < filters[0].Order + meanWindowSamples)
			{
				return -1;
			}

			int lastIndex = -1;
			while (processIndex < Points.Count)
			{
				// The first sample is fed Order times to prime the filters, then once more by the
				// normal feed below.
				if (processIndex == 0)
				{
					for (int i = 0; i < filters[0].Order; i++)
					{
						for (int axis = 0; axis < 3; axis++)
						{
							filters[axis].Transform(Points[processIndex].Current[axis]);
						}
					}
				}

				// The first Order samples only feed the filters; nothing is classified for them.
				int index = processIndex - filters[0].Order;
				if (index < 0)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						filters[axis].Transform(Points[processIndex].Current[axis]);
					}

					processIndex++;
				}
				else
				{
					double[] corrected = Points[index].Corrected;
					for (int axis = 0; axis < 3; axis++)
					{
						corrected[axis] = filters[axis].Transform(Points[processIndex].Current[axis]);
					}

					// Window mode keeps in Previous the mean of Corrected over up to
					// meanWindowSamples samples ending at index and compares every axis of every
					// sample in the window with it. Near the start the window shrinks, e.g. index
					// 5 with 20 covers samples 0 to 5.
					if (meanWindowSamples > 0)
					{
						int windowCount = meanWindowSamples;
						int windowStart = index - meanWindowSamples + 1;
						if (windowStart < 0)
						{
							windowStart = 0;
							windowCount = index - windowStart + 1;
						}

						for (int axis = 0; axis < 3; axis++)
						{
							Points[index].Previous[axis] = 0.0;
						}

						for (int i = 0; i < windowCount; i++)
						{
							for (int axis = 0; axis < 3; axis++)
							{
								Points[index].Previous[axis] += Points[windowStart + i].Corrected[axis];
							}
						}

						for (int axis = 0; axis < 3; axis++)
						{
							Points[index].Previous[axis] /= windowCount;
						}

						int movingCount = 0;
						int staticCount = 0;
						int nearStaticCount = 0;
						for (int i = 0; i < windowCount; i++)
						{
							for (int axis = 0; axis < 3; axis++)
							{
								double deviation = Math.Abs(Points[index].Previous[axis] - Points[windowStart + i].Corrected[axis]);
								if (deviation < staticThreshold)
								{
									staticCount++;
								}
								else if (deviation < nearStaticThreshold)
								{
									nearStaticCount++;
								}
								else
								{
									movingCount++;
								}
							}
						}

						// One moving deviation makes the whole window moving; otherwise any
						// near-static one makes it near-stationary. The verdict goes to
						// UpdateStationary for every sample in the window, so earlier samples are
						// revisited.
						StationaryEnum state = StationaryEnum.NA;
						if (movingCount > 0)
						{
							state = StationaryEnum.Moving;
						}
						else if (nearStaticCount == 0)
						{
							state = StationaryEnum.Stationary;
						}
						else
						{
							state = StationaryEnum.NearStationary;
						}

						for (int i = 0; i < windowCount; i++)
						{
							Points[windowStart + i].UpdateStationary(state);
						}
					}
					else
					{
						// Per-sample mode compares the filtered value itself with the thresholds,
						// and a sample left stationary also loses its stick flag.
						int movingCount = 0;
						int staticCount = 0;
						int nearStaticCount = 0;
						for (int axis = 0; axis < 3; axis++)
						{
							if (Math.Abs(Points[index].Corrected[axis]) < staticThreshold)
							{
								staticCount++;
							}
							else if (Math.Abs(Points[index].Corrected[axis]) < nearStaticThreshold)
							{
								nearStaticCount++;
							}
							else
							{
								movingCount++;
							}
						}

						StationaryEnum state = StationaryEnum.NA;
						if (movingCount > 0)
						{
							state = StationaryEnum.Moving;
						}
						else if (nearStaticCount == 0)
						{
							state = StationaryEnum.Stationary;
						}
						else
						{
							state = StationaryEnum.NearStationary;
						}

						Points[index].UpdateStationary(state);
						if (Points[index].StationaryState == StationaryEnum.Stationary)
						{
							Points[index].IsStick = false;
						}
					}

					lastIndex = index;
					processIndex++;
				}
			}

			if (lastIndex >= 0)
			{
				lastDetectedTime = Points[lastIndex].Timestamp;
			}

			return lastIndex;
		}

		/// <summary>
		/// Repairs the NaN run just before the newest sample, which Update has checked is complete.
		/// The latest complete sample before it is the anchor, and each NaN axis is filled linearly
		/// up to the next sample with a value on that axis; e.g. anchor 1.0, two NaNs, then 4.0
		/// gives 2.0 and 3.0. Every filled value is logged in Discontinuities.
		/// </summary>
		public void InterpolateGaps()
		{
			int last = Points.Count - 1;
			int index = Points.Count - 2;
			if (index < 0 || last < 0)
			{
				return;
			}

			while (Points[index].HasNaN() && index > 0)
			{
				index--;
			}

			// No complete sample precedes the newest one, so the history is dropped and only the
			// newest sample kept.
			if (index == 0 && Points[index].HasNaN())
			{
				MotionSample item = Points.Last();
				Points.Clear();
				Points.Add(item);
				return;
			}

			int anchor = index;
			for (int j = index + 1; j < last; j++)
			{
				for (int axis = 0; axis < 3; axis++)
				{
					if (double.IsNaN(Points[j].Current[axis]))
					{
						int next;
						for (next = j + 1; next <= last && double.IsNaN(Points[next].Current[axis]); next++)
						{
						}

						double delta = Points[next].Current[axis] - Points[anchor].Current[axis];
						int span = next - anchor;
						for (int l = j; l < next; l++)
						{
							Points[l].Current[axis] = Points[anchor].Current[axis] + delta * (l - anchor) / span;
							Discontinuities.Add((Points[l].Timestamp, axis));
						}
					}
				}

				// anchor trails j by one, so the next NaN run interpolates from the sample just
				// filled or kept.
				anchor++;
			}
		}

		/// <summary>
		/// Processes what it can after samples were added; needs at least one sample, since Last
		/// throws on an empty list. A newest sample with NaN postpones all work until a complete
		/// one arrives. Gap repair, classification and the state machine must run in this order,
		/// each reading what the previous wrote. Always returns true.
		/// </summary>
		public bool Update(double TimeStamp)
		{
			if (Points.Last().HasNaN())
			{
				return true;
			}

			InterpolateGaps();
			UpdateStationaryState();
			if (!engine.useAlternateMode)
			{
				ProcessPoints(TimeStamp);
			}
			else
			{
				ProcessCalibrationSamples(TimeStamp);
			}

			if (resultChanged)
			{
				engine.PublishResult(isStationary, status, result, interfaceUpdate, restartRequested, currentTag);
				resultChanged = false;
				interfaceUpdate = false;
			}

			return true;
		}

		/// <summary>
		/// Walks unprocessed samples up to the newest classified time, attaching the gyro
		/// processor's orientation and advancing the state machine. HasAccel marks a sample still
		/// waiting for orientation and HasGyro one waiting for integration. Always returns false.
		/// </summary>
		public bool ProcessPoints(double TimeStamp)
		{
			double limitTime = Math.Min(TimeStamp, lastDetectedTime);
			// While a pause location is awaited, one mean window is held back, since window
			// classification still rewrites the states of that many earlier samples.
			if (status == StatusFlag.Waiting_for_valid_pause_location)
			{
				limitTime -= engine.options.StatDetMeanDuration;
			}

			int endIndex = FindIndexBefore(limitTime);
			int index = lastProcessedIndex;
			while (index < endIndex)
			{
				MotionSample sample = Points[index];
				if (sample.HasAccel)
				{
					// A null estimate means the gyro data for this time is not ready; processing
					// stops and resumes at this sample on the next call.
					SeriesData orientation = engine.gyroProcessor.GetStationaryEstimate(sample.Timestamp);
					if (orientation == null)
					{
						break;
					}

					sample.IsStable = orientation.IsInitialized;
					sample.AccelBuffers.Quaternion = orientation.Samples;
					sample.AccelBuffers.Gravity = QuaternionMath.QuaternionToEuler(orientation.Samples);
					sample.AccelBuffers.Rotation = QuaternionMath.QuaternionToMatrix(orientation.Samples);
					sample.HasAccel = false;
					sample.HasGyro = true;
					sample.HasMag = true;
					sample.HasPressure = true;
					// A sample is locked only when the accelerometer says stationary and the
					// orientation is initialised.
					sample.IsLocked = sample.StationaryState == StationaryEnum.Stationary && sample.IsStable;
					if (sample.IsLocked)
					{
						stationaryCount++;
						HandleStationarySample(index);
					}
					else
					{
						stationaryCount = 0;
						// HandleMovingSample can rewind: after a location closes, later samples
						// are flagged again and processing restarts after it, or at 0 after
						// RestartMeasurement; continue skips the increment so that index is
						// processed next.
						int resumeIndex = HandleMovingSample(index);
						if (resumeIndex < index)
						{
							index = resumeIndex;
							continue;
						}
					}

					// After the first location, stick samples either carry the previous sample's
					// correction, when the sample is valid or a restart is pending, or are
					// integrated with the last segment's Weight; sample 0 carries zeros.
					if (sample.IsStick && sample.Status != StatusFlag.Waiting_for_valid_first_location)
					{
						if (sample.IsValid || restartRequested)
						{
							if (index > 0)
							{
								for (int i = 0; i < 4; i++)
								{
									sample.AccelBuffers.Correction[i] = Points[index - 1].AccelBuffers.Correction[i];
								}
							}
							else
							{
								for (int j = 0; j < 4; j++)
								{
									sample.AccelBuffers.Correction[j] = 0.0;
								}
							}
						}
						else
						{
							IntegrateSample(index, segments.Last().Weight);
						}
					}

					sample.Count = stationaryCount;
					// A change in the locked state against the previous sample is what updates and
					// publishes isStationary.
					if (index > 0 && Points[index - 1].IsLocked != sample.IsLocked)
					{
						isStationary = sample.IsLocked;
						resultChanged = true;
					}

					lastProcessedIndex = index;
				}

				index++;
			}

			return false;
		}

		/// <summary>
		/// Integrates one sample in the HasGyro stage twice by trapezium, both times from the
		/// previous sample's values: the offset acceleration transformed by the sample's rotation
		/// matrix into Bias, and Bias into the four-part Correction. Sample 0 and samples still
		/// awaiting orientation are left alone; HasGyro is then cleared so the step is not
		/// repeated.
		/// </summary>
		private void IntegrateSample(int Count, double CumulativeStepLength)
		{
			if (Points[Count].HasAccel)
			{
				return;
			}

			if (Points[Count].HasGyro)
			{
				if (Count != 0)
				{
					Points[Count].AccelBuffers.Offset = QuaternionMath.OffsetPosition(Points[Count].Current, Points[Count].AccelBuffers.Rotation, CumulativeStepLength);
					Points[Count].AccelBuffers.Scale = QuaternionMath.TransformVector(Points[Count].AccelBuffers.Offset, Points[Count].AccelBuffers.Rotation);
					Points[Count].AccelBuffers.Bias = QuaternionMath.IntegrateTrapezium(Points[Count].AccelBuffers.Scale, Points[Count - 1].AccelBuffers.Scale, Points[Count].SampleInterval, Points[Count - 1].AccelBuffers.Bias, engine.options.IntegrationMethod);
					Points[Count].AccelBuffers.Correction = QuaternionMath.IntegrateTrapezium4(Points[Count].AccelBuffers.Bias, Points[Count - 1].AccelBuffers.Bias, Points[Count].SampleInterval, Points[Count - 1].AccelBuffers.Correction, engine.options.IntegrationMethod);
					Points[Count].HasGyro = false;
					Points[Count].HasMag = true;
					Points[Count].HasPressure = true;
				}
			}
		}

		/// <summary>
		/// Closes a validated pause location: Row..Column stop being stick samples, later samples
		/// become stick samples waiting to restart moving, and Direction and Weight come from the
		/// location's average. A null result from ApplySegmentCorrection yields a gimbal warning on
		/// the point. A locked segment stops here; otherwise the motion since the previous segment,
		/// segments[Count - 2], is corrected, a pause point added and the result updated with
		/// interface changes.
		/// </summary>
		internal void BeginSegment(IdentifiedItem CurrentMovement)
		{
			SetStickRange(CurrentMovement.Row, CurrentMovement.Column, false);
			SetStickFrom(CurrentMovement.Column + 1, true, StatusFlag.Waiting_to_restart_moving);
			CurrentMovement.Direction = GetAverage(CurrentMovement.Row, CurrentMovement.Column);
			CurrentMovement.Weight = QuaternionMath.Norm(CurrentMovement.Direction);
			bool clearAbfBravodexData = false;
			if (engine.gyroProcessor.ApplySegmentCorrection(CurrentMovement) == null)
			{
				clearAbfBravodexData = true;
			}

			if (!CurrentMovement.IsLocked)
			{
				ComputeSegmentCorrections(segments[segments.Count - 2], CurrentMovement);
				AddPausePoint(clearAbfBravodexData);
				UpdateResult(true);
			}
		}

		/// <summary>
		/// Runs for each locked sample. Once the run that began stationaryCount samples back lasts
		/// GetMinimumDuration for the sample's own Status, the sample is marked valid and that
		/// status decides what happens, e.g. a deadband of 0.1 s and MinDurationPL 0.5 s require
		/// 0.7 s.
		/// </summary>
		private void HandleStationarySample(int Count)
		{
			int startIndex = Count - stationaryCount;
			if (startIndex < 0)
			{
				startIndex = 0;
			}

			double minDuration = GetMinimumDuration(Points[Count].Status, engine.options);
			if (Points[Count].Timestamp - Points[startIndex].Timestamp < minDuration)
			{
				return;
			}

			Points[Count].IsValid = true;
			IdentifiedItem segment;
			switch (Points[Count].Status)
			{
			// First location: the segment starts deadBandSamples into the run, and
			// HandleMovingSample sets its Column later. Restamping the samples from Row with the
			// new status means later samples of the same run no longer reach this case.
			case StatusFlag.Waiting_for_valid_first_location:
				status = StatusFlag.Waiting_to_start_moving;
				resultChanged = true;
				interfaceUpdate = true;
				segment = new IdentifiedItem();
				segment.IsActive = true;
				segment.Row = startIndex + deadBandSamples;
				segments.Add(segment);
				double[] direction = GetAverage(segments.Last().Row, Count);
				result.GravityVectors.Add(direction);
				result.StartQuat = QuaternionMath.ApplyYawRotation(direction, 0.0, 1, false);
				SetStickFrom(segment.Row, false, status);
				break;
			// Pause location: needs more than deadBandSamples stationary samples. The segment
			// spans MinDurationPL from its trimmed start and is created locked when a restart is
			// pending, which makes BeginSegment skip its corrections.
			case StatusFlag.Waiting_for_valid_pause_location:
				if (startIndex + deadBandSamples >= Count)
				{
					break;
				}

				status = StatusFlag.Waiting_to_restart_moving;
				interfaceUpdate = true;
				resultChanged = true;
				segment = new IdentifiedItem();
				segment.IsSelected = true;
				segment.Row = startIndex + deadBandSamples;
				segment.Column = FindIndexAt(Points[segment.Row].Timestamp + engine.options.MinDurationPL);
				segment.Scale = Points[segment.Row].Timestamp;
				segment.Limit = Points[segment.Column].Timestamp;
				segment.IsLocked = restartRequested;
				segments.Add(segment);
				BeginSegment(segment);
				// A confirmed restart ends here: both flags clear and the gyro processor resumes.
				if (restartConfirmed)
				{
					restartConfirmed = false;
					restartRequested = false;
					engine.gyroProcessor.Unfreeze();
				}

				break;
			// Staying still after a pause location completes the measurement only when AutoFinish
			// is on.
			case StatusFlag.Waiting_to_restart_moving:
			case StatusFlag.Waiting_for_valid_second_location:
				if (engine.options.AutoFinish)
				{
					status = StatusFlag.Measurement_complete;
					resultChanged = true;
					interfaceUpdate = true;
				}

				break;
			}
		}

		/// <summary>
		/// Runs for each unlocked sample and switches on the current status; only the two states
		/// that wait for movement do anything. Returns the index ProcessPoints continues from,
		/// earlier than Count when a location has just closed.
		/// </summary>
		private int HandleMovingSample(int Count)
		{
			int resumeIndex = Count;
			switch (status)
			{
			// Movement after the first location: it closes deadBandSamples before this sample and
			// is shortened from its start to at most MaxDurationFL. Calibration measurements go on
			// to wait for a calibration location, others for a pause location.
			case StatusFlag.Waiting_to_start_moving:
			{
				status = ((engine.options.MeasurementType == BravodexModes.Calibration) ? StatusFlag.Waiting_for_valid_calibration_location : StatusFlag.Waiting_for_valid_pause_location);
				resultChanged = true;
				interfaceUpdate = true;
				segments[0].Column = Count - deadBandSamples;
				if (Points[segments[0].Column].Timestamp - Points[segments[0].Row].Timestamp > engine.options.MaxDurationFL)
				{
					segments[0].Row = FindIndexAt(Points[segments[0].Column].Timestamp - engine.options.MaxDurationFL);
				}

				segments[0].Scale = Points[segments[0].Row].Timestamp;
				segments[0].Limit = Points[segments[0].Column].Timestamp;
				pendingWarning = null;
				SetStickFrom(segments[0].Column, true, status);
				double[] direction = GetAverage(segments[0].Row, segments[0].Column);
				segments[0].Weight = QuaternionMath.Norm(direction);
				segments[0].Direction = direction;
				// An average close to the first axis restarts everything in gimbal mode and
				// reprocesses from sample 0; otherwise the gyro processor builds the first segment
				// and its orientation is copied onto every sample of the location.
				bool nearVertical = IsNearVertical(direction);
				if (nearVertical)
				{
					RestartMeasurement();
					resultChanged = true;
					resumeIndex = 0;
				}
				else
				{
					double[] orientation = engine.gyroProcessor.CreateSegment(segments[0]);
					double[] euler = QuaternionMath.QuaternionToEuler(orientation);
					for (int i = segments[0].Row; i <= segments[0].Column; i++)
					{
						for (int j = 0; j < 4; j++)
						{
							Points[i].AccelBuffers.Quaternion[j] = orientation[j];
						}

						for (int j = 0; j < 3; j++)
						{
							Points[i].AccelBuffers.Gravity[j] = euler[j];
						}
					}

					// Samples after the location are flagged for orientation processing again
					// under the new status, and processing resumes from the first of them.
					for (int i = segments[0].Column + 1; i < Points.Count; i++)
					{
						Points[i].HasAccel = true;
						Points[i].Status = status;
					}

					resumeIndex = segments[0].Column + 1;
				}

				break;
			}
			// Movement after a pause location: a new active segment runs from the last segment's
			// Row to deadBandSamples before this sample, again capped at MaxDurationFL back from
			// its end.
			case StatusFlag.Waiting_to_restart_moving:
			{
				status = StatusFlag.Waiting_for_valid_pause_location;
				interfaceUpdate = true;
				resultChanged = true;
				IdentifiedItem previousSegment = segments.Last();
				IdentifiedItem newSegment = new IdentifiedItem();
				newSegment.Row = segments.Last().Row;
				newSegment.Column = Count - deadBandSamples;
				newSegment.IsActive = true;
				if (Points[newSegment.Column].Timestamp - Points[newSegment.Row].Timestamp > engine.options.MaxDurationFL)
				{
					newSegment.Row = FindIndexAt(Points[newSegment.Column].Timestamp - engine.options.MaxDurationFL);
				}

				newSegment.Scale = Points[newSegment.Row].Timestamp;
				newSegment.Limit = Points[newSegment.Column].Timestamp;
				pendingWarning = null;
				SetStickRange(previousSegment.Column, newSegment.Column, false);
				SetStickFrom(newSegment.Column, true, status);
				newSegment.Direction = GetAverage(newSegment.Row, newSegment.Column);
				newSegment.Weight = QuaternionMath.Norm(newSegment.Direction);
				int baseIndex = previousSegment.Row;
				// Position corrections restart from the newest selected unlocked segment, or from
				// zero when there is none; outside calibration they are copied onto every sample
				// from that base to the new Column.
				IdentifiedItem anchorSegment = segments.FindLast((IdentifiedItem item) => item.IsSelected && !item.IsLocked);
				double[] gyroPosition;
				double[] magPosition;
				if (anchorSegment != null)
				{
					gyroPosition = Points[anchorSegment.Row].GyroBuffers.Correction;
					magPosition = Points[anchorSegment.Row].MagBuffers.Correction;
					baseIndex = anchorSegment.Row;
				}
				else
				{
					gyroPosition = new double[4];
					magPosition = new double[4];
				}

				if (engine.options.MeasurementType != BravodexModes.Calibration)
				{
					for (int i = baseIndex; i <= newSegment.Column; i++)
					{
						for (int j = 0; j < 4; j++)
						{
							Points[i].AccelBuffers.Correction[j] = Points[baseIndex].AccelBuffers.Correction[j];
							Points[i].GyroBuffers.Correction[j] = gyroPosition[j];
							Points[i].MagBuffers.Correction[j] = magPosition[j];
						}
					}
				}

				segments.Add(newSegment);
				// Inside the new segment, offsets, transformed values and biases are zeroed and
				// every correction is carried from the previous sample, holding the position
				// still. This reads Points[Row - 1], so Row must be at least 1, and the accel
				// correction is set equal to the gyro one.
				engine.gyroProcessor.CreateSegmentAligned(newSegment);
				for (int i = newSegment.Row; i <= newSegment.Column; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						Points[i].MagBuffers.Offset[axis] = 0.0;
						Points[i].MagBuffers.Scale[axis] = 0.0;
						Points[i].MagBuffers.Bias[axis] = 0.0;
						Points[i].AccelBuffers.Offset[axis] = 0.0;
						Points[i].AccelBuffers.Scale[axis] = 0.0;
						Points[i].AccelBuffers.Bias[axis] = 0.0;
						Points[i].GyroBuffers.Correction[axis] = Points[i - 1].GyroBuffers.Correction[axis];
						Points[i].MagBuffers.Correction[axis] = Points[i - 1].MagBuffers.Correction[axis];
						Points[i].AccelBuffers.Correction[axis] = Points[i].GyroBuffers.Correction[axis];
					}

					Points[i].GyroBuffers.Correction[3] = Points[i - 1].GyroBuffers.Correction[3];
					Points[i].MagBuffers.Correction[3] = Points[i - 1].MagBuffers.Correction[3];
					Points[i].AccelBuffers.Correction[3] = Points[i].GyroBuffers.Correction[3];
				}

				for (int i = newSegment.Column + 1; i < Points.Count; i++)
				{
					Points[i].HasAccel = true;
					Points[i].Status = status;
				}

				resumeIndex = newSegment.Column + 1;
				break;
			}
			}

			return resumeIndex;
		}

		/// <summary>
		/// Starts the measurement over on the samples already buffered, now in gimbal mode, and
		/// sets engine.debugFlag. Unlike Reset it keeps Points, resetting each sample's state,
		/// keeps result.Tools, and leaves pointCount, currentTag, pauseIndices and facesCalibrated
		/// as they were.
		/// </summary>
		internal void RestartMeasurement()
		{
			sampleFrequency = engine.options.DevModel.SampleFreq_Accel;
			samplePeriod = 1.0 / sampleFrequency;
			maxSampleGap = samplePeriod * (1.0 + engine.options.DevModel.gyroDtTolerance);
			lastDetectedTime = -1.0;
			resultChanged = false;
			interfaceUpdate = false;
			isStationary = false;
			restartRequested = false;
			restartConfirmed = false;
			pendingWarning = null;
			interpolatedCount = 0;
			gimbalMode = true;
			engine.debugFlag = true;
			deadBandSamples = (int)Math.Round(engine.options.DeadBandTime / samplePeriod);
			noJerkSamples = (int)Math.Round(engine.options.NoJerkWindow * sampleFrequency);
			lastProcessedIndex = 0;
			stationaryCount = 0;
			status = ((!engine.useAlternateMode) ? StatusFlag.Waiting_for_valid_first_location : StatusFlag.Waiting_for_valid_calibration_location);
			isStick = true;
			BravodexResult bravodexResult = new BravodexResult();
			bravodexResult.DevModel = engine.options.DevModel;
			bravodexResult.ProjectionMode = engine.options.ProjectionMode;
			bravodexResult.NeedsOrientationAlignment = true;
			bravodexResult.FlagGimbal = true;
			bravodexResult.Tools = result.Tools;
			bravodexResult.Mode = engine.options.MeasurementType;
			result = bravodexResult;
			segments.Clear();
			measuredPoints.Clear();
			// InitializeDetection resets processIndex, so the detector reclassifies the whole
			// buffer from sample 0 before the gyro processor restarts.
			InitializeDetection();
			foreach (MotionSample item in Points)
			{
				item.ResetState();
				item.IsStick = isStick;
				item.Status = status;
			}

			UpdateStationaryState();
			engine.gyroProcessor.Restart();
		}

		/// <summary>
		/// Corrects the motion between two locations, CurrentMovement ending at its Column and
		/// NextMovement spanning Row..Column, so that the next location comes out at rest. Offsets,
		/// transformed acceleration and its integral are each shifted by the negative of their mean
		/// over NextMovement, with the shift spread across the gap; a second integral gives
		/// positions in the output frame. gapLength counts the samples strictly between, e.g.
		/// Column 100 and Row 111 give 10.
		/// </summary>
		internal void ComputeSegmentCorrections(IdentifiedItem CurrentMovement, IdentifiedItem NextMovement)
		{
			int segmentLength = NextMovement.Column - NextMovement.Row + 1;
			int gapLength = NextMovement.Row - CurrentMovement.Column - 1;
			double[] rotationWeights = null;
			double rotationTotal = 0.0;
			// Rotation weights are gyro bias norms over the gap; they are applied only when
			// AbfHSUseNewAlgo is set and their total reaches 0.5, otherwise the spread is linear.
			if (engine.options.AbfHSUseNewAlgo || engine.options.AlfHSUseNewAlgo)
			{
				rotationWeights = new double[gapLength];
				for (int i = CurrentMovement.Column + 1; i < NextMovement.Row; i++)
				{
					double rotation = QuaternionMath.Norm(engine.gyroProcessor.GetNearestBias(Points[i].Timestamp));
					rotationTotal += rotation;
					rotationWeights[i - (CurrentMovement.Column + 1)] = rotation;
				}
			}

			bool useRotationWeights = engine.options.AbfHSUseNewAlgo;
			if (rotationTotal < 0.5)
			{
				useRotationWeights = false;
			}

			if (!useRotationWeights)
			{
				for (int i = CurrentMovement.Column; i <= NextMovement.Column; i++)
				{
					double[] orientation = engine.gyroProcessor.GetInterpolatedOrientation(Points[i].Timestamp);
					if (orientation != null)
					{
						Points[i].GyroBuffers.Quaternion = orientation;
						Points[i].GyroBuffers.Gravity = QuaternionMath.QuaternionToEuler(orientation);
						Points[i].GyroBuffers.Rotation = QuaternionMath.QuaternionToMatrix(orientation);
						Points[i].GyroBuffers.Offset = QuaternionMath.OffsetPosition(Points[i].Current, Points[i].GyroBuffers.Rotation, NextMovement.Weight);
					}
				}
			}
			else
			{
				// Weighted mode blends the step length from CurrentMovement.Weight to
				// NextMovement.Weight by the share of rotation reached so far, e.g. 9.7 and 9.9 at
				// half the rotation give 9.8.
				double progress = 0.0;
				for (int i = CurrentMovement.Column; i <= NextMovement.Column; i++)
				{
					double[] orientation = engine.gyroProcessor.GetInterpolatedOrientation(Points[i].Timestamp);
					if (orientation != null)
					{
						Points[i].GyroBuffers.Quaternion = orientation;
						Points[i].GyroBuffers.Gravity = QuaternionMath.QuaternionToEuler(orientation);
						Points[i].GyroBuffers.Rotation = QuaternionMath.QuaternionToMatrix(orientation);
						if (i == CurrentMovement.Column)
						{
							Points[i].GyroBuffers.Offset = QuaternionMath.OffsetPosition(Points[i].Current, Points[i].GyroBuffers.Rotation, CurrentMovement.Weight);
						}
						else if (i >= NextMovement.Row)
						{
							Points[i].GyroBuffers.Offset = QuaternionMath.OffsetPosition(Points[i].Current, Points[i].GyroBuffers.Rotation, NextMovement.Weight);
						}
						else
						{
							progress += rotationWeights[i - (CurrentMovement.Column + 1)] / rotationTotal;
							double cumulativeStepLength = CurrentMovement.Weight * (1.0 - progress) + NextMovement.Weight * progress;
							Points[i].GyroBuffers.Offset = QuaternionMath.OffsetPosition(Points[i].Current, Points[i].GyroBuffers.Rotation, cumulativeStepLength);
						}
					}
				}
			}

			double[] sum = new double[3];
			for (int i = NextMovement.Row; i <= NextMovement.Column; i++)
			{
				for (int axis = 0; axis < 3; axis++)
				{
					sum[axis] += Points[i].GyroBuffers.Offset[axis];
				}
			}

			// Adding this to every location sample makes the location's offsets average zero.
			double[] accelOffset = new double[3];
			for (int axis = 0; axis < 3; axis++)
			{
				accelOffset[axis] = (0.0 - sum[axis]) / segmentLength;
			}

			// Crash warnings count only from MinDurationFL after the previous location.
			int warnStartIndex = CurrentMovement.Column + (int)(engine.options.MinDurationFL / samplePeriod);
			if (!useRotationWeights)
			{
				// Linear spread: the k-th of n gap samples gets k/n of the offset, e.g. with 4
				// samples a quarter, a half, three quarters and all of it.
				double[] accelStep = QuaternionMath.DivideVector(accelOffset, gapLength);
				double[] accelCorrection = new double[3]
				{
					accelStep[0],
					accelStep[1],
					accelStep[2]
				};
				for (int i = CurrentMovement.Column + 1; i < NextMovement.Row; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						Points[i].MagBuffers.Offset[axis] = Points[i].GyroBuffers.Offset[axis] + accelCorrection[axis];
						accelCorrection[axis] += accelStep[axis];
					}

					// Above the low threshold a level 4 warning is held if none is pending; above
					// the high threshold a level 8 error replaces any pending warning below level
					// 8.
					if (QuaternionMath.Norm(Points[i].MagBuffers.Offset) > engine.options.CrashImpactLowThreshold && i >= warnStartIndex && pendingWarning == null)
					{
						pendingWarning = new BravodexWarning
						{
							WarningType = BravodexWarning.BravodexWarningType.CrashImpact,
							LevelDetail = 4,
							Level = BravodexWarning.WarningLevel.Warning,
							Timestamp = Points[i].Timestamp
						};
					}

					if (QuaternionMath.Norm(Points[i].MagBuffers.Offset) > engine.options.CrashImpactHighThreshold && i >= warnStartIndex && (pendingWarning == null || pendingWarning.LevelDetail < 8))
					{
						pendingWarning = new BravodexWarning
						{
							WarningType = BravodexWarning.BravodexWarningType.CrashImpact,
							LevelDetail = 8,
							Level = BravodexWarning.WarningLevel.Error,
							Timestamp = Points[i].Timestamp
						};
					}
				}
			}
			else
			{
				// Weighted spread: each gap sample adds its share of the total rotation, so the
				// correction reaches the full offset at the end of the gap.
				double[] accelCorrection = new double[3];
				for (int i = CurrentMovement.Column + 1; i < NextMovement.Row; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						double increment = accelOffset[axis] * rotationWeights[i - (CurrentMovement.Column + 1)] / rotationTotal;
						accelCorrection[axis] += increment;
						Points[i].MagBuffers.Offset[axis] = Points[i].GyroBuffers.Offset[axis] + accelCorrection[axis];
					}

					if (QuaternionMath.Norm(Points[i].MagBuffers.Offset) > engine.options.CrashImpactLowThreshold && i >= warnStartIndex && pendingWarning == null)
					{
						pendingWarning = new BravodexWarning
						{
							WarningType = BravodexWarning.BravodexWarningType.CrashImpact,
							LevelDetail = 4,
							Level = BravodexWarning.WarningLevel.Warning,
							Timestamp = Points[i].Timestamp
						};
					}

					if (QuaternionMath.Norm(Points[i].MagBuffers.Offset) > engine.options.CrashImpactHighThreshold && i >= warnStartIndex && (pendingWarning == null || pendingWarning.LevelDetail < 8))
					{
						pendingWarning = new BravodexWarning
						{
							WarningType = BravodexWarning.BravodexWarningType.CrashImpact,
							LevelDetail = 8,
							Level = BravodexWarning.WarningLevel.Error,
							Timestamp = Points[i].Timestamp
						};
					}
				}
			}

			// Every location sample gets the full offset.
			for (int i = NextMovement.Row; i <= NextMovement.Column; i++)
			{
				for (int axis = 0; axis < 3; axis++)
				{
					Points[i].MagBuffers.Offset[axis] = Points[i].GyroBuffers.Offset[axis] + accelOffset[axis];
				}
			}

			for (int i = CurrentMovement.Column + 1; i <= NextMovement.Column; i++)
			{
				// Corrected offsets are transformed with each sample's rotation matrix before the
				// level step.
				Points[i].GyroBuffers.Scale = QuaternionMath.TransformVector(Points[i].MagBuffers.Offset, Points[i].GyroBuffers.Rotation);
			}

			sum[0] = 0.0;
			sum[1] = 0.0;
			sum[2] = 0.0;
			for (int i = NextMovement.Row; i <= NextMovement.Column; i++)
			{
				for (int axis = 0; axis < 3; axis++)
				{
					sum[axis] += Points[i].GyroBuffers.Scale[axis];
				}
			}

			// Same zero-mean step for the transformed values, always spread linearly; integrating
			// the result gives each sample's Bias.
			double[] levelOffset = new double[3];
			for (int axis = 0; axis < 3; axis++)
			{
				levelOffset[axis] = (0.0 - sum[axis]) / segmentLength;
			}

			bool hasJerk = false;
			double[] jerkTotal = new double[3];
			double[] levelStep = QuaternionMath.DivideVector(levelOffset, gapLength);
			double[] levelCorrection = new double[3]
			{
				levelStep[0],
				levelStep[1],
				levelStep[2]
			};
			for (int i = CurrentMovement.Column + 1; i < NextMovement.Row; i++)
			{
				for (int axis = 0; axis < 3; axis++)
				{
					Points[i].MagBuffers.Scale[axis] = Points[i].GyroBuffers.Scale[axis] + levelCorrection[axis];
					levelCorrection[axis] += levelStep[axis];
				}

				Points[i].GyroBuffers.Bias = QuaternionMath.IntegrateTrapezium(Points[i].MagBuffers.Scale, Points[i - 1].MagBuffers.Scale, Points[i].SampleInterval, Points[i - 1].GyroBuffers.Bias, engine.options.IntegrationMethod);
				// Jerk is the squared change of corrected values between neighbours, summed per
				// axis. The first noJerkSamples after the previous location are skipped, and one
				// sample whose jerk norm reaches JerkThreshold enables Jerk mode.
				if (i > CurrentMovement.Column + noJerkSamples)
				{
					double[] jerk = QuaternionMath.SubtractVectors(Points[i].MagBuffers.Scale, Points[i - 1].MagBuffers.Scale);
					for (int axis = 0; axis < 3; axis++)
					{
						Points[i].GyroBuffers.Residual[axis] = Math.Abs(jerk[axis] * jerk[axis]);
						jerkTotal[axis] += Points[i].GyroBuffers.Residual[axis];
					}

					if (QuaternionMath.Norm(Points[i].GyroBuffers.Residual) >= engine.options.JerkThreshold)
					{
						hasJerk = true;
					}
				}
			}

			for (int i = NextMovement.Row; i <= NextMovement.Column; i++)
			{
				for (int axis = 0; axis < 3; axis++)
				{
					Points[i].MagBuffers.Scale[axis] = Points[i].GyroBuffers.Scale[axis] + levelCorrection[axis];
				}

				Points[i].GyroBuffers.Bias = QuaternionMath.IntegrateTrapezium(Points[i].MagBuffers.Scale, Points[i - 1].MagBuffers.Scale, Points[i].SampleInterval, Points[i - 1].GyroBuffers.Bias, engine.options.IntegrationMethod);
			}

			// A zero sum becomes 1 so the Jerk-mode division is defined.
			for (int axis = 0; axis < 3; axis++)
			{
				if (jerkTotal[axis] == 0.0)
				{
					jerkTotal[axis] = 1.0;
				}
			}

			double[] velocityOffset = new double[3];
			// Deadband mode takes the offset from the mean Bias over the deadband just before
			// NextMovement.Row, e.g. 0.1 s at 0.01 s per sample uses the 10 samples before Row;
			// otherwise the mean over the location is used.
			if (engine.options.VErrMode == BravodexEngineOptions.VErrModeEnum.Deadband)
			{
				int deadBandCount = (int)Math.Floor(engine.options.DeadBandTime / samplePeriod);
				sum[0] = 0.0;
				sum[1] = 0.0;
				sum[2] = 0.0;
				for (int i = NextMovement.Row - deadBandCount; i < NextMovement.Row; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						sum[axis] += Points[i].GyroBuffers.Bias[axis];
					}
				}

				for (int axis = 0; axis < 3; axis++)
				{
					velocityOffset[axis] = (0.0 - sum[axis]) / deadBandCount;
				}
			}
			else
			{
				sum[0] = 0.0;
				sum[1] = 0.0;
				sum[2] = 0.0;
				for (int i = NextMovement.Row; i <= NextMovement.Column; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						sum[axis] += Points[i].GyroBuffers.Bias[axis];
					}
				}

				for (int axis = 0; axis < 3; axis++)
				{
					velocityOffset[axis] = (0.0 - sum[axis]) / segmentLength;
				}
			}

			BravodexEngineOptions.VHS2ModeEnum vHS2ModeEnum = engine.options.VHS2Mode;
			// Without any qualifying jerk, Jerk mode falls back to AccelMagnitude.
			if (vHS2ModeEnum == BravodexEngineOptions.VHS2ModeEnum.Jerk && !hasJerk)
			{
				vHS2ModeEnum = BravodexEngineOptions.VHS2ModeEnum.AccelMagnitude;
			}

			// Jerk mode spreads the offset by each sample's share of the summed jerk, Linear by
			// equal steps, and AccelMagnitude by each sample's share of the summed absolute
			// corrected value; the location samples keep the correction reached after the gap
			// loop.
			switch (vHS2ModeEnum)
			{
			case BravodexEngineOptions.VHS2ModeEnum.Jerk:
			{
				double[] velocityCorrection = new double[3];
				for (int i = CurrentMovement.Column + 1; i < NextMovement.Row; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						double increment = velocityOffset[axis] * Points[i].GyroBuffers.Residual[axis] / jerkTotal[axis];
						velocityCorrection[axis] += increment;
						Points[i].MagBuffers.Bias[axis] = Points[i].GyroBuffers.Bias[axis] + velocityCorrection[axis];
					}
				}

				for (int i = NextMovement.Row; i <= NextMovement.Column; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						Points[i].MagBuffers.Bias[axis] = Points[i].GyroBuffers.Bias[axis] + velocityCorrection[axis];
					}
				}

				break;
			}
			case BravodexEngineOptions.VHS2ModeEnum.Linear:
			{
				double[] velocityStep = QuaternionMath.DivideVector(velocityOffset, gapLength);
				double[] velocityCorrection = new double[3]
				{
					velocityStep[0],
					velocityStep[1],
					velocityStep[2]
				};
				for (int i = CurrentMovement.Column + 1; i < NextMovement.Row; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						Points[i].MagBuffers.Bias[axis] = Points[i].GyroBuffers.Bias[axis] + velocityCorrection[axis];
						velocityCorrection[axis] += velocityStep[axis];
					}
				}

				for (int i = NextMovement.Row; i <= NextMovement.Column; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						Points[i].MagBuffers.Bias[axis] = Points[i].GyroBuffers.Bias[axis] + velocityCorrection[axis];
					}
				}

				break;
			}
			case BravodexEngineOptions.VHS2ModeEnum.AccelMagnitude:
			{
				double[] accelTotal = new double[3];
				for (int i = CurrentMovement.Column + 1; i < NextMovement.Row; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						accelTotal[axis] += Math.Abs(Points[i].MagBuffers.Scale[axis]);
					}
				}

				double[] velocityCorrection = new double[3];
				for (int i = CurrentMovement.Column + 1; i < NextMovement.Row; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						double increment = velocityOffset[axis] * Math.Abs(Points[i].MagBuffers.Scale[axis]) / accelTotal[axis];
						velocityCorrection[axis] += increment;
						Points[i].MagBuffers.Bias[axis] = Points[i].GyroBuffers.Bias[axis] + velocityCorrection[axis];
					}
				}

				for (int i = NextMovement.Row; i <= NextMovement.Column; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						Points[i].MagBuffers.Bias[axis] = Points[i].GyroBuffers.Bias[axis] + velocityCorrection[axis];
					}
				}

				break;
			}
			}

			// Optionally, per axis, a large step before NextMovement replaces the spread with the
			// plain integral before the step and an offset integral after it.
			if (engine.options.VHS2DiscontinuityOverride)
			{
				for (int axis = 0; axis < 3; axis++)
				{
					int discontinuityIndex = FindDiscontinuity(axis, CurrentMovement, NextMovement);
					if (discontinuityIndex > 0)
					{
						ApplyDiscontinuityOffset(axis, discontinuityIndex, CurrentMovement, NextMovement);
					}
				}
			}

			// The second integration across the gap turns the corrected Bias into Correction.
			for (int i = CurrentMovement.Column + 1; i < NextMovement.Row; i++)
			{
				Points[i].GyroBuffers.Correction = QuaternionMath.IntegrateTrapezium4(Points[i].MagBuffers.Bias, Points[i - 1].MagBuffers.Bias, Points[i].SampleInterval, Points[i - 1].GyroBuffers.Correction, engine.options.IntegrationMethod);
			}

			double[] up = new double[4] { 0.0, 0.0, 1.0, 0.0 };
			// Positions are taken against the orientation just after the first location, then
			// passed through three RotateVector calls: the device ImuBFCorrectQ, the boundary
			// constraint quaternion, conjugated in gimbal mode, and the fixed up quaternion. The
			// fourth component stores the position's norm.
			double[] referenceQuat = Points[segments[0].Column + 1].GyroBuffers.Quaternion;
			double[] boundaryConstraintQuat = (gimbalMode ? QuaternionMath.ConjugateSandwich(referenceQuat) : referenceQuat);
			for (int i = CurrentMovement.Column + 1; i < NextMovement.Row; i++)
			{
				double[] position = QuaternionMath.RotateVector(QuaternionMath.RotateVector(QuaternionMath.RotateVector(BravaFen.Utils.DeviceGeometryExtensions.GetCorrectedVectorBF(engine.options.DevModel, Points[i].GyroBuffers.Correction, referenceQuat, Points[i].GyroBuffers.Quaternion, gimbalMode), engine.options.DevModel.ImuBFCorrectQ, true), boundaryConstraintQuat, false), up, false);
				for (int axis = 0; axis < 3; axis++)
				{
					Points[i].MagBuffers.Correction[axis] = position[axis];
				}

				Points[i].MagBuffers.Correction[3] = QuaternionMath.Norm(position);
			}

			// Location samples from Row to Column - 1 repeat the position reached just before Row.
			for (int i = NextMovement.Row; i < NextMovement.Column; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					Points[i].GyroBuffers.Correction[j] = Points[NextMovement.Row - 1].GyroBuffers.Correction[j];
					Points[i].MagBuffers.Correction[j] = Points[NextMovement.Row - 1].MagBuffers.Correction[j];
				}
			}
		}

		/// <summary>
		/// Returns the sample after the latest step on axis Index between the two locations that
		/// reaches VHS2DiscontinuityMinAStep, but only when the Bias at Md2.Row reaches
		/// VHS2DiscontinuityMinVOffset; otherwise -1.
		/// </summary>
		internal int FindDiscontinuity(int Index, IdentifiedItem Md1, IdentifiedItem Md2)
		{
			int discontinuityIndex = -1;
			if (Math.Abs(Points[Md2.Row].GyroBuffers.Bias[Index]) >= engine.options.VHS2DiscontinuityMinVOffset)
			{
				for (int i = Md2.Row - 1; i > Md1.Column; i--)
				{
					if (Math.Abs(Points[i].MagBuffers.Scale[Index] - Points[i + 1].MagBuffers.Scale[Index]) >= engine.options.VHS2DiscontinuityMinAStep)
					{
						discontinuityIndex = i + 1;
						break;
					}
				}
			}

			return discontinuityIndex;
		}

		/// <summary>
		/// On axis Index, samples from Md1.Column up to SwitchOffTime keep the uncorrected Bias,
		/// and samples from there to Md2.Column - 1 get Bias minus its value at Md2.Row, which puts
		/// zero at Md2.Row.
		/// </summary>
		internal void ApplyDiscontinuityOffset(int Index, int SwitchOffTime, IdentifiedItem Md1, IdentifiedItem Md2)
		{
			for (int i = Md1.Column; i < SwitchOffTime; i++)
			{
				Points[i].MagBuffers.Bias[Index] = Points[i].GyroBuffers.Bias[Index];
			}

			double offset = Points[Md2.Row].GyroBuffers.Bias[Index];
			for (int j = SwitchOffTime; j < Md2.Column; j++)
			{
				Points[j].MagBuffers.Bias[Index] = Points[j].GyroBuffers.Bias[Index] - offset;
			}
		}

		/// <summary>
		/// Builds the measured point for the newest segment, measured from the newest active
		/// segment with a lower Id, which must exist, and attaches every warning that applies. The
		/// first call also adds an origin point at that start segment. Flight points go into
		/// measuredPoints before this point.
		/// </summary>
		internal void AddPausePoint(bool ClearAbfBravodexData = false)
		{
			double fullTurn = Math.PI * 2.0;
			double minPitch = double.MaxValue;
			double maxPitch = double.MinValue;
			double minRoll = double.MaxValue;
			double maxRoll = double.MinValue;
			IdentifiedItem lastSegment = segments.Last();
			IdentifiedItem startSegment = segments.FindLast((IdentifiedItem item) => item.IsActive && item.Id < lastSegment.Id);
			for (int i = startSegment.Column + 1; i <= lastSegment.Row; i++)
			{
				// Roll is unwrapped in place: a jump of more than π between neighbours is undone
				// by 2π, e.g. 3.1 followed by -3.1 becomes 3.18, so the range measures continuous
				// turning. Pitch is not unwrapped.
				double rollStep = Points[i].GyroBuffers.Gravity[2] - Points[i - 1].GyroBuffers.Gravity[2];
				if (rollStep > Math.PI)
				{
					Points[i].GyroBuffers.Gravity[2] -= fullTurn;
				}
				else if (rollStep < -Math.PI)
				{
					Points[i].GyroBuffers.Gravity[2] += fullTurn;
				}

				if (Points[i].GyroBuffers.Gravity[2] > maxRoll)
				{
					maxRoll = Points[i].GyroBuffers.Gravity[2];
				}

				if (Points[i].GyroBuffers.Gravity[2] < minRoll)
				{
					minRoll = Points[i].GyroBuffers.Gravity[2];
				}

				if (Points[i].GyroBuffers.Gravity[1] > maxPitch)
				{
					maxPitch = Points[i].GyroBuffers.Gravity[1];
				}

				if (Points[i].GyroBuffers.Gravity[1] < minPitch)
				{
					minPitch = Points[i].GyroBuffers.Gravity[1];
				}
			}

			double pitchRange = maxPitch - minPitch;
			double rollRange = maxRoll - minRoll;
			double pitchChange = Math.Abs(Points[lastSegment.Row].GyroBuffers.Gravity[1] - Points[startSegment.Column].GyroBuffers.Gravity[1]);
			double rollChange = Math.Abs(Points[lastSegment.Row].GyroBuffers.Gravity[2] - Points[startSegment.Column].GyroBuffers.Gravity[2]);
			// When the net pitch or roll change exceeds the first limit, DeductNM2 removes the net
			// change from the ranges and DeductAll zeroes them; other options leave them.
			if (pitchChange > engine.options.ExcessPitchRollLimit0_Rad || rollChange > engine.options.ExcessPitchRollLimit0_Rad)
			{
				switch ((BravodexEngineOptions.ExcessPitchRollOptionEnum)engine.options.ExcessPitchRollOption)
				{
				case BravodexEngineOptions.ExcessPitchRollOptionEnum.DeductNM2:
					pitchRange -= pitchChange;
					rollRange -= rollChange;
					break;
				case BravodexEngineOptions.ExcessPitchRollOptionEnum.DeductAll:
					pitchRange = 0.0;
					rollRange = 0.0;
					break;
				}
			}

			double[] levelForward = Points[segments[0].Column].GyroBuffers.Quaternion;
			double[] quat = Points[lastSegment.Row].GyroBuffers.Quaternion;
			double[] quatPreHS = Points[lastSegment.Row].AccelBuffers.Quaternion;
			BravodexInternalPoint point = new BravodexInternalPoint();
			point.ID = lastSegment.Id;
			point.Tag = currentTag;
			point.IsPausePoint = true;
			// Movement time runs from the end of the start location to the start of this one,
			// which is also the point's timestamp.
			point.MovementTime = lastSegment.Scale - startSegment.Limit;
			point.Timestamp = lastSegment.Scale;
			point.Quat = quat;
			point.Quat_PreHS = quatPreHS;
			if (gimbalMode)
			{
				point.Quat = QuaternionMath.ConjugateSandwich(point.Quat);
				point.Quat_PreHS = QuaternionMath.ConjugateSandwich(point.Quat_PreHS);
			}

			BravaFen.Utils.DeviceGeometryExtensions.AssignFrameCoordinates(engine.options.DevModel, point, Points[lastSegment.Row].GyroBuffers.Correction, levelForward, point.Quat, gimbalMode);
			// The first measured point is the origin at the start location, with zero coordinates
			// and no movement time.
			if (measuredPoints.Count == 0)
			{
				BravodexInternalPoint firstPoint = new BravodexInternalPoint();
				firstPoint.ID = startSegment.Id;
				firstPoint.IsPausePoint = true;
				firstPoint.MovementTime = 0.0;
				firstPoint.Timestamp = startSegment.Limit;
				firstPoint.Quat = Points[startSegment.Column].GyroBuffers.Quaternion;
				firstPoint.Quat_PreHS = Points[startSegment.Column].AccelBuffers.Quaternion;
				firstPoint.XYZ_BF = new double[3];
				firstPoint.XYZ_LF = new double[3];
				firstPoint.XYZ_RawPreHS = new double[3];
				if (gimbalMode)
				{
					firstPoint.Quat = QuaternionMath.ConjugateSandwich(firstPoint.Quat);
					firstPoint.Quat_PreHS = QuaternionMath.ConjugateSandwich(firstPoint.Quat_PreHS);
				}

				measuredPoints.Add(firstPoint);
				pointCount++;
			}

			// Step is the point's position in measuredPoints, counted after the origin is added.
			int step = measuredPoints.Count;
			point.XYZ_RawPreHS = BravaFen.Utils.DeviceGeometryExtensions.GetCorrectedVectorBF(engine.options.DevModel, Points[lastSegment.Row].AccelBuffers.Correction, Points[segments[0].Column].AccelBuffers.Quaternion, Points[lastSegment.Row].AccelBuffers.Quaternion, gimbalMode);
			double gyroZIntegral = engine.gyroProcessor.GetBiasSumZ();
			point.GyroZIntegral = gyroZIntegral;
			// Movements longer than MaxMoveTimeWarn get a level 4 warning, or a level 10 error
			// from MaxMoveTimeError on.
			if (point.MovementTime > engine.options.MaxMoveTimeWarn)
			{
				if (point.MovementTime >= engine.options.MaxMoveTimeError)
				{
					point.Warnings.Add(new BravodexWarning
					{
						PointID = point.ID,
						LevelDetail = 10,
						Level = BravodexWarning.WarningLevel.Error,
						WarningType = BravodexWarning.BravodexWarningType.Time,
						Timestamp = point.Timestamp,
						Step = step
					});
				}
				else
				{
					point.Warnings.Add(new BravodexWarning
					{
						PointID = point.ID,
						LevelDetail = 4,
						Level = BravodexWarning.WarningLevel.Warning,
						WarningType = BravodexWarning.BravodexWarningType.Time,
						Timestamp = point.Timestamp,
						Step = step
					});
				}
			}

			// A pitch or roll range over its limit, or their sum over the second limit, adds a
			// warning.
			if (pitchRange > engine.options.ExcessPitchRollLimit1_Rad || rollRange > engine.options.ExcessPitchRollLimit1_Rad || pitchRange + rollRange > engine.options.ExcessPitchRollLimit2_Rad)
			{
				point.Warnings.Add(new BravodexWarning
				{
					PointID = point.ID,
					LevelDetail = 4,
					Level = BravodexWarning.WarningLevel.Warning,
					WarningType = BravodexWarning.BravodexWarningType.ExcessPitchRoll,
					Timestamp = point.Timestamp,
					Step = step
				});
			}

			if (pendingWarning != null)
			{
				pendingWarning.PointID = point.ID;
				pendingWarning.UpdatePeriod(startSegment.Limit, lastSegment.Scale);
				pendingWarning.Step = step;
				point.Warnings.Add(pendingWarning);
				pendingWarning = null;
			}

			// The gyro processor hands over its own warning, which is bound to this point with the
			// same period.
			BravodexWarning gyroWarning = engine.gyroProcessor.TakeWarning(true);
			if (gyroWarning != null)
			{
				gyroWarning.PointID = point.ID;
				gyroWarning.UpdatePeriod(startSegment.Limit, lastSegment.Scale);
				gyroWarning.Step = step;
				point.Warnings.Add(gyroWarning);
			}

			if (ClearAbfBravodexData)
			{
				point.Warnings.Add(new BravodexWarning
				{
					PointID = point.ID,
					LevelDetail = 4,
					Level = BravodexWarning.WarningLevel.Warning,
					WarningType = BravodexWarning.BravodexWarningType.Gimbal,
					Timestamp = point.Timestamp,
					Step = step
				});
			}

			// Average speed is path length over movement time less an allowance, e.g. 2 m in 5 s
			// with 1 s allowance gives 0.5; displacement is the straight distance from the
			// previous measured point. Long movements are checked against the second speed
			// threshold when displacement exceeds the second distance, otherwise against the first
			// when it exceeds the first distance.
			double pathLength = SumPathLength(startSegment.Column, lastSegment.Row);
			double displacement = QuaternionMath.Norm(QuaternionMath.SubtractVectors(point.XYZ_LF, measuredPoints.Last().XYZ_LF));
			double averageSpeed = pathLength / (point.MovementTime - engine.options.AverageSpeedTimeAllowance);
			if (point.MovementTime > engine.options.AverageSpeedMinTime)
			{
				if (displacement > engine.options.AverageSpeedMinDistance2)
				{
					if (averageSpeed < engine.options.AverageSpeedLowThreshold2)
					{
						point.Warnings.Add(new BravodexWarning
						{
							PointID = point.ID,
							WarningType = BravodexWarning.BravodexWarningType.LowSpeed,
							LevelDetail = 4,
							Level = BravodexWarning.WarningLevel.Warning,
							Timestamp = point.Timestamp,
							Step = step
						});
					}
				}
				else if (displacement > engine.options.AverageSpeedMinDistance1 && averageSpeed < engine.options.AverageSpeedLowThreshold1)
				{
					point.Warnings.Add(new BravodexWarning
					{
						PointID = point.ID,
						WarningType = BravodexWarning.BravodexWarningType.LowSpeed,
						LevelDetail = 4,
						Level = BravodexWarning.WarningLevel.Warning,
						Timestamp = point.Timestamp,
						Step = step
					});
				}
			}

			// Mean velocity over the last DitheringThresholdTime before the location is the norm
			// of the summed integrals divided by their count. A long movement that covered
			// distance but ended slowly counts as dithering: horizontal when the point's vertical
			// lies within 20 degrees of world up or down, e.g. 10 degrees, other otherwise. With
			// no samples in that interval the mean is NaN and no dithering warning is added.
			int ditherStart = FindIndexBefore(Points[lastSegment.Row].Timestamp - engine.options.DitheringThresholdTime);
			double[] velocitySum = new double[3];
			int sampleCount = 0;
			for (int j = ditherStart; j < lastSegment.Row; j++)
			{
				for (int axis = 0; axis < 3; axis++)
				{
					velocitySum[axis] += Points[j].MagBuffers.Bias[axis];
				}

				sampleCount++;
			}

			double meanSpeed = QuaternionMath.Norm(velocitySum) / sampleCount;
			if (point.MovementTime > engine.options.DitheringThresholdTime && displacement > engine.options.DitheringThresholdTime * engine.options.DitheringThresholdSpeed && meanSpeed < engine.options.DitheringThresholdSpeed)
			{
				double tiltAngle = Math.Acos(QuaternionMath.Dot(QuaternionMath.Normalize(QuaternionMath.RotateVector(verticalAxis, point.Quat, false)), verticalAxis)) * 180.0 / Math.PI;
				if (tiltAngle < 20.0 || tiltAngle > 160.0)
				{
					point.Warnings.Add(new BravodexWarning
					{
						PointID = point.ID,
						WarningType = BravodexWarning.BravodexWarningType.DitheringHorizontal,
						LevelDetail = 4,
						Level = BravodexWarning.WarningLevel.Warning,
						Timestamp = point.Timestamp,
						Step = step
					});
				}
				else
				{
					point.Warnings.Add(new BravodexWarning
					{
						PointID = point.ID,
						WarningType = BravodexWarning.BravodexWarningType.DitheringOther,
						LevelDetail = 4,
						Level = BravodexWarning.WarningLevel.Warning,
						Timestamp = point.Timestamp,
						Step = step
					});
				}
			}

			// Accumulated body rotation above MaxBodyZRotationThreshold degrees adds a warning.
			if (engine.gyroProcessor.GetMaxAccumulatedAngleDeg() > engine.options.MaxBodyZRotationThreshold)
			{
				point.Warnings.Add(new BravodexWarning
				{
					PointID = point.ID,
					WarningType = BravodexWarning.BravodexWarningType.ExcessBodyYaw,
					LevelDetail = 4,
					Level = BravodexWarning.WarningLevel.Warning,
					Timestamp = point.Timestamp,
					Step = step
				});
			}

			// Flight points take IDs from point.ID on and move point.ID past them, so every
			// warning is rebound to the new ID.
			if (engine.options.FlightPointsEnabled)
			{
				AddFlightPoints(point, startSegment.Column, lastSegment.Row, levelForward);
				foreach (BravodexWarning warning in point.Warnings)
				{
					warning.PointID = point.ID;
					warning.FirstPointId = point.ID;
				}
			}

			measuredPoints.Add(point);
			pointCount++;
		}

		/// <summary>
		/// Sums the lengths of the steps between consecutive positions from StartCount to EndCount;
		/// equal indices give 0.
		/// </summary>
		internal double SumPathLength(int StartCount, int EndCount)
		{
			double total = 0.0;
			double[] previous = Points[StartCount].MagBuffers.Correction;
			for (int i = StartCount + 1; i <= EndCount; i++)
			{
				double[] difference = QuaternionMath.SubtractVectors(previous, Points[i].MagBuffers.Correction);
				total += QuaternionMath.Norm(difference);
				previous = Points[i].MagBuffers.Correction;
			}

			return total;
		}

		/// <summary>
		/// Refreshes result from the current points; with Interface set it also adds the last
		/// location's gravity vector and extends paths, and it ends by recalculating the result and
		/// setting resultChanged.
		/// </summary>
		internal void UpdateResult(bool Interface = false)
		{
			// Reassigning InternalPoints to measuredPoints is what isFirst tests, so the first-result check
			// must run before it.
			result.UtcTime = DateTime.UtcNow;
			result.NeedsOrientationAlignment = false;
			result.TotalTime = 0.0;
			bool isFirst = false;
			if (result.InternalPoints.Count == 0)
			{
				isFirst = true;
			}

			// The start orientation is taken at the end of the first location, so segments must
			// not be empty.
			result.StartQuat = Points[segments[0].Column].GyroBuffers.Quaternion;
			result.InternalPoints = measuredPoints;
			result.FlagFlightPoints = engine.options.FlightPointsEnabled;
			if (Interface)
			{
				result.GravityVectors.Add(GetAverage(segments.Last().Row, segments.Last().Column));
				// The first interface update creates the start and datum points and a path between
				// them.
				if (isFirst)
				{
					result.StartPoint = new BravodexPoint
					{
						ID = measuredPoints.First().ID
					};
					result.DatumPoint = new BravodexPoint
					{
						ID = measuredPoints.Last().ID
					};
					BravodexPath path = new BravodexPath();
					path.Result = result;
					path.m_Points.Add(result.StartPoint);
					path.m_Points.Add(result.DatumPoint);
					path.PathType = pathType;
					path.EffectiveType = pathType;
					result.Paths.Add(path);
				}

				// From the third point on, dirty paths are dropped and the newest point is
				// appended to the last path; a change of pathType first starts a new path at the
				// last path's final point.
				if (pointCount > 2)
				{
					result.Paths.RemoveAll((BravodexPath item) => item.isDirty);
					BravodexPath lastPath = result.Paths.Last();
					if (lastPath.EffectiveType != pathType)
					{
						BravodexPath newPath = new BravodexPath();
						newPath.Result = result;
						newPath.PathType = pathType;
						newPath.EffectiveType = pathType;
						newPath.m_Points.Add(lastPath.LastPoint);
						result.Paths.Add(newPath);
						lastPath = newPath;
					}

					lastPath.m_Points.Add(new BravodexPoint
					{
						ID = measuredPoints.Last().ID
					});
					lastPath.PathType = pathType;
				}
			}

			result.FinishPointBeforeWalls = null;
			result.StartPointBeforeWalls = null;
			result.CalculatePoints(false);
			resultChanged = true;
		}

		/// <summary>
		/// Sets the stick flag on samples OpStart..OpEnd inclusive and keeps it for samples
		/// appended later.
		/// </summary>
		private void SetStickRange(int OpStart, int OpEnd, bool Value)
		{
			isStick = Value;
			for (int i = OpStart; i <= OpEnd; i++)
			{
				Points[i].IsStick = Value;
			}
		}

		/// <summary>
		/// Sets the stick flag and status on every sample from OpStart to the end and keeps the
		/// flag for samples appended later.
		/// </summary>
		private void SetStickFrom(int OpStart, bool Value, StatusFlag OpStatus)
		{
			isStick = Value;
			for (int i = OpStart; i < Points.Count; i++)
			{
				Points[i].IsStick = Value;
				Points[i].Status = OpStatus;
			}
		}

		/// <summary>
		/// Adds intermediate points between StartPoint and EndPoint with consecutive IDs starting
		/// at the movement's ID, then moves the movement to the next free ID and passes it to
		/// IdentifiedItem.SetNextId. E.g. ID 7 with three flight points gives 7, 8 and 9, and the
		/// movement becomes 10. A step mode other than the two handled adds nothing and changes no
		/// ID.
		/// </summary>
		private void AddFlightPoints(BravodexInternalPoint movement, int StartPoint, int EndPoint, double[] LvlForward)
		{
			int id = movement.ID;
			List<int> indices = null;
			switch (engine.options.flightPointStepMode)
			{
			case BravodexEngineOptions.FlightPointStepMode.TimeSteps:
				indices = GetTimeEquidistantIndices(StartPoint, EndPoint);
				break;
			case BravodexEngineOptions.FlightPointStepMode.DistanceSteps:
				indices = GetDistanceEquidistantIndices(StartPoint, EndPoint);
				break;
			}

			if (indices != null)
			{
				foreach (int item in indices)
				{
					double[] quat = Points[item].GyroBuffers.Quaternion;
					double[] quatPreHS = Points[item].AccelBuffers.Quaternion;
					BravodexInternalPoint flightPoint = new BravodexInternalPoint();
					flightPoint.ID = id;
					flightPoint.Tag = currentTag;
					flightPoint.IsFlightPoint = true;
					flightPoint.MovementTime = 0.0;
					flightPoint.Timestamp = Points[item].Timestamp;
					flightPoint.Quat = quat;
					flightPoint.Quat_PreHS = quatPreHS;
					if (gimbalMode)
					{
						flightPoint.Quat = QuaternionMath.ConjugateSandwich(flightPoint.Quat);
						flightPoint.Quat_PreHS = QuaternionMath.ConjugateSandwich(flightPoint.Quat_PreHS);
					}

					BravaFen.Utils.DeviceGeometryExtensions.AssignFrameCoordinates(engine.options.DevModel, flightPoint, Points[item].GyroBuffers.Correction, LvlForward, quat, gimbalMode);
					flightPoint.XYZ_RawPreHS = new double[3];
					measuredPoints.Add(flightPoint);
					id++;
				}

				movement.ID = id;
				IdentifiedItem.SetNextId(id);
			}
		}

		/// <summary>
		/// Sums distances between consecutive positions and, each time the total crosses
		/// flightPointStep, picks whichever of the two samples around the crossing lies nearer,
		/// then restarts the total at zero. E.g. step 0.5 with totals 0.3 then 0.6 picks the later
		/// sample, 0.1 past the step. StartPoint itself is never picked.
		/// </summary>
		private List<int> GetDistanceEquidistantIndices(int StartPoint, int EndPoint)
		{
			List<int> list = new List<int>();
			double distance = 0.0;
			double previousDistance = 0.0;
			for (int i = StartPoint + 1; i < EndPoint; i++)
			{
				double[] delta = QuaternionMath.SubtractVectors(Points[i].MagBuffers.Correction, Points[i - 1].MagBuffers.Correction);
				double item = Math.Sqrt(delta[0] * delta[0] + delta[1] * delta[1] + delta[2] * delta[2]);
				previousDistance = distance;
				distance += item;
				if (engine.options.flightPointStep > previousDistance && engine.options.flightPointStep <= distance)
				{
					if (engine.options.flightPointStep - previousDistance < distance - engine.options.flightPointStep)
					{
						list.Add(i - 1);
					}
					else
					{
						list.Add(i);
					}

					distance = 0.0;
					previousDistance = 0.0;
				}
			}

			return list;
		}

		/// <summary>
		/// Always includes StartPoint, then repeatedly picks the sample whose time since the last
		/// pick is nearest flightPointStep. E.g. step 0.1 s with samples 0.03 s apart compares 0.09
		/// with 0.12 and picks 0.09, which becomes the new reference.
		/// </summary>
		private List<int> GetTimeEquidistantIndices(int StartPoint, int EndPoint)
		{
			List<int> list = new List<int>();
			list.Add(StartPoint);
			int lastIndex = StartPoint;
			for (int i = StartPoint + 1; i < EndPoint; i++)
			{
				double previousElapsed = Points[i - 1].Timestamp - Points[lastIndex].Timestamp;
				double elapsed = Points[i].Timestamp - Points[lastIndex].Timestamp;
				if (engine.options.flightPointStep - previousElapsed < elapsed - engine.options.flightPointStep)
				{
					lastIndex = i - 1;
					list.Add(i - 1);
				}
			}

			return list;
		}

		/// <summary>
		/// Tests whether the normalized vector lies near the first axis: sqrt(1 - x²) is the sine
		/// of the angle to it, so the default 0.16 accepts about 9.2 degrees in either direction.
		/// </summary>
		internal bool IsNearVertical(double[] vector, double limit = DefaultTiltLimit)
		{
			bool result = false;
			double[] normalized = QuaternionMath.Normalize(vector);
			if (Math.Sqrt(1.0 - normalized[0] * normalized[0]) < limit)
			{
				result = true;
			}

			return result;
		}

		internal double GetMeanNorm(int StartCount, int EndCount)
		{
			return QuaternionMath.Norm(GetAverage(StartCount, EndCount));
		}

		/// <summary>
		/// Averages from the first sample at or after StartTime to the one before the first at or
		/// after EndTime, and throws with both indices when either is negative, as with an empty
		/// buffer or an EndTime at or before the first sample.
		/// </summary>
		internal double[] GetMeanBetween(double StartTime, double EndTime)
		{
			int startIndex = FindIndexAt(StartTime);
			int endIndex = FindIndexAt(EndTime) - 1;
			if (startIndex < 0 || endIndex < 0)
			{
				throw new Exception(StringTable.Lookup(16273) + startIndex.ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(16167) + endIndex.ToString(CultureInfo.InvariantCulture));
			}

			return GetAverage(startIndex, endIndex);
		}

		/// <summary>
		/// Per-axis average over the inclusive range, chosen by OptionB: 1 means the mean of
		/// Corrected, 2 the median of Current, anything else the mean of Current. For the median
		/// each axis is sorted on its own, and an even count averages the two middle values, e.g.
		/// 1, 2, 5, 9 gives 3.5.
		/// </summary>
		internal double[] GetAverage(int StartPoint, int EndPoint)
		{
			int count = EndPoint - StartPoint + 1;
			double[] average = new double[3];
			if (engine.options.OptionB == 1)
			{
				for (int i = StartPoint; i <= EndPoint; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						average[axis] += Points[i].Corrected[axis];
					}
				}
			}
			else if (engine.options.OptionB == 2)
			{
				int length = EndPoint - StartPoint + 1;
				// The scratch buffers grow to fit longer ranges and are reused afterwards.
				if (length > SortBufferX.Length)
				{
					SortBufferX = new double[length];
					SortBufferY = new double[length];
					SortBufferZ = new double[length];
				}

				for (int i = StartPoint; i <= EndPoint; i++)
				{
					SortBufferX[i - StartPoint] = Points[i].Current[0];
					SortBufferY[i - StartPoint] = Points[i].Current[1];
					SortBufferZ[i - StartPoint] = Points[i].Current[2];
				}

				Array.Sort(SortBufferX, 0, length);
				Array.Sort(SortBufferY, 0, length);
				Array.Sort(SortBufferZ, 0, length);
				if (length % 2 == 1)
				{
					int middle = length / 2;
					average[0] = SortBufferX[middle];
					average[1] = SortBufferY[middle];
					average[2] = SortBufferZ[middle];
				}
				else
				{
					int upper = length / 2;
					int lower = upper - 1;
					average[0] = (SortBufferX[lower] + SortBufferX[upper]) / 2.0;
					average[1] = (SortBufferY[lower] + SortBufferY[upper]) / 2.0;
					average[2] = (SortBufferZ[lower] + SortBufferZ[upper]) / 2.0;
				}
			}
			else
			{
				for (int i = StartPoint; i <= EndPoint; i++)
				{
					for (int axis = 0; axis < 3; axis++)
					{
						average[axis] += Points[i].Current[axis];
					}
				}
			}

			if (engine.options.OptionB != 2)
			{
				for (int axis = 0; axis < 3; axis++)
				{
					average[axis] /= count;
				}
			}

			return average;
		}

		/// <summary>
		/// Spread between the largest and smallest Current value of each axis over the inclusive
		/// range.
		/// </summary>
		internal double[] GetRange(int StartPoint, int EndPoint)
		{
			double[] minimum = new double[3]
			{
				double.MaxValue,
				double.MaxValue,
				double.MaxValue
			};
			double[] maximum = new double[3]
			{
				double.MinValue,
				double.MinValue,
				double.MinValue
			};
			for (int i = StartPoint; i <= EndPoint; i++)
			{
				for (int axis = 0; axis < 3; axis++)
				{
					maximum[axis] = Math.Max(maximum[axis], Points[i].Current[axis]);
					minimum[axis] = Math.Min(minimum[axis], Points[i].Current[axis]);
				}
			}

			double[] range = new double[3];
			for (int axis = 0; axis < 3; axis++)
			{
				range[axis] = maximum[axis] - minimum[axis];
			}

			return range;
		}

		/// <summary>
		/// Returns the last sample at or before Input, 0 when all samples are later, the last index
		/// when all are earlier, and -1 only for an empty buffer. The first guess assumes even
		/// spacing and the walks correct it, e.g. samples every 0.01 s from 0 to 1 and Input 0.537
		/// guess 54, then step back to 53.
		/// </summary>
		public int FindIndexBefore(double Input)
		{
			if (Points.Count > 0)
			{
				double span = Points.Last().Timestamp - Points[0].Timestamp;
				double fraction = (Input - Points[0].Timestamp) / span;
				int index = (int)Math.Round((Points.Count - 1) * fraction);
				if (index < 0)
				{
					index = 0;
				}
				else if (index >= Points.Count)
				{
					index = Points.Count - 1;
				}

				while (Points[index].Timestamp < Input)
				{
					index++;
					if (index >= Points.Count)
					{
						return Points.Count - 1;
					}
				}

				while (Points[index].Timestamp > Input && index > 0)
				{
					index--;
				}

				return index;
			}

			return -1;
		}

		/// <summary>
		/// Like FindIndexBefore but returns the first sample at or after Input, e.g. 54 for 0.537,
		/// and the last index when all samples are earlier.
		/// </summary>
		public int FindIndexAt(double Input)
		{
			if (Points.Count > 0)
			{
				double span = Points.Last().Timestamp - Points[0].Timestamp;
				double fraction = (Input - Points[0].Timestamp) / span;
				int index = (int)Math.Round((Points.Count - 1) * fraction);
				if (index < 0)
				{
					index = 0;
				}
				else if (index >= Points.Count)
				{
					index = Points.Count - 1;
				}

				while (Points[index].Timestamp < Input)
				{
					index++;
					if (index >= Points.Count)
					{
						return Points.Count - 1;
					}
				}

				while (Points[index].Timestamp > Input && index > 0)
				{
					index--;
				}

				if (Points[index].Timestamp < Input)
				{
					index++;
				}

				return index;
			}

			return -1;
		}

		/// <summary>
		/// Any axis above 10000 in magnitude is zeroed and the sample reported corrupt with a level
		/// 10 error, which makes AddSample drop it.
		/// </summary>
		private static BravodexWarning CheckAcceleration(double[] Accel, double MaxAccelThreshold)
		{
			bool corrupt = false;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(Accel[i]) > 10000.0)
				{
					Accel[i] = 0.0;
					corrupt = true;
				}
			}

			if (corrupt)
			{
				return new BravodexWarning
				{
					WarningType = BravodexWarning.BravodexWarningType.CorruptDataAcc,
					LevelDetail = 10,
					Level = BravodexWarning.WarningLevel.Error
				};
			}

			// An axis beyond the device maximum is saturated: the sample is kept, but flagged.
			if (Math.Abs(Accel[0]) > MaxAccelThreshold || Math.Abs(Accel[1]) > MaxAccelThreshold || Math.Abs(Accel[2]) > MaxAccelThreshold)
			{
				return new BravodexWarning
				{
					WarningType = BravodexWarning.BravodexWarningType.CrashImpact,
					LevelDetail = 10,
					Level = BravodexWarning.WarningLevel.Error
				};
			}

			return null;
		}

		/// <summary>
		/// Minimum stationary time before a run becomes a location: twice the deadband plus the
		/// minimum for the status, or plus MinDurationCal for calibration measurements whatever the
		/// status. Statuses not listed need only the deadband part.
		/// </summary>
		private static double GetMinimumDuration(StatusFlag Status, BravodexEngineOptions Options)
		{
			double duration = 2.0 * Options.DeadBandTime;
			if (Options.MeasurementType == BravodexModes.Calibration)
			{
				return duration + Options.MinDurationCal;
			}

			switch (Status)
			{
			case StatusFlag.Waiting_for_valid_first_location:
				duration += Options.MinDurationFL;
				break;
			case StatusFlag.Waiting_for_valid_pause_location:
				duration += Options.MinDurationPL;
				break;
			case StatusFlag.Waiting_to_restart_moving:
			case StatusFlag.Waiting_for_valid_second_location:
				duration += Options.MinDurationSL;
				break;
			}

			return duration;
		}

		/// <summary>
		/// Calibration counterpart of ProcessPoints: each stationary run longer than the minimum
		/// becomes one point holding the average and range of its trimmed samples, classified into
		/// a face tag, until all six faces have one. Handled samples are skipped through their
		/// cleared HasAccel flag, and minDuration follows the status at the start of the call.
		/// </summary>
		public void ProcessCalibrationSamples(double TimeStamp)
		{
			double limitTime = Math.Min(TimeStamp, lastDetectedTime) - engine.options.StatDetMeanDuration;
			int endIndex = FindIndexBefore(limitTime);
			double minDuration = GetMinimumDuration(status, engine.options);
			for (int index = lastProcessedIndex; index < endIndex; index++)
			{
				MotionSample sample = Points[index];
				if (!sample.HasAccel)
				{
					continue;
				}

				// A negative state means the gyro data is not ready; processing stops here until
				// the next call.
				int stability = engine.gyroProcessor.GetStationaryState(sample.Timestamp);
				if (stability < 0)
				{
					break;
				}

				sample.HasAccel = false;
				sample.IsStable = stability == 1;
				sample.IsLocked = sample.StationaryState == StationaryEnum.Stationary && sample.IsStable;
				if (sample.IsLocked != isStationary)
				{
					isStationary = sample.IsLocked;
					resultChanged = true;
				}

				if (sample.IsLocked)
				{
					stationaryCount++;
				}
				else
				{
					stationaryCount = 0;
				}

				sample.Count = stationaryCount;
				if (sample.IsLocked && status == StatusFlag.Waiting_for_valid_calibration_location)
				{
					// The point is built from the run trimmed by deadBandSamples at both ends and
					// carries the identity quaternion.
					int startIndex = index - stationaryCount;
					if (startIndex < 0)
					{
						startIndex = 0;
					}

					if (sample.Timestamp - Points[startIndex].Timestamp > minDuration)
					{
						status = StatusFlag.Waiting_to_restart_moving;
						int firstIndex = startIndex + deadBandSamples;
						int lastIndex = index - deadBandSamples;
						IdentifiedItem segment = new IdentifiedItem();
						BravodexInternalPoint point = new BravodexInternalPoint();
						point.ID = segment.Id;
						point.IsPausePoint = true;
						point.MovementTime = 0.0;
						point.Timestamp = Points[lastIndex].Timestamp;
						point.Quat = new double[4] { 1.0, 0.0, 0.0, 0.0 };
						point.Quat_PreHS = point.Quat;
						point.XYZ_RawPreHS = GetAverage(firstIndex, lastIndex);
						point.XYZ_RawPostHS = GetRange(firstIndex, lastIndex);
						point.XYZ_LF = new double[3];
						point.XYZ_BF = new double[3];
						currentTag = BravaFen.Utils.DeviceGeometryExtensions.ClassifyFace(point, engine.options.CalThresh0G, engine.options.CalThresh1G);
						point.Tag = currentTag;
						measuredPoints.Add(point);
						// Tag 0 marks no face; once every face has a point, the result receives
						// the points and the configured latitude and altitude.
						if (point.Tag > 0)
						{
							facesCalibrated[point.Tag - 1] = true;
							if (facesCalibrated.All((bool face) => face))
							{
								status = StatusFlag.Calibration_data_complete;
								result.InternalPoints = measuredPoints;
								result.Latitude = engine.options.Latitude;
								result.Altitude = engine.options.Altitude;
							}
						}

						// The trimmed run stops being stick samples, later samples become stick
						// samples, and the gyro processor is told which time range was stationary.
						SetStickRange(firstIndex, lastIndex, false);
						SetStickRange(lastIndex + 1, Points.Count - 1, true);
						engine.gyroProcessor.MarkStationaryRange(Points[firstIndex].Timestamp, Points[lastIndex].Timestamp);
						interfaceUpdate = true;
						resultChanged = true;
					}
				}
				else if (!sample.IsLocked && status == StatusFlag.Waiting_to_restart_moving)
				{
					// Moving again after a calibration location lets the next stationary run
					// count.
					status = StatusFlag.Waiting_for_valid_calibration_location;
					interfaceUpdate = true;
					resultChanged = true;
				}

				sample.Status = status;
			}
		}
	}
}
