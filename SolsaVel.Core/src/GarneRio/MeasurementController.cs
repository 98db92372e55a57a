/*
 * Runs one measurement session at a time around an injected measurement engine. Start subscribes
 * to the engine's measurement, error and restart events and starts the engine; Stop unsubscribes,
 * cancels pending work, stops the engine and clears the countdown timer. Each measurement event is
 * handled in turn: it builds a result when the status changes, writes GPS or LDM tags onto the
 * first and last default points, drives a green/yellow/red/dead countdown, updates LEDs and audio,
 * and re-raises the result and the event. The static semaphore LockAwait is shared by every
 * instance and serializes Start, Stop and event handling, and _isStarted gates each of them.
 * Engine errors queue a Stop, and engine restarts run Stop and then Start with the remembered mode
 * and path type.
 */
using System.Diagnostics;
using SolsaVel.Core.Audio;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Exceptions;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Location;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Utilities;
using BravaFen;
using static BravaFen.BravodexPath;

using Timer = System.Timers.Timer;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;


namespace SolsaVel.Core.GarneRio
{
    public class MeasurementController : IMeasurementController
    {
        #region Members 

        private readonly IMeasurementEngine _measurementEngine;
        private readonly ILEDControlService _ledController;
        private readonly IAudioControlService _audioController;
        private readonly IMeasurementResultHandler _resultHandler;
        private readonly ICoachService _coachService;
        private readonly ILocationService _locationService;
        private readonly IBluetoothLDMService _ldmService;

        /// <summary>
        /// Created anew by each Start and passed to the engine and to LED updates; Stop cancels it
        /// so engine work tied to the session can end.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Replaced on every measurement event and passed to the LDM one-shot query; Stop cancels
        /// the current one so a handler waiting on the device can return and release LockAwait.
        /// </summary>
        private CancellationTokenSource _ldmCancellationTokenSource;

        private MeasurementMode _mode;
        private bool _isStarted;
        private bool _isPaused;

        /// <summary>
        /// Start location and start LDM reading are captured at the Waiting_to_start_moving status,
        /// used later to tag the first point, and reset to null by Start.
        /// </summary>
        private LocationModel _startLocation;
        private LDMDataEventArgs _startLdm;
        /// <summary>
        /// The stopwatch, not the timer, is the source of elapsed time; the timer only triggers
        /// ticks, and both are paused and resumed together.
        /// </summary>
        private PausableTimer _timer;
        private readonly Stopwatch _timerStopwatch = new Stopwatch();
        private MeasurementTimerState _currentTimerState;

        /// <summary>
        /// Used as an async mutex with count 1; it is not reentrant, so code already holding it
        /// must not await Stop or Start directly.
        /// </summary>
        private static readonly SemaphoreSlim LockAwait = new SemaphoreSlim(1, 1);

        // Eventually we will need to address how these are set depending on the app, and provide getters/setters externally
        public static readonly TimeSpan GreenDuration = TimeSpan.FromSeconds(6);
        /// <summary>
        /// Base phase lengths, 13 s in total; SetTimerBarDurations doubles them to 12, 6 and 8 s
        /// (26 s) when the mode's timer bar setting is Extended.
        /// </summary>
        public static readonly TimeSpan YellowDuration = TimeSpan.FromSeconds(3);
        public static readonly TimeSpan RedDuration = TimeSpan.FromSeconds(4);
        
        #endregion

        #region EventHandlers & Properties

        /// <summary>
        /// Raised whenever Durations is replaced.
        /// </summary>
        public event EventHandler<MeasurementTimerDurations> TimerDidChange;

        /// <summary>
        /// Raised on every timer tick with the stopwatch's elapsed time.
        /// </summary>
        public event EventHandler<TimeSpan> TimerDidUpdate;

        public MeasurementTimerDurations Durations { get; private set; }

        public event EventHandler<MeasurementTimerState> TimerStateDidChange;

