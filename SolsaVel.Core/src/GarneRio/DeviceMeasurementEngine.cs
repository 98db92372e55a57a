using SolsaVel.Core.Bluetooth;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Exceptions;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using BravaFen;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.GarneRio
{
    /// <summary>
    /// This is the core measurement engine for the app, that is Device specific (it creates a DeviceModel)
    /// </summary>
    public class DeviceMeasurementEngine : IMeasurementEngine
    {
        private readonly IAppVersionService _appVersionService;

        private readonly IMeasurementProcessor _processingService;
        private readonly IBluetoothDeviceMeasureService _bluetoothDeviceService;
        private readonly IMeasurementDataSaver _measurementDataSaver;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Raised when we have a new Bravodex Event from the BravodexLib engine
        /// </summary>
        public event EventHandler<BravodexEventArgs> OnMeasurementEvent;

        /// <summary>
        /// Raised when we have an unexpected error/exception
        /// </summary>
        public event EventHandler<UnhandledExceptionEventArgs> OnError;

        private BravodexEngine _engine;

        private double _updateInterval = 0.01;
        private bool _hasStarted = false;
        private MeasurementMode _currentMode;

        // This is the max amount of time to expect to data updates between
        private TimeSpan _dataInterval = TimeSpan.FromSeconds(2);

        // This is used to block the Stale Data to clear 
        private TimeSpan _staleDataDelay;
        private DateTime _startTime = new DateTime();

        private bool _firstRawPacket = false; // If we've had our FIRST raw packet
        private bool _firstRealPacket = false; // If we've had our first valid data packet

        private bool _hasRestarted = false; // If we've successfully restarted at least once, we don't want to try a second restart
        private bool HasReceivedBLEData => _firstRealPacket || _firstRawPacket;  // Whether we've received any BLE data or not

        private int _totalStalePacketsDropped = 0;

        /// <summary>
        /// Raised when we attempt to restart
        /// </summary>
        public event EventHandler OnRestart;

        /// <summary>
        /// Static, so every engine instance shares one lock. It serializes creating, starting and
        /// stopping _dataTimer across the BLE callback, timer and caller threads.
        /// </summary>
        private static object TimerLock = new object();
        private System.Timers.Timer _dataTimer;

        public DeviceMeasurementEngine(IAppVersionService appVersionService, IMeasurementDataSaver measurementDataSaver,
            IMeasurementProcessor processingService, IBluetoothDeviceMeasureService bluetoothDeviceService, IDeviceInfoService deviceInfoService, IAnalyticsService analyticsService)
        {
            _appVersionService = appVersionService;
            _processingService = processingService;
            _bluetoothDeviceService = bluetoothDeviceService;
            _measurementDataSaver = measurementDataSaver;
            _deviceInfoService = deviceInfoService;
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// Start the engine 
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<bool> Start(MeasurementMode mode, CancellationToken token)
        {
            // Cleared before any failure path, so the Stop calls below do not save the reset or
            // missing engine over the last measurement.
            _hasStarted = false;

            _firstRawPacket = false;
            _firstRealPacket = false;
            _totalStalePacketsDropped = 0;
            _staleDataDelay = TimeSpan.FromSeconds(0.25); // Don't drop for data for 0.25 seconds, since everyone is trying to clear it

            // A full dispose resets and drops the engine left from the previous run, because Stop
            // only unhooks it.
            DisposeEngine();

            _currentMode = mode;

            CreateEngine(token);

            // See if we've cancelled, in which case clean up
            if (token.IsCancellationRequested)
            {
                await Stop();
                return false;
            }

            // Removed before adding so repeated Start calls never attach the handler twice.
            _processingService.OnError -= OnProcessingError;
            _processingService.OnError += OnProcessingError;
            _processingService.Start(_engine);

            // Start listening before we start BLE
            _bluetoothDeviceService.OnDataValueUpdate -= OnBluetoothDataValueUpdate;
            // Removed before adding so a repeated Start does not process each packet twice.
            _bluetoothDeviceService.OnDataValueUpdate += OnBluetoothDataValueUpdate;

            // Start the BLE service
            var bluetoothStarted = await _bluetoothDeviceService.Start(token).ConfigureAwait(false);

            if (!bluetoothStarted)
            {

                await Stop();
                return false;
            }

            _hasStarted = true;

            Logger.Singleton.Info(nameof(DeviceMeasurementEngine), $"Starting engine complete. Starting BLE timer");
            // Started only after BLE is up. If no packet is processed within _dataInterval, the
            // timeout handler runs.
            StartDataTimer();

            return true;
        }

        /// <summary>
        /// Stop the Measurement Engine
        /// </summary>
        /// <returns></returns>
        public async Task Stop()
        {
            StopDataTimer();

            _processingService.OnError -= OnProcessingError;

            _bluetoothDeviceService.OnDataValueUpdate -= OnBluetoothDataValueUpdate;
            await _bluetoothDeviceService.Stop();

            _processingService.Stop();

            // _hasStarted is cleared at the end of Stop, so a second Stop (for example one from an
            // error while a caller also stops) does not save the measurement again.
            if (_hasStarted)
            {
                _measurementDataSaver.SaveLastMeasurementToFile(_currentMode, _engine);
            }

            // Only unhooks events. The engine stays in _engine until the next Start resets it, so
            // SetPathType still reaches it after Stop.
            DisposeEngine(true);

            _hasStarted = false;
        }

        private void DisposeEngine(bool unhookOnly = false)
        {
            if (_engine != null)
            {
                _engine.BravodexUpdate -= OnEngineUpdate;
                _engine.Error -= OnEngineError;
                _engine.FirstData -= OnEngineFirstData;

                if (!unhookOnly)
                {
                    Logger.Singleton.Info(nameof(DeviceMeasurementEngine), $"Bravodex Engine disposed");
                    _engine.Reset();
                    _engine = null;
                }
            }
        }

        /// <summary>
        /// Set the path type to use for measurements
        /// </summary>
        /// <param name="pathType">Instanceof BravaFen.BravodexPath.BravodexPathType</param>
        public void SetPathType(BravodexPath.BravodexPathType pathType)
        {
            _engine?.ChangePathType(pathType);
        }

        private void ProcessBluetoothDataEvent(DataCommandEventArgs e)
        {
            // The timer restarts at the end only if the packet reaches processing.
            StopDataTimer(); // Stop any timout timers until we've processed this packet, when we will restart

            // Any arriving packet clears the restart flag, including packets later dropped as
            // stale.
            _hasRestarted = false; // Reset any previous restart attempts

            // Null when the data is not a SensorDataPacket. It is only used in log text.
            double? timestamp = (e.Data as SensorDataPacket)?.Timestamp;

            if (!_firstRawPacket)
            {
                _startTime = DateTime.Now;
                _firstRawPacket = true;
                _totalStalePacketsDropped++;

                Logger.Singleton.Info(nameof(DeviceMeasurementEngine), $"First BLE data packet(s) arrived with TimeStamp {timestamp} - waiting {_staleDataDelay.TotalMilliseconds}ms to clear stale data.");

                // Start listening to move data from the engine startup
                _bluetoothDeviceService.FirstDataPacketProcessed();
            }

            // Block sending until the stale data delay has passed
            if (DateTime.Now <= _startTime + _staleDataDelay)
            {
                _totalStalePacketsDropped++;
                return;
            }


            if (!_firstRealPacket)
            {
                _firstRealPacket = true;
                Logger.Singleton.Info(nameof(DeviceMeasurementEngine), $"First Processsed BLE data packet(s) arrived with TimeStamp {timestamp}. {_totalStalePacketsDropped} total packet(s) were dropped.");

                // Start listening to move data from the engine startup
                _bluetoothDeviceService.FirstDataPacketProcessed();
            }

            _processingService.Process(e, _updateInterval);

            StartDataTimer();
        }



        private void CreateEngine(CancellationToken token = default)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            // Make our device based on the Bluetooth Service selected values currently
            DeviceModel deviceModel = _bluetoothDeviceService.DataMode switch
            {
                Bluetooth.CharacteristicHandlers.DataReadMode.M2Int16 => DeviceModel.CreateBravodex2(
                    _bluetoothDeviceService.IsProModule,
                    _bluetoothDeviceService.IsHighDataRate,
                    MeasurementModeOptionSettings.UseBravodexStick),
                _ => DeviceModel.CreateBravodexONE(MeasurementModeOptionSettings.UseBravodexStick),
            };

            deviceModel.gyroDtTolerance = 0.5;
            deviceModel.accelDtTolerance = 0.5;

            // Keeps the interval passed to Process in step with the device. For example, an
            // accelerometer rate of 100 Hz gives 0.01 s, the same as the initial value.
            _updateInterval = 1.0 / deviceModel.SampleFreq_Accel;

            // These coordinates are fixed, and nothing here reads the phone's location.
            BravodexEngineOptions options = new(deviceModel)
            {
                Latitude = 52.282316,
                Longitude = -1.584927,
                Altitude = 60.0, //placeholder if phone has no GPS
                MeasurementType = _currentMode.ToBravodexMode(),
                ProjectionMode = ProjectionModeEnum.PlanView,
            };

            switch (_currentMode)
            {
                case MeasurementMode.Circle:
                case MeasurementMode.Arc:
                    // All other modes keep the Scale projection set above.
                    options.ProjectionMode = ProjectionModeEnum.BestFitPlane;
                    break;
                case MeasurementMode.Trace:
                case MeasurementMode.MultiPath:
                    {
                        var distance = MeasurementModeOptionSettings.GetFlightPointsDistance();
                        options.RequestFlightPoints_DistanceSteps(distance);
                        break;
                    }
            }
            TimerBarDuration duration = MeasurementModeOptionSettings.GetTimerBarDuration(_currentMode);
            // Extended timer bars double both move-time limits, so a warning limit of 5 becomes
            // 10.
            float movementTimesMultiplier = duration == TimerBarDuration.Extended ? 2 : 1;
            options.MaxMoveTimeWarn *= movementTimesMultiplier;
            options.MaxMoveTimeError *= movementTimesMultiplier;

            var platformString = _deviceInfoService.Platform.ToUpper();
            var metadata = "{ \"Version\" : \"" + platformString + " 2020 ";
            metadata += _appVersionService.GetVersionString();
            metadata += " (APPSTORE)";
            // Invariant culture keeps the date text independent of the phone's locale.
            metadata += "\" , \"DateTime\" : \"" + DateTime.Now.ToString(CultureInfo.InvariantCulture) + "\"";
            metadata += " }";

            _engine = new BravodexEngine(options, metadata);
            _engine.BravodexUpdate += OnEngineUpdate;
            _engine.Error += OnEngineError;
            _engine.FirstData += OnEngineFirstData;
        }

        private void OnEngineUpdate(Object sender, BravodexEventArgs e)
        {
            Logger.Singleton.Info(nameof(DeviceMeasurementEngine), $"Bravodex Engine Update Event - [ProjectionMode={e.Result.ProjectionMode}] [Paused={e.Paused}], [Stationary={e.Stationary}], [StatusHasChanged={e.StatusHasChanged}], [TagNumber={e.TagNumber}], [Status={e.Status}], [DistanceClosed={e.Result.DistanceClosed}], [DistanceToDate={e.Result.DistanceToDate}]");

            OnMeasurementEvent?.Invoke(sender, e);
        }

        private void OnEngineFirstData(Object sender, bool e)
        {
            Logger.Singleton.Info(nameof(DeviceMeasurementEngine), $"First Data Event from BravodexLib [Value={e}]");
        }

        private void OnEngineError(Object sender, BravodexErrorArgs e)
        {
            Logger.Singleton.Warn(nameof(DeviceMeasurementEngine), $"BravodexLib Error {e?.ErrorType}");

            // The warning above is still logged for a null argument, with an empty error type.
            if (e == null)
            {
                return;
            }

            // Analytics below are tracked for every error type. Only the user-facing error depends
            // on this flag, which the saturation errors take from FeatureToggle.
            bool showErrorMessageToAppUser = true;

            Exception exceptionToThrow;
            string analyticsEvent = "";
            switch (e.ErrorType)
            {
                case BravodexErrorArgs.BravodexErrorType.MissingSamples:
                    exceptionToThrow = new MissingSamplesException();
                    analyticsEvent = AnalyticsConstants.SystemEvents.BleErrorMissingSamplesEvent;
                    break;

                case BravodexErrorArgs.BravodexErrorType.CorruptData:
                    exceptionToThrow = new CorruptDataException();
                    analyticsEvent = AnalyticsConstants.SystemEvents.BleErrorCorruptDataEvent;
                    break;

                case BravodexErrorArgs.BravodexErrorType.SaturationAccel:
                    exceptionToThrow = new SaturationAccelException();
                    analyticsEvent = AnalyticsConstants.SystemEvents.SaturationAccelErrorEvent;
                    showErrorMessageToAppUser = FeatureToggle.ShowSaturationDialogs;
                    break;

                case BravodexErrorArgs.BravodexErrorType.SaturationGyro:
                    exceptionToThrow = new SaturationGyroException();
                    analyticsEvent = AnalyticsConstants.SystemEvents.SaturationGyroErrorEvent;
                    showErrorMessageToAppUser = FeatureToggle.ShowSaturationDialogs;
                    break;

                default:
                    exceptionToThrow = new Exception();
                    analyticsEvent = AnalyticsConstants.SystemEvents.UnexpectedExceptionEvent;
                    break;
            }


            _analyticsService?.Track(analyticsEvent,
                            (AnalyticsConstants.Properties.DeviceManufacturerProperty, _deviceInfoService?.Manufacturer),
                            (AnalyticsConstants.Properties.DeviceModelProperty, _deviceInfoService?.Model),
                            (AnalyticsConstants.Properties.OsProperty, $"{_deviceInfoService?.Platform} - {_deviceInfoService?.OSVersion}"),
                            (AnalyticsConstants.Properties.AppVersionProperty, _appVersionService?.GetVersionString()),
                            (AnalyticsConstants.Properties.LibraryVersionProperty, _appVersionService?.GetBravodexLibVersionString())
                           );

            if (showErrorMessageToAppUser)
            {
                // Routed through OnProcessingError so the engine is stopped as well as OnError
                // raised. isTerminating is false.
                OnProcessingError(this, new UnhandledExceptionEventArgs(exceptionToThrow, false));
            }
        }



        private void OnBluetoothDataValueUpdate(object sender, DataCommandEventArgs e)
        {
            ProcessBluetoothDataEvent(e);
        }

        private void OnProcessingError(object sender, UnhandledExceptionEventArgs e)
        {
            // Stop runs on a pool thread and is not awaited, so OnError subscribers are called
            // while the engine may still be stopping.
            Task.Run(Stop);
            OnError?.Invoke(sender, e);
        }



        private void StartDataTimer()
        {
            lock (TimerLock)
            {
                if (_dataTimer == null)
                {
                    _dataTimer = new System.Timers.Timer();
                    _dataTimer.Elapsed += OnDataTimerElapsed;
                    _dataTimer.Interval = _dataInterval.TotalMilliseconds;
                }
                else
                {
                    // Stopping and starting again resets the countdown, so the timeout measures
                    // the gap since the last processed packet.
                    _dataTimer.Stop();
                }

                // A packet arriving after Stop must not rearm the timeout, so the timer only runs
                // while the engine is started.
                if (_hasStarted)
                    _dataTimer.Start();
            }
        }

        private void StopDataTimer()
        {
            lock (TimerLock)
            {
                _dataTimer?.Stop();
            }
        }

        private void OnDataTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped first because System.Timers.Timer repeats by default. Only processed packets
            // rearm it.
            StopDataTimer();

            // No error is raised if BLE is no longer active or the engine has been stopped.
            if (!_bluetoothDeviceService.IsActive || !_hasStarted)
            {
                return;
            }

            Logger.Singleton.Warn(nameof(DeviceMeasurementEngine), $"No Bluetooth data received from device for {_dataInterval.TotalSeconds} seconds.");

            // If we've received data before, we won't be able to switch devices safely, since BravodexLib gets confused
            if (HasReceivedBLEData)
            {
                Logger.Singleton.Warn(nameof(DeviceMeasurementEngine), $"We've received data previously, so we can't safely restart. Ending.");
            }
            else if (!_hasRestarted)
            {
                // See if we can restart the measurement engine - we need to have no data, and not have restarted already
                _hasRestarted = true;
                Logger.Singleton.Warn(nameof(DeviceMeasurementEngine), $"Attempting to restart at least once...");

                // The restart is left to subscribers. The data timer stays stopped until a new
                // packet is processed.
                OnRestart?.Invoke(this, EventArgs.Empty);
                return; // Don't restart the Engine Data Timeout, the Controller will do that when it detects the new data
            }

            // Else see what happens, we've failed or we can't safely restart
            _hasRestarted = false;
            Logger.Singleton.Error(nameof(DeviceMeasurementEngine), $"This has failed after a restart (or we couldn't restart), so ending with an exception.");

            Exception exceptionToThrow = new NoDataReceivedException(_dataInterval);
            UnhandledExceptionEventArgs exceptionEvent = new UnhandledExceptionEventArgs(exceptionToThrow, false);

            // Unlike OnProcessingError, this path raises OnError without stopping the engine.
            OnError?.Invoke(this, exceptionEvent);
        }
    }
}
