/*
 * Buffers gyroscope rate samples, integrates them into orientation quaternions, classifies the
 * buffer as moving or stationary, and uses identified stationary segments to estimate per-axis
 * bias and rewrite orientations. PushGyroSample checks each rate, closes timing gaps with
 * interpolated midpoints and hands samples to AppendSample, which subtracts the latest segment's
 * bias and integrates. EvaluateStationary fills NaN rates and runs either a filter-based
 * time-domain detector or a sliding FFT detector, both advancing the shared processedIndex cursor.
 * The segment methods turn a time range into sample indices, compute a bias, flag validity and
 * recompute orientations from that range onward. CreateSegmentAligned and ApplySegmentCorrection
 * read segments.Last(), so a segment must already exist when they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen {

	internal class OrientationTracker {
		/// <summary>
		/// Nominal gyro rate in Hz; Restart reads it again from the device model, Reset does not.
		/// </summary>
		double sampleFreq;
		readonly BravodexEngine engine;
		internal List<OrientationSample> Samples;
		/// <summary>
		/// Set in Reset and Restart as sampleInterval*(1±gyroDtTolerance); at 100 Hz with tolerance
		/// 0.1 that gives 0.01 s, 0.011 s and 0.009 s.
		/// </summary>
		double sampleInterval, minInterval, maxInterval;
		/// <summary>
		/// While true, ApplySegmentCorrection skips all bias and orientation work and copies the
		/// state of the sample at activeSegmentStart instead.
		/// </summary>
		bool frozen = false;
		/// <summary>
		/// Passed to SetFrom for every new sample once Restart has run.
		/// </summary>
		bool restarted = false;
		/// <summary>
		/// Both are in rad/s, converted from the degree values in the device model.
		/// </summary>
		double staticThreshold, nearStaticThreshold;
		/// <summary>
		/// Strongest rotation-rate warning not yet collected by TakeWarning; it is replaced only by
		/// a higher LevelDetail.
		/// </summary>
		BravodexWarning pendingWarning = null;
		double maxRate, rateLowThreshold, rateHighThreshold;
		Filter[] filters;
		/// <summary>
		/// True until CreateSegment runs; while true, AppendSample neither subtracts a bias nor
		/// integrates orientation.
		/// </summary>
		bool awaitingSegment = false;
		/// <summary>
		/// processedIndex is the next sample the stationary detector will consume;
		/// activeSegmentStart is the first sample index of the segment that frozen copies come
		/// from.
		/// </summary>
		int minDurationSamples, processedIndex, meanWindow, activeSegmentStart;
		double[] rotationScale;
		/// <summary>
		/// accumulatedAngle integrates the bias-ramped z rate across the gap before a new segment,
		/// and maxAccumulatedAngle keeps its largest absolute value in radians.
		/// </summary>
		double maxAccumulatedAngle, accumulatedAngle, biasSumZ;
		/// <summary>
		/// One (timestamp, axis) entry per value that FillGaps interpolated; neither Reset nor
		/// Restart clears it.
		/// </summary>
		internal List<(double, int)> InterpolatedGaps = new List<(double, int)>();

		/// <summary>
		/// segments has to be created before Reset, because Reset clears it.
		/// </summary>
		public OrientationTracker(BravodexEngine owner) {
			engine = owner;
			sampleFreq = engine.options.DevModel.SampleFreq_Gyro;
			staticThreshold = engine.options.DevModel.gyroStaticThresh * Math.PI / 180;
			nearStaticThreshold = engine.options.DevModel.gyroNearStaticThresh * Math.PI / 180;
			maxRate = engine.options.DevModel.MaxGyroDPS * Math.PI / 180;
			rateLowThreshold = engine.options.RotateTooFastLowThreshold * Math.PI / 180;
			rateHighThreshold = engine.options.RotateTooFastHighThreshold * Math.PI / 180;
			Samples = new List<OrientationSample>();
			segments = new List<IdentifiedItem>();
			Reset();
		}

		/// <summary>
		/// Empties both buffers and sets every per-run flag back to its start value; InitDetector
		/// then rebuilds the detector state and sets processedIndex to zero.
		/// </summary>
		public void Reset() {
			Samples.Clear();
			Samples.TrimExcess();
			segments.Clear();
			segments.TrimExcess();
			sampleInterval = 1 / sampleFreq; maxInterval = sampleInterval * (1 + engine.options.DevModel.gyroDtTolerance); minInterval = sampleInterval * (1 - engine.options.DevModel.gyroDtTolerance);
			frozen = false;
			restarted = false;
			pendingWarning = null;
			awaitingSegment = true;
			activeSegmentStart = 0;
			nearestIndex = 0;
			biasSumZ = 0;
			rotationScale = new double[] { 1, 1, 1 };
			InitDetector();
		}
		/// <summary>
		/// Returns the first filter's Order in samples for the Standard detector and NaN for the
		/// FFT detector.
		/// </summary>
		public double GetWindowLength() {
			if (engine.options.StationaryDetectAlgorithm == BravodexEngineOptions.StationaryDetectAlgorithmEnum.Standard) {
				return filters[0].Order;
			}
			return double.NaN;

		}
		public int SampleCount() {
			return Samples.Count;
		}
		public void AppendSampleDump(ref System.Text.StringBuilder builder) {
			foreach (var sample in Samples) {
				sample.WriteCsv(ref builder);
			}
		}

		public double GetMaxAccumulatedAngleDeg() {
			return maxAccumulatedAngle * 180 / Math.PI;
		}

		/// <summary>
		/// Passing clear=false peeks at the warning without removing it.
		/// </summary>
		public BravodexWarning TakeWarning(bool clear = true) {
			var warning = pendingWarning;
			if (clear) {
				pendingWarning = null;
			}
			return warning;
		}
		public double GetBiasSumZ() {
			return biasSumZ;
		}

		public void Freeze() {
			frozen = true;
		}

		public void Unfreeze() {
			frozen = false;
		}

		/// <summary>
		/// Locks every stored segment whose Id is greater than the given one. activeSegmentStart
		/// becomes the first sample of the stored segment with the same Id, or 0 when no such
		/// segment is stored.
		/// </summary>
		public void ActivateSegment(IdentifiedItem segment) {
			foreach (var later in segments.FindAll(i => i.Id > segment.Id)) {
				var match = segments.Find(i => i.Id == later.Id);
				if (match != null) {
					match.IsLocked = true;
				}
			}
			var current = segments.Find(i => i.Id == segment.Id);
			if (current != null) {
				activeSegmentStart = current.Row;
			} else {
				activeSegmentStart = 0;
			}
		}

		/// <summary>
		/// Returns false when the sample is rejected. A gap of 0 or less (a duplicate or
		/// out-of-order timestamp) drops the sample but still returns true. For example, with
		/// maxInterval 0.011 s, a 0.02 s gap inserts a midpoint 0.01 s back and then recurses, so
		/// the second pass sees 0.01 s and appends the sample. Gaps of 4*maxInterval or more, and a
		/// gap exactly equal to maxInterval, append the sample only when the accelerometer side
		/// reports it can start a segment.
		/// </summary>
		public bool PushGyroSample(double[] rates, double timestamp, double extra = 0) {
			const int corruptLevel = 100;
			bool accepted = true;
			// Runs before the sample is stored, so warnings and saturation errors are raised even
			// for samples that are later dropped; the recursive call checks the same rates again.
			var level = CheckRotationRate(rates, maxRate, rateHighThreshold, rateLowThreshold, timestamp);
			if (level == corruptLevel) {
				BravodexErrorArgs error = new BravodexErrorArgs();
				error.ErrorType = BravodexErrorArgs.BravodexErrorType.CorruptData;
				engine.RaiseError(error);
				return false;
			} else {
				var sample = new OrientationSample();
				if (engine.options.DevModel.UseGyroCal) {
					sample.SetFrom(rates, true, restarted, engine.options.DevModel.ImuCalData_Gyro);
				} else {
					sample.SetFrom(rates, true, restarted, null);
				}
				sample.Timestamp = timestamp;
				if (Samples.Count == 0) {
					AppendSample(sample);
				} else {
					double gap = timestamp - Samples[Samples.Count - 1].Timestamp;
					if (gap <= 0) {
						accepted = true;
					} else if (gap < maxInterval) {
						AppendSample(sample);
					} else if (gap > maxInterval && gap < 4 * maxInterval) {
						// The midpoint gets the average of the two timestamps; recursion keeps
						// halving the gap until it falls below maxInterval.
						var midpoint = OrientationSample.Interpolate(Samples[Samples.Count - 1], sample, (timestamp + Samples[Samples.Count - 1].Timestamp) / 2);
						AppendSample(midpoint);
						accepted = PushGyroSample(rates, timestamp, extra);
					} else if (engine.accelProcessor.CanStartSegment()) {
						AppendSample(sample);
					} else {
						accepted = false;
					}
				}
			}
			return accepted;
		}

		/// <summary>
		/// Each sample's interval is its distance from the previous sample; the first sample uses
		/// the nominal interval. Once a segment exists, the sample is integrated from the previous
		/// sample's Quat. Any exception is rethrown with a message from the string table.
		/// </summary>
		internal void AppendSample(OrientationSample sample) {
			try {
				if (!awaitingSegment) {
					sample.SubtractBias(segments.Last().Offset);
				}
				if (Samples.Count > 0) {
					sample.SampleInterval = sample.Timestamp - Samples[Samples.Count - 1].Timestamp;
				} else {
					sample.SampleInterval = sampleInterval;
				}
				if (!awaitingSegment && !engine.useAlternateMode) {
					sample.Quat = QuaternionMath.IntegrateRotation(sample.Current, sample.SampleInterval, Samples[Samples.Count - 1].Quat, rotationScale);
					sample.Accum = QuaternionMath.QuaternionToEuler(sample.Quat);
				}
				var count = Samples.Count;
				Samples.Add(sample);
				if (count > 0) {
					// The new sample inherits the previous sample's validity, so a range opened by
					// SetValidRange extends over later arrivals.
					Samples[count].IsValid = Samples[count - 1].IsValid;
				}
			} catch (Exception e) {
				throw new Exception(StringTable.Lookup(16036), e);
			}
		}

		/// <summary>
		/// Repairs NaN rates in the newest stretch of the buffer by linear interpolation per axis.
		/// It searches back from the second-to-last sample for a sample with no NaN, which becomes
		/// the start anchor. EvaluateStationary has already checked that the last sample has no
		/// NaN, so every run of NaN ends at a real value.
		/// </summary>
		public void FillGaps() {
			int last = Samples.Count - 1;
			int start = Samples.Count - 2;
			if (start < 0 || last < 0) { return; }
			while (Samples[start].HasNaN() && start > 0) {
				--start;
			}
			// No earlier sample is complete, so everything except the newest sample is discarded.
			if (start == 0 && Samples[start].HasNaN()) {
				var newest = Samples.Last();
				Samples.Clear();
				Samples.Add(newest);
				return;
			}
			// anchor always trails i by one. Once a run is filled, the next position interpolates
			// from values that are already repaired.
			var anchor = start;
			for (int i = start + 1; i < last; i++) {
				for (int j = 0; j < 3; j++) {
					if (double.IsNaN(Samples[i].Current[j])) {
						int k = i + 1;
						while (k <= last && double.IsNaN(Samples[k].Current[j])) {
							++k;
						} // assume that the first one must be non-NaN.
						// Example: anchor value 1.0, two NaN, then 4.0 gives span 3 and steps 3,
						// so the filled values are 2.0 and 3.0.
						double span = Samples[k].Current[j] - Samples[anchor].Current[j];
						int steps = k - anchor;
						for (int r = i; r < k; r++) {
							Samples[r].Current[j] = Samples[anchor].Current[j] + span * (r - anchor) / steps;
							Samples[r].Previous[j] = Samples[r].Current[j];
							InterpolatedGaps.Add((Samples[r].Timestamp, j));
						}
					}
				}
				anchor++;
			}

			// Changed rates change orientation, so everything after the anchor is integrated
			// again.
			if (!awaitingSegment) {
				if (!engine.useAlternateMode) {
					for (int i = start + 1; i <= last; i++) {
						Samples[i].Quat = QuaternionMath.IntegrateRotation(Samples[i].Current, Samples[i].SampleInterval, Samples[i - 1].Quat, rotationScale);
						Samples[i].Accum = QuaternionMath.QuaternionToEuler(Samples[i].Quat);
					}
				}
			}
		}
		/// <summary>
		/// Returns -1 while the newest sample still has a NaN, waiting for a real value to close
		/// the gap. Otherwise it returns the timestamp of the last sample the detector classified,
		/// or -1.
		/// </summary>
		public double EvaluateStationary() {
			if (Samples.Last().HasNaN()) { return -1; }
			FillGaps();
			return DetectStationaryTime();
		}
		public double DetectStationaryTime() {
			if (engine.options.StationaryDetectAlgorithm == BravodexEngineOptions.StationaryDetectAlgorithmEnum.Standard) {
				return DetectTimeDomainStationary();
			}
			return DetectFftWindows();
		}

		/// <summary>
		/// Standard mode builds three per-axis filters. When the first filter is disabled, it also
		/// sets a mean window in samples, for example 0.1 s at 100 Hz gives 10. When the filter is
		/// enabled, meanWindow is 0, which selects per-sample classification. FFT mode sizes its
		/// window buffers and loads entry and exit coefficients.
		/// </summary>
		void InitDetector() {

			if (engine.options.StationaryDetectAlgorithm == BravodexEngineOptions.StationaryDetectAlgorithmEnum.Standard) {
				filters = Filter.CreateFilters(engine.options, sampleFreq, 3);
				if (!filters[0].IsEnabled) {
					int minSamplesPL = (int)Math.Round(engine.options.MinDurationPL / sampleInterval);
					int minSamplesFL = (int)Math.Round(engine.options.MinDurationFL / sampleInterval);
					minDurationSamples = Math.Min(minSamplesFL, minSamplesPL);
					meanWindow = (int)(engine.options.StatDetMeanDuration / sampleInterval);
				} else { meanWindow = 0; }
			} else {
				// 200 Hz gives a 128-sample window; any other rate gives 64 and halves the slide
				// step with integer division, so 32 becomes 16.
				WindowLength = Math.Abs(engine.options.DevModel.SampleFreq_Gyro - 200) < 0.1 ? 128 : 64;
				SlideStep = engine.options.SdaExperimentalConfig.SlideWindow;
				if (WindowLength == 64) {
					SlideStep /= 2;
				}
				AxisSignals = new double[3][];
				AxisScratch = new double[3][];
				for (int i = 0; i < 3; i++) {
					AxisSignals[i] = new double[WindowLength];
					AxisScratch[i] = new double[WindowLength];
				}
				if (engine.options.DevModel.FlagBravodexStick) {
					PrimaryCoeffs = engine.options.SdaExperimentalConfig.CoeffsStickGyro.ToRadians();
					SecondaryCoeffs = engine.options.SdaExperimentalConfig.CoeffsStickGyro.ToRadians().ScaleByHysteresis();
				} else {
					PrimaryCoeffs = engine.options.SdaExperimentalConfig.CoeffsNonStickGyro.ToRadians();
					SecondaryCoeffs = engine.options.SdaExperimentalConfig.CoeffsNonStickGyro.ToRadians().ScaleByHysteresis();
				}

				CurrentState = StationaryEnum.Moving;
			}
			// Scratch length for median bias: for example 100 Hz with a 5 s maximum duration gives
			// 501.
			int bufferLength = (int)Math.Round(engine.options.DevModel.SampleFreq_Gyro * Math.Max(engine.options.MaxDurationPL, engine.options.MaxDurationFL)) + 1;
			SortBufferX = new double[bufferLength];
			SortBufferY = new double[bufferLength];
			SortBufferZ = new double[bufferLength];

			processedIndex = 0;
		}
		/// <summary>
		/// PrimaryCoeffs decide entry into Stationary; SecondaryCoeffs, scaled by hysteresis,
		/// decide the return to Moving.
		/// </summary>
		internal SdaExperimentalCoeffs PrimaryCoeffs, SecondaryCoeffs;
		/// <summary>
		/// Last combined window state, carried between calls so the hysteresis survives.
		/// </summary>
		internal StationaryEnum CurrentState;
		internal double[][] AxisSignals, AxisScratch;
		internal int WindowLength, SlideStep;
		/// <summary>
		/// Slides a WindowLength window by SlideStep while a full window fits. All three axes
		/// Stationary gives Stationary, any axis Moving gives Moving, otherwise the previous state
		/// is kept. Example: 300 samples, window 128, step 32 processes starts 0 to 160, returns
		/// the timestamp of sample 287 and leaves processedIndex at 192. If no window fits, the
		/// timestamp at the unchanged processedIndex is returned.
		/// </summary>
		public double DetectFftWindows() {
			int lastStart = Samples.Count - WindowLength;
			if (lastStart < 0) { return -1; }

			var lastIndex = processedIndex;
			while (processedIndex <= lastStart) {
				var stateX = ClassifyAxisWindow(processedIndex, 0, CurrentState);
				var stateY = ClassifyAxisWindow(processedIndex, 1, CurrentState);
				var stateZ = ClassifyAxisWindow(processedIndex, 2, CurrentState);
				var combined = StationaryEnum.Moving;
				bool moving = false, stationary = false;
				if (stateX == StationaryEnum.Stationary && stateY == StationaryEnum.Stationary && stateZ == StationaryEnum.Stationary) {
					combined = StationaryEnum.Stationary;
					stationary = true;
				} else if (stateX == StationaryEnum.Moving || stateY == StationaryEnum.Moving || stateZ == StationaryEnum.Moving) {
					combined = StationaryEnum.Moving;
					moving = true;
				} else {
					combined = CurrentState;
				}
				CurrentState = combined;
				// Only samples still at NA are labelled, so in overlapping windows the earliest
				// window's decision stands; Corrected[0] holds +1 for moving and -1 for
				// stationary.
				for (int i = 0; i < WindowLength; i++) {
					var sample = Samples[processedIndex + i];
					if (sample.StationaryState == StationaryEnum.NA) {
						if (moving) {
							sample.StationaryState = StationaryEnum.Moving;
							sample.Corrected[0] = 1.0;
						} else if (stationary) {
							sample.StationaryState = StationaryEnum.Stationary;
							sample.Corrected[0] = -1.0;
						} else if (sample.StationaryState == StationaryEnum.NA) {
							sample.StationaryState = StationaryEnum.Moving;
							sample.Corrected[0] = 1.0;
						}
					}
				}
				lastIndex = processedIndex + WindowLength - 1;
				processedIndex += SlideStep;
			}
			if (lastIndex >= 0) { return Samples[lastIndex].Timestamp; }
			return -1;
		}
		/// <summary>
		/// Copies one axis into a reused buffer and takes its FFT magnitudes with FftSharp; 64 and
		/// 128 are powers of two, as the transform needs. The result can differ from the given
		/// state only in one direction: from Moving to Stationary, or from any other state to
		/// Moving.
		/// </summary>
		public StationaryEnum ClassifyAxisWindow(int start, int axis, StationaryEnum state) {
			for (int i = 0; i < WindowLength; i++) {
				AxisSignals[axis][i] = Samples[start + i].Current[axis];
			}
			var spectrum = FftSharp.FFT.Forward(AxisSignals[axis]);
			var magnitudes = FftSharp.FFT.Magnitude(spectrum, true);
			if (state == StationaryEnum.Moving) {
				if (IsStationaryFft(magnitudes, PrimaryCoeffs)) {
					return StationaryEnum.Stationary;
				}
			} else {
				if (IsMovingFft(magnitudes, SecondaryCoeffs)) { return StationaryEnum.Moving; }
			}
			return state;
		}

		/// <summary>
		/// Bin 0, the constant part of the signal, is skipped, so a steady bias does not count
		/// against stationarity. Bins 1 and 2, the mean and the peak of the remaining bins must all
		/// stay at or below their limits.
		/// </summary>
		internal static bool IsStationaryFft(double[] magnitudes, SdaExperimentalCoeffs coeffs) {
			if (magnitudes[1] > coeffs.Dc1) { return false; }
			if (magnitudes[2] > coeffs.Dc2) { return false; }
			var length = magnitudes.Length;
			double peak = 0, average = 0;
			for (int i = 1; i < length; i++) {
				if (magnitudes[i] > peak) {
					peak = magnitudes[i];
				}
				average += magnitudes[i] / (length - 1);
			}
			if (average > coeffs.Avg) { return false; }
			if (peak > coeffs.Max) { return false; }
			return true;
		}
		/// <summary>
		/// Applies the same four tests against hysteresis-scaled limits and reports moving as soon
		/// as any of them is exceeded.
		/// </summary>
		internal static bool IsMovingFft(double[] magnitudes, SdaExperimentalCoeffs coeffs) {
			bool quiet = true;
			var limits = coeffs.ScaleByHysteresis();
			if (magnitudes[1] > limits.Dc1) { quiet = false; }
			if (magnitudes[2] > limits.Dc2) { quiet = false; }
			var length = magnitudes.Length;
			double peak = 0, average = 0;
			for (int i = 1; i < length; i++) {
				if (magnitudes[i] > peak) {
					peak = magnitudes[i];
				}
				average += magnitudes[i] / (length - 1);
			}
			if (average > limits.Avg) { quiet = false; }
			if (peak > limits.Max) { quiet = false; }
			return !quiet;
		}
		/// <summary>
		/// Needs at least Order+meanWindow samples; after that, each call consumes every sample
		/// from processedIndex to the end.
		/// </summary>
		public double DetectTimeDomainStationary() {
			if (Samples.Count < filters[0].Order + meanWindow) {
				return -1;
			}
			int lastIndex = -1;
			while (processedIndex < Samples.Count) {
				// The filter output is stored Order samples back to compensate for the filter's
				// delay; earlier indices only advance the cursor.
				int index = processedIndex - filters[0].Order;
				if (index < 0) {
					++processedIndex; continue;
				}
				var filtered = Samples[index].Corrected;
				for (int i = 0; i < 3; ++i) {
					// The filters keep state and see each raw sample once, in order, so
					// classifying again needs InitDetector, as Restart does.
					filtered[i] = filters[i].Transform(Samples[processedIndex].Previous[i]);
				}
				if (meanWindow > 0) {
					var count = meanWindow;
					var first = index - meanWindow + 1;
					// Near the buffer start the window is clipped; for example meanWindow 10 at
					// index 4 averages only the 5 samples 0 to 4.
					if (first < 0) {
						first = 0;
						count = (index - first + 1);
					}
					for (int i = 0; i < count; i++) {
						for (int j = 0; j < 3; j++) {
							Samples[index].Spare[j] += Samples[first + i].Corrected[j];
						}
					}
					for (int i = 0; i < 3; i++) {
						Samples[index].Spare[i] /= count;
					}
					int movingCount = 0, staticCount = 0, nearStaticCount = 0;
					for (int i = 0; i < count; i++) {
						for (int j = 0; j < 3; j++) {
							var deviation = Math.Abs(Samples[index].Spare[j] - Samples[first + i].Corrected[j]);
							if (deviation < staticThreshold) {
								++staticCount;
							} else if (deviation < nearStaticThreshold) {
								++nearStaticCount;
							} else {
								++movingCount;
							}
						}
					}
					// One axis value past the near-static threshold makes the state Moving. All
					// values under the static threshold give Stationary; anything else gives
					// NearStationary.
					var state = StationaryEnum.NA;
					if (movingCount > 0) {
						state = StationaryEnum.Moving;
					} else if (nearStaticCount == 0) {
						state = StationaryEnum.Stationary;
					} else {
						state = StationaryEnum.NearStationary;
					}
					for (int i = 0; i < count; i++) {
						Samples[first + i].UpdateStationary(state);
					}
				} else {
					int movingCount = 0, staticCount = 0, nearStaticCount = 0;
					for (var axis = 0; axis < 3; ++axis) {
						if (Math.Abs(Samples[index].Corrected[axis]) < staticThreshold) {
							++staticCount;
						} else if (Math.Abs(Samples[index].Corrected[axis]) < nearStaticThreshold) {
							++nearStaticCount;
						} else {
							++movingCount;
						}
					}
					var state = StationaryEnum.NA;
					if (movingCount > 0) {
						state = StationaryEnum.Moving;
					} else if (nearStaticCount == 0) {
						state = StationaryEnum.Stationary;
					} else {
						state = StationaryEnum.NearStationary;
					}
					Samples[index].UpdateStationary(state);
					// In per-sample mode, a stationary sample is also marked invalid.
					if (Samples[index].StationaryState == StationaryEnum.Stationary) {
						Samples[index].IsValid = false;
					}
				}
				lastIndex = index;
				++processedIndex;
			}
			if (lastIndex >= 0) {
				return Samples[lastIndex].Timestamp;
			}
			return -1;
		}
		/// <summary>
		/// Stored segments, with Row and Column holding the first and last sample index, Scale and
		/// Limit their timestamps, and Offset the per-axis bias.
		/// </summary>
		List<IdentifiedItem> segments;
		/// <summary>
		/// Maps the time range to the first sample after Scale and the last sample at or before
		/// Limit, stores the segment, and clears awaitingSegment so later samples are de-biased and
		/// integrated. Samples inside the segment are marked invalid and later ones valid; rates
		/// from first onward are re-based on the new bias. Every quaternion in the range is pinned
		/// to the segment direction with zero yaw, and later samples are integrated again from that
		/// orientation.
		/// </summary>
		public double[] CreateSegment(IdentifiedItem segment) {
			int first = FindSampleIndex(segment.Scale) + 1;
			int last = FindSampleIndex(segment.Limit);
			var created = new IdentifiedItem();
			created.Row = first;
			created.Column = last;
			created.Scale = Samples[first].Timestamp;
			created.Limit = Samples[last].Timestamp;
			created.Offset = ComputeAxisBias(first, last);
			created.IsActive = true;
			created.Id = segment.Id;
			segments.Add(created);
			awaitingSegment = false;
			if (pendingWarning != null) {
				pendingWarning = null;
				// Dropping the pending warning and checking again from the segment end keeps only
				// rotation warnings raised after the segment; saturation errors in that stretch
				// are raised again.
				for (int i = last; i < Samples.Count; i++) {
					CheckRotationRate(Samples[i].Previous, maxRate, rateHighThreshold, rateLowThreshold, Samples[i].Timestamp);
				}
			}
			SetValidRange(created.Row, created.Column, false);
			SetValidRange(created.Column + 1, Samples.Count - 1, true);
			for (int i = first; i < Samples.Count; i++) {
				for (int j = 0; j < 3; j++) {
					Samples[i].Current[j] = Samples[i].Previous[j] - created.Offset[j];
				}
			}
			double[] orientation = QuaternionMath.ApplyYawRotation(segment.Direction, 0, 1, false);
			var euler = QuaternionMath.QuaternionToEuler(orientation);
			for (int i = first; i <= last; i++) {
				for (int j = 0; j < 4; j++) {
					Samples[i].TargetQuat[j] = orientation[j];
					Samples[i].Quat[j] = orientation[j];
					Samples[i].PrevQuat[j] = orientation[j];
					Samples[i].BaseQuat[j] = orientation[j];
				}
				Samples[i].Error = euler;
			}
			for (int i = last + 1; i < Samples.Count; i++) {
				var next = Samples[i];
				next.Quat = QuaternionMath.IntegrateRotation(next.Current, next.SampleInterval, Samples[i - 1].Quat, rotationScale);
				next.Accum = QuaternionMath.QuaternionToEuler(next.Quat);
			}
			return orientation;
		}
		/// <summary>
		/// Works like CreateSegment but needs an earlier segment and leaves awaitingSegment
		/// unchanged. It takes yaw from Gain[0] at the previous segment's first row when a
		/// selected, unlocked segment exists. Accum, Delta and Gain in the range are all set to one
		/// shared euler array, so writing into one of them changes all of them.
		/// </summary>
		public double[] CreateSegmentAligned(IdentifiedItem segment) {
			int first = FindSampleIndex(segment.Scale) + 1;
			int last = FindSampleIndex(segment.Limit);
			var created = new IdentifiedItem();
			created.Row = first;
			created.Column = last;
			created.Scale = Samples[first].Timestamp;
			created.Limit = Samples[last].Timestamp;
			created.Offset = ComputeAxisBias(first, last);
			created.IsActive = true;
			created.Id = segment.Id;
			var previous = segments.Last();
			segments.Add(created);
			if (pendingWarning != null) {
				pendingWarning = null;

				for (int i = last; i < Samples.Count; i++) {
					CheckRotationRate(Samples[i].Previous, maxRate, rateHighThreshold, rateLowThreshold, Samples[i].Timestamp);
				}
			}
			SetValidRange(created.Row, created.Column, false);
			SetValidRange(created.Column + 1, Samples.Count - 1, true);
			for (int i = first; i < Samples.Count; i++) {
				for (int j = 0; j < 3; j++) {
					Samples[i].Current[j] = Samples[i].Previous[j] - created.Offset[j];
				}
			}
			var yaw = 0.0;
			if (segments.FindLast(i => i.IsSelected && !i.IsLocked) != null) {
				yaw = Samples[previous.Row].Gain[0];
			}
			var orientation = QuaternionMath.ApplyYawRotation(segment.Direction, yaw, 1, false);

			var euler = QuaternionMath.QuaternionToEuler(orientation);
			// q and -q are the same rotation; the sign is flipped when the new orientation is
			// nearly opposite the previous target so later slerps take the short path.
			if (QuaternionMath.Dot4(orientation, Samples[previous.Row].TargetQuat) < -0.99) {
				orientation[0] = -orientation[0];
				orientation[1] = -orientation[1];
				orientation[2] = -orientation[2];
				orientation[3] = -orientation[3];
			}
			for (int i = first; i <= last; i++) {
				for (int j = 0; j < 4; j++) {
					Samples[i].TargetQuat[j] = orientation[j];
					Samples[i].Quat[j] = orientation[j];
					Samples[i].PrevQuat[j] = orientation[j];
					Samples[i].BaseQuat[j] = orientation[j];
				}
				Samples[i].Error = euler;
				Samples[i].Accum = euler;
				Samples[i].Delta = euler;
				Samples[i].Gain = euler;
			}
			for (int i = last + 1; i < Samples.Count; i++) {
				var next = Samples[i];
				next.Quat = QuaternionMath.IntegrateRotation(next.Current, next.SampleInterval, Samples[i - 1].Quat, rotationScale);
				next.Accum = QuaternionMath.QuaternionToEuler(next.Quat);
			}

			return orientation;
		}
		/// <summary>
		/// Same index mapping as CreateSegment: samples inside the range become invalid and every
		/// later sample valid.
		/// </summary>
		public void MarkStationaryRange(double startTime, double endTime) {
			int first = FindSampleIndex(startTime) + 1;
			int last = FindSampleIndex(endTime);
			SetValidRange(first, last, false);
			SetValidRange(last + 1, Samples.Count - 1, true);
		}
		/// <summary>
		/// Start index uses FindSampleIndexCeil, the first sample at or after Scale. The method
		/// returns the target quaternion, or null for a near-vertical direction. When frozen, it
		/// returns the active segment's TargetQuat array itself. All non-frozen modes write
		/// BaseQuat up to Column+1, so a sample must exist after the segment.
		/// </summary>
		internal double[] ApplySegmentCorrection(IdentifiedItem segment) {
			double[] result = null;
			int first = FindSampleIndexCeil(segment.Scale);
			int last = FindSampleIndex(segment.Limit);
			var created = new IdentifiedItem();
			created.Row = first;
			created.Column = last;
			created.Scale = Samples[first].Timestamp;
			created.Limit = Samples[last].Timestamp;
			created.Offset = ComputeAxisBias(first, last);
			created.Direction = segment.Direction;
			created.Weight = segment.Weight;
			created.IsSelected = true;
			created.Id = segment.Id;
			var previous = segments.Last();
			segments.Add(created);
			biasSumZ = 0;
			SetValidRange(created.Row, created.Column, false);
			SetValidRange(created.Column + 1, Samples.Count - 1, true);
			if (!frozen) {

				maxAccumulatedAngle = 0;
				accumulatedAngle = 0;

				double[] target = null;
				if (engine.options.QHS2Mode == BravodexEngineOptions.QHS2ModeEnum.Normal || engine.options.QHS2Mode == BravodexEngineOptions.QHS2ModeEnum.NormalWithDiff || engine.options.QHS2Mode == BravodexEngineOptions.QHS2ModeEnum.SFO || engine.options.QHS2Mode == BravodexEngineOptions.QHS2ModeEnum.BiasOnly) {
					created.Offset = ComputeAxisBias(first, last);

					var step = new double[3];
					var drift = new double[3];

					// The bias ramps linearly across the gap. Example: previous z offset 0.010
					// ending at 100, new 0.020 starting at 110 gives span 10 and step 0.001.
					// Sample 101 subtracts 0.001 and sample 110 subtracts the full 0.010.
					var span = created.Row - previous.Column;

					{
						for (int i = 0; i < 3; i++) {
							step[i] = (created.Offset[i] - previous.Offset[i]) / span;
							drift[i] = step[i];
						}

						for (int i = previous.Column + 1; i <= created.Row; ++i) {
							for (int j = 0; j < 3; ++j) {
								Samples[i].Velocity[j] = Samples[i].Current[j] - drift[j];
								drift[j] += step[j];
							}
							// biasSumZ and the z angle cover only the gap;
							// GetMaxAccumulatedAngleDeg reports the peak in degrees.
							biasSumZ += Samples[i].Velocity[2];
							accumulatedAngle += Samples[i].Velocity[2] * Samples[i].SampleInterval;
							if (Math.Abs(accumulatedAngle) > maxAccumulatedAngle) { maxAccumulatedAngle = Math.Abs(accumulatedAngle); }
						}
						// Velocity is computed before Current is overwritten, because it must use
						// the old Current plus the full ramp.
						for (int i = created.Row + 1; i <= created.Column; ++i) {
							for (int j = 0; j < 3; ++j) {
								Samples[i].Velocity[j] = Samples[i].Current[j] - drift[j];
								Samples[i].Current[j] = Samples[i].Previous[j] - created.Offset[j];
							}
						}

						for (int i = created.Column + 1; i < Samples.Count; ++i) {
							for (int j = 0; j < 3; ++j) {
								Samples[i].Velocity[j] = 0;
								Samples[i].Current[j] = Samples[i].Previous[j] - created.Offset[j];
							}
						}

						// PrevQuat is integrated again across the gap from the ramp-corrected
						// Velocity, starting at the previous segment's end orientation.
						Samples[previous.Column].PrevQuat = Samples[previous.Column].Quat;
						Samples[previous.Column].Delta = Samples[previous.Column].Accum;
						for (var i = previous.Column + 1; i <= created.Row; ++i) {
							Samples[i].PrevQuat = QuaternionMath.IntegrateRotation(Samples[i].Velocity, Samples[i].SampleInterval, Samples[i - 1].PrevQuat, rotationScale);
							Samples[i].Delta = QuaternionMath.QuaternionToEuler(Samples[i].PrevQuat);
						}
					}
				} else {
					// Modes outside the bias-ramp group take PrevQuat and Delta straight from the
					// existing integration.
					for (int i = previous.Column; i <= created.Row; ++i) {
						Samples[i].PrevQuat = Samples[i].Quat;
						Samples[i].Delta = Samples[i].Accum;
						biasSumZ += Samples[i].Current[2];
					}
				}

				// The target keeps the integrated heading at the segment start (Delta[0]) and
				// applies the segment's direction for the other axes.
				target = QuaternionMath.ApplyYawRotation(created.Direction, Samples[created.Row].Delta[0], 1, false);
				result = target;

				// Near vertical, the target becomes the integrated orientation at the segment
				// start, and null is returned.
				if (QuaternionMath.IsNearVertical(created.Direction)) {
					for (int i = 0; i < 4; i++) {
						target[i] = Samples[created.Row].PrevQuat[i];
					}
					result = null;
				}

				if (QuaternionMath.Dot4(target, Samples[created.Row].PrevQuat) < -0.99) {
					target[0] = -target[0];
					target[1] = -target[1];
					target[2] = -target[2];
					target[3] = -target[3];
				}

				var targetEuler = QuaternionMath.QuaternionToEuler(target);
				for (int i = created.Row; i <= created.Column; i++) {
					for (int j = 0; j < 4; j++) {
						Samples[i].TargetQuat[j] = target[j];
					}
					Samples[i].Error = targetEuler;
				}


				// The correction is the rotation between the integrated and target orientation at
				// Row. It is slerped in by sample count, with steps = span-2 so fractions run from
				// 0 at Column+1 to 1 at Row-1. Example: Column 100 and Row 110 give steps 8;
				// sample 105 gets 0.5.
				if (engine.options.QHS2Mode == BravodexEngineOptions.QHS2ModeEnum.Normal) {
					var correction = QuaternionMath.Normalize(QuaternionMath.Divide(Samples[created.Row].PrevQuat, target));
					var identity = new double[] { 1, 0, 0, 0 };
					var steps = created.Row - previous.Column - 2;

					for (int i = previous.Column + 1; i < created.Row; i++) {
						var fraction = (double)(i - previous.Column - 1) / steps;
						var blend = QuaternionMath.Slerp(identity, correction, fraction);
						Samples[i].BaseQuat = QuaternionMath.Normalize(QuaternionMath.Multiply(Samples[i].PrevQuat, blend));
						Samples[i].Gain = QuaternionMath.QuaternionToEuler(Samples[i].BaseQuat);
					}
					for (int i = created.Row; i <= created.Column + 1; i++) {
						for (int j = 0; j < 4; j++) {
							Samples[i].BaseQuat[j] = target[j];
						}
						Samples[i].Gain = QuaternionMath.QuaternionToEuler(Samples[i].BaseQuat);
					}
				} else if (engine.options.QHS2Mode == BravodexEngineOptions.QHS2ModeEnum.NormalWithDiff) {
					var correction = QuaternionMath.Normalize(QuaternionMath.Divide(Samples[created.Row].PrevQuat, target));
					double totalRotation = 0;
					for (int i = previous.Column + 1; i < created.Row; i++) {
						totalRotation += QuaternionMath.Norm(Samples[i].Velocity);
					}
					var identity = new double[] { 1, 0, 0, 0 };
					double rotationSoFar = 0;
					for (int i = previous.Column + 1; i < created.Row; i++) {
						rotationSoFar += QuaternionMath.Norm(Samples[i].Velocity);
						double fraction = rotationSoFar / totalRotation;
						var blend = QuaternionMath.Slerp(identity, correction, fraction);
						Samples[i].BaseQuat = QuaternionMath.Normalize(QuaternionMath.Multiply(Samples[i].PrevQuat, blend));
						Samples[i].Gain = QuaternionMath.QuaternionToEuler(Samples[i].BaseQuat);
					}
					for (int i = created.Row; i <= created.Column + 1; i++) {
						for (int j = 0; j < 4; j++) {
							Samples[i].BaseQuat[j] = target[j];
						}
						Samples[i].Gain = QuaternionMath.QuaternionToEuler(Samples[i].BaseQuat);
					}
				} else if (engine.options.QHS2Mode == BravodexEngineOptions.QHS2ModeEnum.SFO) {
					Samples[previous.Column].BaseQuat = Samples[previous.Column].PrevQuat;

					for (int i = created.Row + 1; i <= created.Column + 1; i++) {
						for (int j = 0; j < 4; j++) {
							Samples[i].BaseQuat[j] = Samples[created.Row].BaseQuat[j];
						}
						Samples[i].Gain = Samples[created.Row].Gain;
					}
				} else if (engine.options.QHS2Mode == BravodexEngineOptions.QHS2ModeEnum.ZVUPOnly) {
					var correction = QuaternionMath.Normalize(QuaternionMath.Divide(Samples[created.Row].PrevQuat, target));
					var identity = new double[] { 1, 0, 0, 0 };
					var steps = created.Row - previous.Column - 2;

					for (int i = previous.Column + 1; i < created.Row; i++) {
						var fraction = (double)(i - previous.Column - 1) / steps;
						var blend = QuaternionMath.Slerp(identity, correction, fraction);
						Samples[i].BaseQuat = QuaternionMath.Normalize(QuaternionMath.Multiply(Samples[i].PrevQuat, blend));
						Samples[i].Gain = QuaternionMath.QuaternionToEuler(Samples[i].BaseQuat);
					}
					for (int i = created.Row; i <= created.Column + 1; i++) {
						for (int j = 0; j < 4; j++) {
							Samples[i].BaseQuat[j] = target[j];
						}
						Samples[i].Gain = QuaternionMath.QuaternionToEuler(Samples[i].BaseQuat);
					}
				} else {
					for (int i = previous.Column; i <= created.Row; i++) {
						for (int j = 0; j < 4; j++) {
							Samples[i].BaseQuat[j] = Samples[i].PrevQuat[j];
						}
						Samples[i].Gain = Samples[i].Delta;
					}
					for (int i = created.Row + 1; i <= created.Column + 1; i++) {
						for (int j = 0; j < 4; j++) {
							Samples[i].BaseQuat[j] = Samples[created.Row].PrevQuat[j];
						}
						Samples[i].Gain = Samples[created.Row].Delta;
					}
				}
				activeSegmentStart = created.Row;

			} else {
				for (int i = previous.Column + 1; i <= last; i++) {
					for (int j = 0; j < 4; j++) {
						Samples[i].Quat[j] = Samples[activeSegmentStart].Quat[j];
						Samples[i].PrevQuat[j] = Samples[activeSegmentStart].PrevQuat[j];
						Samples[i].BaseQuat[j] = Samples[activeSegmentStart].BaseQuat[j];
					}
					for (int j = 0; j < 3; j++) {
						Samples[i].Accum[j] = Samples[activeSegmentStart].Accum[j];
						Samples[i].Delta[j] = Samples[activeSegmentStart].Delta[j];
						Samples[i].Gain[j] = Samples[activeSegmentStart].Gain[j];
					}
				}

				result = Samples[activeSegmentStart].TargetQuat;
			}
			return result;
		}
		/// <summary>
		/// OptionA 1 averages the detector's Corrected values and OptionA 2 takes the per-axis
		/// median of raw Previous rates; any other value averages Previous. Median example: sorted
		/// 1, 2, 3, 5 gives (2+3)/2 = 2.5.
		/// </summary>
		internal double[] ComputeAxisBias(int first, int last) {
			var bias = new double[3];
			var count = last - first + 1;
			if (engine.options.OptionA == 1) {
				for (int i = first; i <= last; i++) {
					for (int j = 0; j < 3; j++) {
						bias[j] += Samples[i].Corrected[j];
					}
				}
			}
			else if (engine.options.OptionA == 2) {
				int length = last - first + 1;
				// The scratch buffers grow when a segment is longer than the size InitDetector
				// chose.
				if (length > SortBufferX.Length) {
					SortBufferX = new double[length];
					SortBufferY = new double[length];
					SortBufferZ = new double[length];
				}
				for (int i = first; i <= last; i++) {
					SortBufferX[i - first] = Samples[i].Previous[0];
					SortBufferY[i - first] = Samples[i].Previous[1];
					SortBufferZ[i - first] = Samples[i].Previous[2];
				}
				Array.Sort(SortBufferX, 0, length);
				Array.Sort(SortBufferY, 0, length);
				Array.Sort(SortBufferZ, 0, length);
				if (length % 2 == 1) {
					int middle = length / 2;
					bias[0] = SortBufferX[middle];
					bias[1] = SortBufferY[middle];
					bias[2] = SortBufferZ[middle];
				}
				else {
					int upper = length / 2;
					int lower = upper - 1;
					bias[0] = (SortBufferX[lower] + SortBufferX[upper]) / 2;
					bias[1] = (SortBufferY[lower] + SortBufferY[upper]) / 2;
					bias[2] = (SortBufferZ[lower] + SortBufferZ[upper]) / 2;
				}
			}
			else {
				for (int i = first; i <= last; i++) {
					for (int j = 0; j < 3; j++) {
						bias[j] += Samples[i].Previous[j];
					}
				}
			}
			if (engine.options.OptionA != 2) {
				for (int i = 0; i < 3; i++) {
					bias[i] /= count;
				}
			}
			return bias;
		}
		/// <summary>
		/// Scratch arrays for the median; only the first length entries are sorted and read.
		/// </summary>
		internal double[] SortBufferX;
		internal double[] SortBufferY;
		internal double[] SortBufferZ;
		/// <summary>
		/// Cursor for GetNearestBias; 0 forces a fresh search.
		/// </summary>
		int nearestIndex;
		/// <summary>
		/// Built for callers that step through time in order. When the cursor is within two nominal
		/// intervals of the requested time, it only advances by one; otherwise it searches. It then
		/// picks the closest of the three neighbours, preferring the earlier one and then the later
		/// one on ties. The sample's Velocity array is returned itself.
		/// </summary>
		internal double[] GetNearestBias(double time) {
			if (nearestIndex == 0 || Math.Abs(Samples[nearestIndex].Timestamp - time) > 2 * sampleInterval) {
				nearestIndex = FindSampleIndex(time);
			} else {
				nearestIndex++;
			}
			int best = nearestIndex;
			var distances = new double[3];
			distances[0] = nearestIndex > 0 ? Math.Abs(Samples[nearestIndex - 1].Timestamp - time) : double.MaxValue;
			distances[1] = nearestIndex < Samples.Count ? Math.Abs(Samples[nearestIndex].Timestamp - time) : double.MaxValue;
			distances[2] = nearestIndex + 1 < Samples.Count ? Math.Abs(Samples[nearestIndex + 1].Timestamp - time) : double.MaxValue;
			var closest = distances.Min();
			if (distances[0] == closest) {
				best--;
			} else if (distances[2] == closest) {
				best++;
			}
			nearestIndex = best;
			return Samples[nearestIndex].Velocity;
		}
		internal double[] GetInterpolatedOrientation(double time) {
			int index = FindSampleIndex(time);
			// Recent samples may still change through detection, so only indices more than Order+5
			// (Standard) or WindowLength-SlideStep+4 (FFT) samples from the end are answered.
			// Example: 1000 samples and Order 20 allow indices below 975.
			int margin = engine.options.StationaryDetectAlgorithm == BravodexEngineOptions.StationaryDetectAlgorithmEnum.Standard ? 5 + filters[0].Order : WindowLength - SlideStep + 4;
			if (index >= 0 && index < Samples.Count - margin) {
				if (Samples[index].Timestamp == time) {
					return QuaternionMath.CloneUnlessNaN(Samples[index].BaseQuat, true);
				} else {
					if (index + 1 < Samples.Count) {
						// FindSampleIndex gives the sample at or before time, so the fraction is
						// measured over the next sample's interval.
						double fraction = (time - Samples[index].Timestamp) / Samples[index + 1].SampleInterval;
						return QuaternionMath.CloneUnlessNaN(QuaternionMath.Slerp(Samples[index].BaseQuat, Samples[index + 1].BaseQuat, fraction), true);
					} else {
						return null;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns 1 for stationary, 0 for not stationary, and -1 when the time lies too close to
		/// the unprocessed tail. An exact timestamp match is answered without the margin check.
		/// Between two samples, both must be stationary. Index errors, such as an empty buffer
		/// giving index -1, are rethrown with a string-table message.
		/// </summary>
		public int GetStationaryState(double time) {
			int index = FindSampleIndex(time);
			int state = -1;
			int margin = 0;
			margin = engine.options.StationaryDetectAlgorithm == BravodexEngineOptions.StationaryDetectAlgorithmEnum.Standard ? filters[0].Order : WindowLength - SlideStep;
			try {
				if (Samples[index].Timestamp == time) {
					state = Samples[index].StationaryState == StationaryEnum.Stationary ? 1 : 0;
				} else if (index + 1 < processedIndex - margin) {
					state = (Samples[index].StationaryState == StationaryEnum.Stationary && Samples[index + 1].StationaryState == StationaryEnum.Stationary) ? 1 : 0;
				} else {
					state = -1;
				}
			} catch (Exception e) {
				throw new Exception(StringTable.Lookup(13839), e);
			}
			return state;
		}
		/// <summary>
		/// Same lookup rules as GetStationaryState. It returns the integrated Quat, slerped between
		/// neighbours when needed, with IsInitialized telling whether both neighbours are
		/// stationary; it returns null in the unprocessed tail.
		/// </summary>
		public SeriesData GetStationaryEstimate(double time) {
			int index = FindSampleIndex(time);
			int margin = engine.options.StationaryDetectAlgorithm == BravodexEngineOptions.StationaryDetectAlgorithmEnum.Standard ? filters[0].Order : WindowLength - SlideStep;
			try {
				if (Samples[index].Timestamp == time) {
					return new SeriesData { Samples = QuaternionMath.CloneUnlessNaN(Samples[index].Quat, false), IsInitialized = Samples[index].StationaryState == StationaryEnum.Stationary };
				} else if (index + 1 < processedIndex - margin) {
					double fraction = (time - Samples[index].Timestamp) / Samples[index + 1].SampleInterval;
					return new SeriesData { Samples = QuaternionMath.CloneUnlessNaN(QuaternionMath.Slerp(Samples[index].Quat, Samples[index + 1].Quat, fraction), false), IsInitialized = Samples[index].StationaryState == StationaryEnum.Stationary && Samples[index + 1].StationaryState == StationaryEnum.Stationary };
				} else {
					return null;
				}
			} catch (Exception e) {
				throw new Exception(StringTable.Lookup(14292), e);
			}
		}
		/// <summary>
		/// Keeps the buffered samples but drops all segments, resets each sample's derived state
		/// and classifies the whole buffer again from index 0. It also sets restarted, so new
		/// samples are created accordingly; nearestIndex and InterpolatedGaps are not reset.
		/// </summary>
		internal void Restart() {
			sampleFreq = engine.options.DevModel.SampleFreq_Gyro;
			sampleInterval = 1 / sampleFreq;
			maxInterval = sampleInterval * (1 + engine.options.DevModel.gyroDtTolerance);
			minInterval = sampleInterval * (1 - engine.options.DevModel.gyroDtTolerance);
			segments.Clear();
			segments.TrimExcess();
			frozen = false;
			restarted = true;
			pendingWarning = null;
			awaitingSegment = true;
			activeSegmentStart = 0;
			biasSumZ = 0;
			rotationScale = new double[] { 1, 1, 1 };
			InitDetector();
			foreach (var sample in Samples) {
				sample.ResetState();
			}
			DetectStationaryTime();
		}
		/// <summary>
		/// Inclusive range; nothing happens when first is greater than last.
		/// </summary>
		void SetValidRange(int first, int last, bool valid) {
			for (int i = first; i <= last; ++i) {
				Samples[i].IsValid = valid;
			}
		}
		/// <summary>
		/// Guesses a position assuming even spacing, then walks to the sample at or before time.
		/// Times before the first sample give 0, times after the last give the last index, and an
		/// empty buffer gives -1. Example: 100 samples at 0.00 to 0.99 s and time 0.347 guess 35
		/// (0.35), which steps back to 34.
		/// </summary>
		public int FindSampleIndex(double time) {
			if (Samples.Count > 0) {
				var duration = Samples.Last().Timestamp - Samples[0].Timestamp;
				var position = (time - Samples[0].Timestamp) / duration;
				int index = (int)Math.Round((Samples.Count - 1) * position);
				if (index < 0) { index = 0; } else if (index >= Samples.Count) { index = Samples.Count - 1; }
				while (Samples[index].Timestamp < time) {
					++index;
					if (index >= Samples.Count) { return Samples.Count - 1; }
				}
				for (; Samples[index].Timestamp > time && index > 0; --index) { }
				return index;
			}
			return -1;
		}
		/// <summary>
		/// Same search, then moves one step forward if needed, giving the first sample at or after
		/// time; 0.347 in the example above gives 35.
		/// </summary>
		public int FindSampleIndexCeil(double time) {
			if (Samples.Count > 0) {
				double duration = Samples.Last().Timestamp - Samples[0].Timestamp;
				double position = (time - Samples[0].Timestamp) / duration;
				int index = (int)Math.Round((Samples.Count - 1) * position);
				if (index < 0) { index = 0; } else if (index >= Samples.Count) { index = Samples.Count - 1; }
				while (Samples[index].Timestamp < time) {
					++index;
					if (index >= Samples.Count) { return Samples.Count - 1; }
				}
				for (; Samples[index].Timestamp > time && index > 0; --index) { }
				if (Samples[index].Timestamp < time) { index++; }
				return index;
			}
			return -1;
		}
		/// <summary>
		/// Returns 0 as soon as any axis is NaN or infinite, 100 for any magnitude over 10000, else
		/// 90, 10 or 4 by threshold. X and Y are compared against 0.707 of each limit and Z against
		/// the full limit. Example: a 2000°/s limit is about 34.9 rad/s, so X at 25 rad/s already
		/// exceeds 24.7 and counts as saturated.
		/// </summary>
		int CheckRotationRate(double[] rates, double saturation, double highThreshold, double lowThreshold, double timestamp) {
			const int levelNone = 0, levelTip = 1, levelWarning = 4, levelError = 10, levelSaturated = 90, levelCorrupt = 100;
			int level = levelNone;
			for (int k = 0; k < 3; k++) {
				if (double.IsInfinity(rates[k]) || double.IsNaN(rates[k])) {
					return levelNone;
				} else if (Math.Abs(rates[k]) > 10000) {
					return levelCorrupt;
				}
			}
			if (level == levelNone) {
				if (Math.Abs(rates[0]) > 0.707 * saturation || Math.Abs(rates[1]) > 0.707 * saturation || Math.Abs(rates[2]) > saturation) {
					level = levelSaturated;
				} else if (Math.Abs(rates[0]) > 0.707 * highThreshold || Math.Abs(rates[1]) > 0.707 * highThreshold || Math.Abs(rates[2]) > highThreshold) {
					level = levelError;
				} else if (Math.Abs(rates[0]) > 0.707 * lowThreshold || Math.Abs(rates[1]) > 0.707 * lowThreshold || Math.Abs(rates[2]) > lowThreshold) {
					level = levelWarning;
				}
			}
			if (level > levelNone) {
				// Saturation raises an error on every call. It leaves no warning behind, because
				// the switch below only builds warnings for levels 1, 4 and 10.
				if (level == levelSaturated) {
					BravodexErrorArgs error = new BravodexErrorArgs();
					error.ErrorType = BravodexErrorArgs.BravodexErrorType.SaturationGyro;
					engine.RaiseError(error);
				}
				if (pendingWarning == null || pendingWarning.LevelDetail < level) {
					switch (level) {
						case levelWarning:
							pendingWarning = new BravodexWarning { WarningType = BravodexWarning.BravodexWarningType.RotationTooFast, LevelDetail = levelWarning, Level = BravodexWarning.WarningLevel.Warning, Timestamp = timestamp };
							break;
						case levelTip:
							pendingWarning = new BravodexWarning { WarningType = BravodexWarning.BravodexWarningType.RotationTooFast, LevelDetail = levelTip, Level = BravodexWarning.WarningLevel.Tip, Timestamp = timestamp };
							break;
						default:
							if (level == levelError) {
								pendingWarning = new BravodexWarning { WarningType = BravodexWarning.BravodexWarningType.RotationTooFast, LevelDetail = levelError, Level = BravodexWarning.WarningLevel.Error, Timestamp = timestamp };
							}
							break;
					}
				}
			}
			return level;
		}
	}
}