        public event EventHandler TimerDidStart;
        /// <summary>
        /// Both carry the progress fraction from TimerProgress, between 0 and 1.
        /// </summary>
        public event EventHandler<MeasurementControllerTimerDidEndEventArgs> TimerDidEnd;
        public event EventHandler<MeasurementControllerTimerDidEndEventArgs> TimerDidPause;
        public event EventHandler<MeasurementControllerTimerDidResumeEventArgs> TimerDidResume;

        /// <summary>
        /// Re-raised after all processing, with the engine's own sender.
        /// </summary>
        public event EventHandler<BravaFen.BravodexEventArgs> MeasurementEvent;

        public event EventHandler<MeasurementControllerResult> MeasurementResult;

        public event EventHandler<UnhandledExceptionEventArgs> MeasurementError;
        /// <summary>
        /// Kept so OnRestart can reapply the path type to the restarted engine.
        /// </summary>
        private BravodexPathType CurrentPathType { get; set; }

        #endregion

        #region Constructors

        public MeasurementController(
            IMeasurementEngine measurementEngine,
            IMeasurementResultHandler resultHandler,
            ILEDControlService ledController,
            IAudioControlService audioController,
            ICoachService coachService,
            ILocationService locationService,
            IBluetoothLDMService ldmService)
        {
            _measurementEngine = measurementEngine;
            _resultHandler = resultHandler;
            _ledController = ledController;
            _audioController = audioController;
            _coachService = coachService;
            _locationService = locationService;
            _ldmService = ldmService;

            // No handler can be subscribed yet, so the TimerDidChange raised here reaches no one;
            // it only gives Durations an initial value.
            SetTimerBarDurations(MeasurementMode.MultiPath);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the engine's start result; on an exception or a false result, Stop is called to
        /// undo the partial start, and that rollback still runs because _isStarted was already set.
        /// </summary>
        public async Task<bool> Start(MeasurementMode mode)
        {
            // This runs before the in-progress check, so a rejected second Start still initializes
            // the location service.
            if (DeveloperSettings.GpsCapture)
            {
                _locationService.Initialize();
            }

            // A session already running is not restarted; the caller must Stop first.
            if (_isStarted)
                throw new MeasurementInProgressException();

            await LockAwait.WaitAsync();
            var success = false;
            
            try
            {
                _mode = mode;
                // Set while the lock is held, so engine events raised during startup wait on
                // LockAwait and are only handled after Start releases it.
                _isStarted = true;
                _startLdm = null;
                _startLocation = null;

                _cancellationTokenSource = new CancellationTokenSource();

                // Removing before adding means repeated Starts never attach a handler twice.
                _measurementEngine.OnMeasurementEvent -= OnMeasurementEvent;
                _measurementEngine.OnMeasurementEvent += OnMeasurementEvent;
                _measurementEngine.OnError -= OnError;
                _measurementEngine.OnError += OnError;
                _measurementEngine.OnRestart -= OnRestart;
                _measurementEngine.OnRestart += OnRestart;

                success = await _measurementEngine.Start(_mode, _cancellationTokenSource.Token);
            }
            catch (OperationCanceledException e1)
            {
                Logger.Singleton.Warn(nameof(MeasurementController), "Start cancelled");
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(nameof(MeasurementController), "Error starting Measurement");
                Logger.Singleton.LogSilentException(e);
            }
            finally
            {
                LockAwait.Release();
            }

            // Called after the lock is released because Stop acquires LockAwait itself.
            if (!success)
                await Stop();
            
            return success;
        }


        /// <summary>
        /// Example: an Extended setting gives a multiplier of 2, so 6/3/4 s become 12/6/8 s. The
        /// running timer is not reset, but each tick reads Durations, so a change takes effect on
        /// the next threshold check.
        /// </summary>
        public void SetTimerBarDurations(MeasurementMode mode)
        {
            var duration = MeasurementModeOptionSettings.GetTimerBarDuration(mode);
            var multiplier = (duration == TimerBarDuration.Extended ? 2f : 1f);
            Durations = new MeasurementTimerDurations(GreenDuration * multiplier, YellowDuration * multiplier, RedDuration * multiplier);
            TimerDidChange?.Invoke(this, Durations);
        }

        /// <summary>
        /// Stop measurement
        /// </summary>
        public Task Stop() => Stop(true);

        /// <summary>
        /// Tokens are cancelled before waiting on the lock so that a handler holding the lock while
        /// awaiting an LDM query or engine work can finish. _isStarted is checked again after the
        /// lock is acquired because another Stop may have completed during the wait.
        /// </summary>
        private async Task Stop(bool playEndSound)
        {
            if (DeveloperSettings.GpsCapture)
            {
                _locationService.Stop();
            }

            if (!_isStarted)
                return;
            
            _ldmCancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Cancel();
            
            // Any event handler that entered before this point completes before the engine is
            // stopped.
            await LockAwait.WaitAsync();
            
            try
            {
                if (!_isStarted)
                    return;

                _isStarted = false;

                // Unsubscribe from events
                _measurementEngine.OnMeasurementEvent -= OnMeasurementEvent;
                _measurementEngine.OnError -= OnError;
                _measurementEngine.OnRestart -= OnRestart;

                // Cancel any work that should be cancel on stop. Additional cancellations should be done in StopLDM
                if (_ldmCancellationTokenSource?.IsCancellationRequested == false)
                    _ldmCancellationTokenSource?.Cancel();
                
                if (_cancellationTokenSource?.IsCancellationRequested == false)
                    _cancellationTokenSource?.Cancel();

                _audioController?.StopLoops();

                // Raises TimerDidEnd even when no timer was running.
                StopMeasurementTimer();

                await _measurementEngine.Stop();

                // OnRestart passes false, so a restart plays no end sound.
                if (playEndSound)
                    _audioController.Play(BravodexSFX.EndConfirm);
            }
            catch (OperationCanceledException e1)
            {
                Logger.Singleton.Error(nameof(MeasurementController), "Stop cancelled?");
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(nameof(MeasurementController), "Error stopping Measurement");
                Logger.Singleton.LogSilentException(e);
            }
            finally
            {
                LockAwait.Release();
            }
        }

        /// <summary>
        /// Stored even when no session is running, so the next restart reapplies it.
        /// </summary>
        public void SetPathType(BravodexPathType pathType)
        {
            CurrentPathType = pathType;
            _measurementEngine?.SetPathType(pathType);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// As an async void handler, its exceptions could not be observed by the engine, so all of
        /// them are caught and logged here. The whole body runs under LockAwait, so events are
        /// handled one at a time and never alongside Start or Stop.
        /// </summary>
        private async void OnMeasurementEvent(object sender, BravaFen.BravodexEventArgs e)
        {
            await LockAwait.WaitAsync();

            try
            {
                if (!_isStarted)
                    return;

                // The previous handler has already finished because handlers are serialized, so
                // this cancel only retires the old token; each event queries LDM under its own
                // fresh token.
                if (_ldmCancellationTokenSource != null)
                    await _ldmCancellationTokenSource?.CancelAsync();

                _ldmCancellationTokenSource = new CancellationTokenSource();
                // Null unless the status has just changed to Waiting_to_restart_moving or
                // Measurement_complete.
                var measurementResult = UpdateResultWithEvent(e);

                // GPS runs before LDM, and each writes the first point's tag only while it is
                // empty, so when both are enabled the GPS tag is kept on the first point.
                UpdateGpsDataWithEvent(e, measurementResult);
                await UpdateLdmDataWithEvent(e, measurementResult, _ldmCancellationTokenSource.Token);

                UpdateTimerWithEvent(e);
                UpdateLEDWithEvent(e);

                // Coach monitoring
                int? warningThisStep = null; 
                int? totalErrorCount = null;

                // Coach counts are only computed at step ends and on completion; in every other
                // case they stay null and UpdateSFXWithEvent turns them into 0.
                if (MeasurementModeOptionSettings.ShowBravodexCoachDuringMeasurement &&
                    e.Status is StatusFlag.Waiting_to_restart_moving or StatusFlag.Measurement_complete)
                {
                    try
                    {
                        var lastPoint = measurementResult?.Result?.Points?.LastOrDefault();
                        if (lastPoint != null)
                        {                            
                            // Get all feedback from coach service                            
                            var allFeedbackNow = _coachService.GetAllFeedbackItems(FeedbackContext.InProgress, measurementResult);
                            // Feedback is limited to the most recent point and then filtered with
                            // the predicate that keeps change-path-type tips.
                            var filteredFeedbackNow = CoachUtilities.FilterFeedbackItems(allFeedbackNow?.FindAll(x => x.PointId == lastPoint.ID),
                                                                                         CoachUtilities.PredicateRemoveUserRejectedTipsExceptChangePathType);

                            // Example: three remaining items, one of them at Error level, give
                            // warningThisStep 3 and totalErrorCount 1.
                            warningThisStep = filteredFeedbackNow?.Count ?? 0;
                            totalErrorCount = filteredFeedbackNow?.Count(x => x.FeedbackLevel == FeedbackLevel.Error);
                        }
                    }
                    catch (Exception e1)
                    {
                        Logger.Singleton.Error(nameof(MeasurementController), "Error handling OnMeasurementEvent warning calculations " + e1.Message);
                        Logger.Singleton.LogSilentException(e1);
                    }
                }

                // MeasurementResult is raised only when a status change produced a result.
                if (measurementResult != null)
                    MeasurementResult?.Invoke(this, new MeasurementControllerResult(measurementResult));

                // Audio is updated after the result event, using the coach counts from this event.
                UpdateSFXWithEvent(e, warningThisStep, totalErrorCount);

                MeasurementEvent?.Invoke(sender, e);

            }
            catch (OperationCanceledException e1)
            {
                Logger.Singleton.Error(nameof(MeasurementController), "OnMeasurementEvent cancelled");
            }
            catch (Exception e1)
            {
                Logger.Singleton.Error(nameof(MeasurementController), "Error during OnMeasurementEvent");
                Logger.Singleton.LogSilentException(e1);
            }
            finally
            {
                LockAwait.Release();
            }
        }

        /// <summary>
        /// Queries the LDM device only at the first and restart capture statuses and only while LDM
        /// support is enabled. The start reading is kept in _startLdm for the first point, and the
        /// current reading tags the last point.
        /// </summary>
        private async Task UpdateLdmDataWithEvent(BravaFen.BravodexEventArgs eventArgs, MeasurementResult measurementResult, CancellationToken token) 
        {
            if (token.IsCancellationRequested)
                return;

            // If LDM is not enabled,. bail here.
            if (!FeatureToggle.LdmSupportEnabled)
                return;

            // We want to set tags on the first and last capture points only, the other statuses don't need it
            if (eventArgs.Status != StatusFlag.Waiting_to_restart_moving && eventArgs.Status != StatusFlag.Waiting_to_start_moving)
                return;

            try
            {
                // Query the device only if it's active. It's possible that Capturing could start before 
                // StartCapture receives the notification that the device is awake, which is why we need 
                // StartCapture to set _startLdm = null, so that when it gets set by StartCapture, we can 
                // set the first point value here.
                if (_ldmService.IsActive)
                {
                    // Get the range which should be player to measurement result center
                    var ldmResult = await _ldmService.OneShotAndWait(token);
                    
                    // Token might have cancelled during one shot since Bravodex can stop at any time
                    if (token.IsCancellationRequested)
                        return;

                    // If this is our first point, save for future use. Note we don't set state in LDMService 
                    // since we don't have any onus to update UI during capture, unlike the start point does
                    // where we need to set IsReady state, etc. 
                    if (eventArgs.Status == StatusFlag.Waiting_to_start_moving)
                        _startLdm = ldmResult;
                    
                    // Find first default point to see if it has LDM tag
                    var firstPoint = GetFirstPointForTagging(measurementResult);
                    
                    // Tag example: a range of 12.5, a confidence of 90 and an error of 26 are
                    // written as "12.5, 90, 0x001A".
                    if (firstPoint != null && _startLdm != null && string.IsNullOrEmpty(firstPoint?.UserTag))
                        measurementResult?.Result?.SetUserTag(firstPoint, $"{_startLdm.Range}, {_startLdm.Confidence}, 0x{_startLdm.Error:X4}");

                    var lastPoint = GetLastPointForTagging(measurementResult);

                    // With one default point, or none, the first and last IDs are equal (null
                    // equals null), so no last-point tag is written.
                    if (firstPoint?.ID != lastPoint?.ID)
                        measurementResult?.Result?.SetUserTag(lastPoint, $"{ldmResult.Range}, {ldmResult.Confidence}, 0x{ldmResult.Error:X4}");
                }
            }
            catch (Exception e) 
            {
                Logger.Singleton.Error(nameof(MeasurementController), "Error Adding LDM Label Data " + e.Message);
                Logger.Singleton.LogSilentException(e);
            }
        }

        /// <summary>
        /// The start location is captured at Waiting_to_start_moving, but tags are written only at
        /// Waiting_to_restart_moving. Any exception while tagging is logged, and the remaining tags
        /// for that event are not written.
        /// </summary>
        private void UpdateGpsDataWithEvent(BravaFen.BravodexEventArgs eventArgs, MeasurementResult measurementResult)
        {
            if (!DeveloperSettings.GpsCapture)
                return;

            if (eventArgs.Status == StatusFlag.Waiting_to_start_moving)
                _startLocation = _locationService.CurrentLocation;

            if (eventArgs.Status != StatusFlag.Waiting_to_restart_moving)
                return;

            try
            {
                var firstPoint = GetFirstPointForTagging(measurementResult);
                var lastPoint = GetLastPointForTagging(measurementResult);

                if (firstPoint != null && string.IsNullOrEmpty(firstPoint?.UserTag))
                {
                    // Tag format is latitude, longitude, accuracy and timestamp, separated by
                    // commas.
                    measurementResult?.Result?.SetUserTag(firstPoint, $"{_startLocation.Latitude}, {_startLocation.Longitude}, {_startLocation.Accuracy}, {_startLocation.TimeStamp}");
                }                
                   
                if (firstPoint?.ID != lastPoint?.ID)
                {
                    var location = _locationService.CurrentLocation;
                    measurementResult?.Result?.SetUserTag(lastPoint, $"{location.Latitude}, {location.Longitude}, {location.Accuracy}, {location.TimeStamp}");
                }
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(nameof(MeasurementController), "Error Adding GPS Label Data " + e.Message);
                Logger.Singleton.LogSilentException(e);
            }
        }

        /// <summary>
        /// Returns null when the result, its points, or any default point is missing.
        /// </summary>
        private BravaFen.BravodexPoint GetFirstPointForTagging(MeasurementResult measurementResult)
        {
            return measurementResult?.Result?.Points?.FirstOrDefault(x => x.IsDefaultPoint());
        }

        private BravaFen.BravodexPoint GetLastPointForTagging(MeasurementResult measurementResult)
        {
            return measurementResult?.Result?.Points?.LastOrDefault(x => x.IsDefaultPoint());
        }

        // Handle Measurement Engine Errors during capture
        private void OnError(object sender, UnhandledExceptionEventArgs e)
        {
            // Stop runs on the thread pool, so subscribers may receive MeasurementError before the
            // stop has finished.
            Task.Run(Stop);
            MeasurementError?.Invoke(sender, e);
        }

        private void OnRestart(object sender, EventArgs e)
        {
            // Runs on a background task because Stop and Start both wait on LockAwait. If Start
            // fails it has already called Stop, but the path type is still reapplied.
            Task.Run(async () => 
                     {
                         Logger.Singleton.Warn($"{nameof(MeasurementController)}.{nameof(OnRestart)}", "Stopping...");
                         await Stop(false);
                         Logger.Singleton.Warn($"{nameof(MeasurementController)}.{nameof(OnRestart)}", "Stopped.");

                         Logger.Singleton.Warn($"{nameof(MeasurementController)}.{nameof(OnRestart)}", "(Re)Starting...");
                         await Start(_mode);
                         Logger.Singleton.Warn($"{nameof(MeasurementController)}.{nameof(OnRestart)}", "(Re)Started.");

                         Logger.Singleton.Warn($"{nameof(MeasurementController)}.{nameof(OnRestart)}", $"Setting PathType {CurrentPathType}.");
                         SetPathType(CurrentPathType);
                         Logger.Singleton.Warn($"{nameof(MeasurementController)}.{nameof(OnRestart)}", "Done.");
                     });
        }

        private MeasurementResult ProcessMeasurementResult(BravaFen.BravodexResult result)
        {
            var measurementResult = _resultHandler.GetResult(_mode, result, true);

            return measurementResult;
        }

        private void UpdateLEDWithEvent(BravodexEventArgs e)
        {
            // When no session has been started, the LEDs get CancellationToken.None.
            _ledController?.Update(e, _cancellationTokenSource?.Token ?? CancellationToken.None);
        }

        private void UpdateSFXWithEvent(BravodexEventArgs e, int? warningThisStep, int? totalErrorCount)
        {
            _audioController?.Update(e, warningThisStep ?? 0, totalErrorCount ?? 0);
        }

        /// <summary>
        /// Runs on every event, not only on status changes. While waiting for a pause or second
        /// location, a stationary event pauses the timer and a moving one resumes or starts it.
        /// Restart-moving, error and first-location statuses stop the timer and reset it to zero,
        /// so the next resume starts a new green phase.
        /// </summary>
        private void UpdateTimerWithEvent(BravaFen.BravodexEventArgs e)
        {
            switch (e.Status)
            {
                case StatusFlag.Waiting_for_valid_pause_location:
                case StatusFlag.Waiting_for_valid_second_location:
                    if (e.Stationary)
                        PauseMeasurementTimer();
                    else
                        ResumeMeasurementTimer();
                    
                    break;
                
                case StatusFlag.Waiting_to_restart_moving:
                case StatusFlag.Error:
                case StatusFlag.Waiting_for_valid_first_location:
                    StopMeasurementTimer();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The SnapXY tool is added only when the mode needs it and the result lacks one, so
        /// repeated processing never adds a second tool.
        /// </summary>
        private MeasurementResult UpdateResultWithEvent(BravaFen.BravodexEventArgs e) 
        {
            if (!e.StatusHasChanged)
                return null;

            MeasurementResult currentResult = null;

            switch (e.Status)
            {
                case StatusFlag.Waiting_to_restart_moving:
                    if ((BravodexModesHelper.NeedsSnapXYTool(_mode)) && !e.Result.HasToolOfType(typeof(BravodexSnapXYTool)))
                        e.Result.AddTool(new BravodexSnapXYTool());
                    currentResult = ProcessMeasurementResult(e.Result);
                    break;

                case StatusFlag.Measurement_complete: 
                    Logger.Singleton.Error(nameof(MeasurementController), $"Measurement Complete event occured but AutoFinish should not be on in PRO app!");
                    if ((BravodexModesHelper.NeedsSnapXYTool(_mode)) && !e.Result.HasToolOfType(typeof(BravodexSnapXYTool)))
                        e.Result.AddTool(new BravodexSnapXYTool());
                    currentResult = ProcessMeasurementResult(e.Result);
                    // Stop is queued rather than awaited because this runs inside
                    // OnMeasurementEvent, which holds LockAwait; awaiting Stop here would never
                    // acquire the semaphore.
                    Task.Run(() => Stop());
                    break;

                default:
                    break;
            }

            return currentResult;
        }

        private void SetTimerState(MeasurementTimerState state)
        {
            // Stored so the tick handler raises a state change only when the state actually
            // differs.
            _currentTimerState = state;

            _ledController?.Update(state, _cancellationTokenSource?.Token ?? System.Threading.CancellationToken.None);
            _audioController?.Update(state);

            TimerStateDidChange?.Invoke(this, state);
        }

        private void ClearTimer()
        {
            if (_timer != null)
            {
                // The handler is detached before the timer is stopped and disposed, so no tick
                // reaches a cleared timer.
                _timer.Elapsed -= OnMeasurementTimerElapsed;
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }

            // Resetting the stopwatch makes TimerProgress return 0 until the next start.
            _timerStopwatch?.Reset();
        }

        private void StartMeasurementTimer()
        {
            // Clearing first ensures at most one timer instance exists.
            ClearTimer();

            _timer = new PausableTimer(33.333f);
            _timer.AutoReset = true;
            _timer.Elapsed += OnMeasurementTimerElapsed;
            _timer.Start();
            _timerStopwatch.Start();
            // The green state is announced immediately instead of waiting for the first tick.
            SetTimerState(MeasurementTimerState.Green);
            TimerDidStart?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Elapsed time over total duration, capped at 1. Example: 6.5 s of 13 s gives 0.5, and 20
        /// s gives 1.
        /// </summary>
        private float TimerProgress() => Durations == null ? 0f : (float)Math.Min(1.0, _timerStopwatch.Elapsed / Durations.TotalDuration);

        private void StopMeasurementTimer()
        {
            // Progress is read before ClearTimer resets the stopwatch; otherwise it would always
            // be 0.
            var progress = TimerProgress();
            ClearTimer();
            TimerDidEnd?.Invoke(this, new MeasurementControllerTimerDidEndEventArgs(progress));
            // Cleared so that a later resume takes the start-new-timer path instead of returning
            // early.
            _isPaused = false;
        }

        private void PauseMeasurementTimer()
        {
            // Repeated stationary events are ignored, so TimerDidPause fires once per pause.
            if (_isPaused)
                return;

            _timer?.Pause();
            _timerStopwatch?.Stop();
            _isPaused = true;
            TimerDidPause?.Invoke(this, new MeasurementControllerTimerDidEndEventArgs(TimerProgress()));
        }

        private void ResumeMeasurementTimer()
        {
            // With no timer, resuming starts a new countdown from zero in the green state.
            if (_timer == null)
            {
                StartMeasurementTimer();
                _isPaused = false;
            }
            else
            {
                if (!_isPaused)
                    return;

                _timer.Resume();
                _timerStopwatch.Start();
                _isPaused = false;
                // Reports the remaining time, which is negative once the total has run out.
                // Example: 4 s elapsed of 13 s gives 9 s, and 15 s elapsed gives -2 s.
                TimerDidResume?.Invoke(this, new MeasurementControllerTimerDidResumeEventArgs(Durations.TotalDuration - _timerStopwatch.Elapsed));
            }
        }

        private void OnMeasurementTimerElapsed(object sender, ElapsedEventArgs e)
        {
            var elapsed = _timerStopwatch.Elapsed;
            var state = MeasurementTimerState.Green;
            // Thresholds are cumulative and strict. With the default durations, 6 s is still
            // Green, 7 s is Yellow, 9.5 s is Red and 13.5 s is Dead.
            if (elapsed > Durations.GreenDuration)
                state = MeasurementTimerState.Yellow;
            if (elapsed > Durations.GreenDuration + Durations.YellowDuration)
                state = MeasurementTimerState.Red;
            if (elapsed > Durations.GreenDuration + Durations.YellowDuration + Durations.RedDuration)
                state = MeasurementTimerState.Dead;

            if (state != _currentTimerState)
            {
                SetTimerState(state);
            }
            // The timer keeps ticking after Dead, so updates continue while the state stays Dead.
            TimerDidUpdate?.Invoke(this, elapsed);
        }

        #endregion
    }
}
