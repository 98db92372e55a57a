/*
 * Wraps a BravodexEngine and feeds it with data from the Bluetooth module. Start builds a fresh
 * engine for the chosen mode, hands it to the measurement processor, subscribes to the Bluetooth
 * service's data updates and starts that service. Each packet then passes through a first-packet
 * filter into the processor together with the sample interval. Engine updates are relayed through
 * OnMeasurementEvent, and two engine error types are tracked and raised through OnError after a
 * background Stop. Stop runs only once per Start: it unsubscribes, stops the Bluetooth service and
 * then the processor, and saves the engine's measurement and the raw BLE data.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using BravaFen;

namespace SolsaVel.Core.GarneRio
{
    /// <summary>
    /// Wrapper Measurement Engine for Device Measurements
    /// </summary>
    public class DeviceMeasurmentEngine : IMeasurementEngine
    {
        /// <summary>
        /// Engine for the current run. It is rebuilt on every Start and is null before the first
        /// one.
        /// </summary>
        private BravodexEngine _engine;
        /// <summary>
        /// Seconds per processed sample. Start sets it to 1/100 = 0.01 and passes it with every
        /// packet to the processor.
        /// </summary>
        private double _updateInterval = 1.0/100;
        /// <summary>
        /// Largest timestamp gap allowed between the first two packets. Start sets it after
        /// Bluetooth starts: 5 × 0.01 = 0.05 in float mode, 10 × 0.01 = 0.1 otherwise.
        /// </summary>
        private double _moduleUpdateInterval = 1.0/100;

        private readonly IAppVersionService _appVersionService;
        private readonly ILocationService _locationService;
        private readonly IMeasurementProcessor _processingService;
        private readonly IBluetoothDeviceMeasureService _bluetoothDeviceService;
        private readonly IMeasurementDataSaver _measurementDataSaver;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// First packet of a run, held back until the second packet arrives.
        /// </summary>
        private DataCommandEventArgs _lastDataPacket = null;
        /// <summary>
        /// True from Start until the second packet has been handled.
        /// </summary>
        private bool _waitForCurrentData = true;

        /// <summary>
        /// Set by Start and cleared by Stop, so teardown and saving happen once per run even when
        /// Stop is called several times.
        /// </summary>
        private bool _hasStarted;
        private MeasurementMode _currentMode;

        /// <summary>
        /// Event emitted for each bravodex measurement update
        /// </summary>
        public event EventHandler<BravodexEventArgs> OnMeasurementEvent;

        /// <summary>
        /// Event emitted if an error occurred
        /// </summary>
        public event EventHandler<UnhandledExceptionEventArgs> OnError;

        /// <summary>
        /// Only stores the services. Nothing is subscribed or started until Start.
        /// </summary>
        public DeviceMeasurmentEngine(
            IAppVersionService appVersionService,
            IMeasurementDataSaver measurementDataSaver,
            IMeasurementProcessor processingService,
            IBluetoothDeviceMeasureService bluetoothDeviceService,
            IDeviceInfoService deviceInfoService,
            ILocationService locationService,
            IAnalyticsService analyticsService)
        {
            _appVersionService = appVersionService;
            _processingService = processingService;
            _bluetoothDeviceService = bluetoothDeviceService;
            _locationService = locationService;
            _measurementDataSaver = measurementDataSaver;
            _deviceInfoService = deviceInfoService;
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// Start the Measurment
        /// </summary>
        public async Task<bool> Start(MeasurementMode mode, CancellationToken token)
        {
            // Set first, so the Stop calls in the failure paths below actually tear down and save.
            _hasStarted = true;

            // Set the buffer intervals
            const double accProcessingInterval = 100;
            const double gyrProcessingInterval = 100;
            // 1 / 100 gives an interval of 0.01 seconds.
            _updateInterval = 1.0 / accProcessingInterval;
            // Re-arms the first-packet filter, so each run again holds back its first packet.
            _waitForCurrentData = true;
            _lastDataPacket = null;
            
            // Setup the bravodex engine
            if (_engine != null)
            {
                // Any previous engine is reset and dropped before a new one is built for this run.
                _engine.Reset();
                _engine = null;
            }
            // Must be set before CreateEngine, which reads _currentMode for the measurement type
            // and the projection.
            this._currentMode = mode;
            CreateEngine(false, accProcessingInterval, gyrProcessingInterval, token);

            // If the token is already cancelled, CreateEngine builds nothing, so the run stops
            // here and reports false.
            if (token.IsCancellationRequested)
            {
                await Stop();
                return false;
            }

            // Removing before adding keeps exactly one subscription when Start is called
            // repeatedly.
            _processingService.OnError -= OnProcessingError;
            _processingService.OnError += OnProcessingError;
            // The processor gets the engine before any Bluetooth data can flow.
            _processingService.Start(_engine);

            // Listen to data from module
            _bluetoothDeviceService.OnDataValueUpdate -= OnBluetoothDataValueUpdate;
            _bluetoothDeviceService.OnDataValueUpdate += OnBluetoothDataValueUpdate;
            // Because of ConfigureAwait(false), the rest of Start may run on a thread-pool thread.
            var bluetoothStarted = await _bluetoothDeviceService.Start(token).ConfigureAwait(false);
            if (!bluetoothStarted)
            {
                // A failed Bluetooth start still goes through Stop, which saves whatever was
                // collected. Start then returns false below.
                await Stop();
            }
            
            // Read after the start because FloatMode comes from the Bluetooth service. It is
            // computed even when the start failed.
            _moduleUpdateInterval = (_bluetoothDeviceService.FloatMode ? 5 : 10) * _updateInterval;

            return bluetoothStarted;
        }
        
        /// <summary>
        /// Stop the measurement
        /// </summary>
        public async Task Stop()
        {
            // Later calls without a new Start do nothing.
            if (_hasStarted)
            {
                _hasStarted = false;
                
                // Handlers are removed before the services stop, so late errors or packets from
                // the stopping services no longer reach this engine.
                _processingService.OnError -= OnProcessingError;
                
                // Stop listening to module
                _bluetoothDeviceService.OnDataValueUpdate -= OnBluetoothDataValueUpdate;

                await _bluetoothDeviceService.Stop();

                // Bluetooth is stopped before the processor, so the data source ends first.
                _processingService.Stop();
                
                // Save the bravodex points
                _measurementDataSaver.SaveLastMeasurementToFile(_currentMode, _engine);
                
                // Save the raw data from module
                _measurementDataSaver.SaveRawBleData(_bluetoothDeviceService.RawData);
            }
        }

        /// <summary>
        /// Set the mode for future measurement
        /// </summary>
        /// <param name="mode">Measurement Mode</param>
        public void SetMode(MeasurementMode mode)
        {
            // Start overwrites this value, but it is also the mode that Stop passes to the saver.
            _currentMode = mode;
        }

        /// <summary>
        /// Set the Path type for future measurements (if multipath or trace)
        /// </summary>
        public void SetPathType(BravodexPath.BravodexPathType pathType)
        {
            // Does nothing before the first Start, because _engine is still null then.
            _engine?.ChangePathType(pathType);
        }

        /// <summary>
        /// Trace: the first packet is stored and nothing is processed. When the second packet
        /// arrives, the first is processed only if its timestamp plus _moduleUpdateInterval reaches
        /// the second's, and the second is always processed. With an interval of 0.1, timestamps 0
        /// and 0.08 process both packets, while 0 and 5.3 drop the first.
        /// </summary>
        private void ProcessBluetoothDataEvent(DataCommandEventArgs e)
        { 
            // Woraround SCD41 Module Packet Payload
            // Discard the First Packet with SCD41 will set the first packet timestamp to zero value
            // On the second packet, the timestamp will be setup correctly.

            if (_waitForCurrentData)
            {
                if (_lastDataPacket != null)
                {
                    _waitForCurrentData = false;
                    if(_lastDataPacket.Data.Timestamp + _moduleUpdateInterval >= e.Data.Timestamp)
                    {
                        _processingService.Process(_lastDataPacket, _updateInterval);
                    }
                    _lastDataPacket = null;
                }
                else
                {
                    _lastDataPacket = e;
                    return;
                }
            }

            _processingService.Process(e, _updateInterval);
        }

        /// <summary>
        /// Builds the engine options from fixed tuning values and the current mode, then creates
        /// the engine with a metadata string and attaches its event handlers.
        /// </summary>
        private void CreateEngine(bool calibration, double freqAcc, double freqGyr, CancellationToken token = default)
        {

            double latitude = 52.282316;
            double longitude = -1.584927;

            double altitude = 60.0;

            // Returning here leaves _engine as Start left it, which is null.
            if (token.IsCancellationRequested)
            {
                return;
            }

            // The device model depends on the AppDeviceSettings.UseBravodexStick setting. Both
            // sample-interval tolerances are set to 0.5.
            var model = DeviceModel.CreateBravodexONE(AppDeviceSettings.UseBravodexStick);
            model.gyroDtTolerance = 0.5;
            model.accelDtTolerance = 0.5;
            // Configure options for algorithm
            BravodexEngineOptions options = new BravodexEngineOptions(model);

            options.AlgoNum = 0;

            options.AlgoVal1 = 0;
            options.AlgoVal2 = 0;
            options.AlgoVal3 = 0;
            options.AlgoVal4 = 0;
            options.AlgoVal5 = 0;
            options.AlgoVal6 = 0;

            options.AutoFinish = false;

            options.MinDurationFL = 0.8;
            options.MinDurationPL = 0.8;

            options.Latitude = latitude;
            options.Longitude = longitude;
            options.Altitude = altitude;

            options.JerkThreshold = 50.0;

            options.MaxMoveTimeWarn = 8.5;
            options.MaxMoveTimeError = 10.0;
            options.OptionA = 1;
            options.OptionB = 1;

            options.FilterType = BravodexEngineOptions.FilterTypeEnum.EKF;
            // The library measurement type is derived from _currentMode, so SetMode or Start must
            // set the mode before this call.
            options.MeasurementType = BravodexModesHelper.ToBravodexMode(_currentMode);

            // PLANE projection is the default, and only Circle and Arc switch to ID_Plane.
            options.ProjectionMode = ProjectionModeEnum.PLANE;

            if (_currentMode == MeasurementMode.Circle || _currentMode == MeasurementMode.Arc)
            {
                options.ProjectionMode = ProjectionModeEnum.ID_Plane;
            }

            // Trace and MultiPath modes ask the engine for flight points at a distance step read
            // from settings.
            if (_currentMode == MeasurementMode.Trace || _currentMode == MeasurementMode.MultiPath)
            {
                var distanceStep = MeasurementModeOptionSettings.GetFlightPointsDistance();
                options.RequestFlightPoints_DistanceSteps(distanceStep);
            }

            // Assembles a JSON-shaped string such as { "Version" : "IOS 2020 <app version>
            // (APPSTORE)" , "DateTime" : "<now>" }. The time uses the invariant culture, so its
            // format does not depend on the device locale.
            var platform = _deviceInfoService.Platform.ToUpper();
            var metadata = "{ \"Version\" : \"" + platform + " 2020 ";
            metadata += _appVersionService.GetVersionString();
            metadata += " (APPSTORE)";
            metadata += "\" " + ", \"DateTime\" : \"" + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture) +"\"";
            metadata +=  " }";

            _engine = new BravodexEngine(options, metadata);
            // Handlers are attached to each newly built engine.
            _engine.BravodexUpdate += OnEngineUpdate;
            _engine.Error += OnEngineError;
        }

        private void OnEngineUpdate(object sender, BravodexEventArgs e)
        {
            Logger.Singleton.Info(nameof(DeviceMeasurmentEngine), $"Bravodex Engine Update event of {e.Result.ProjectionMode} {e.Paused}, {e.Stationary}, {e.StatusHasChanged}, {e.TagNumber}, {e.Status}, {e.Result.DistanceClosed}, {e.Result.DistanceToDate}");
            // Relays the update with the engine as sender. It is raised on whatever thread the
            // engine uses.
            OnMeasurementEvent?.Invoke(sender, e);
        }

        private void OnEngineError(object sender, BravodexErrorArgs e)
        {
            // Logged before the null check. The null-conditional lets a null argument log an empty
            // type.
            Logger.Singleton.Warn(nameof(DeviceMeasurmentEngine), $"BravodexLib Error {e?.ErrorType}");

            if (e == null)
            {
                return;
            }

            // Only MissingSample and CorruptData are acted on, and any other error type is only
            // logged.
            switch (e.ErrorType)
            {
                case BravodexErrorArgs.BravodexErrorType.MissingSample:
                    _analyticsService?.Track(AnalyticsConstants.BLE_Error_Missing_Sample, 
                        (AnalyticsConstants.BLE_Error_Device_Manufacturer, _deviceInfoService.Manufacturer),
                        (AnalyticsConstants.BLE_Error_Device_Model, _deviceInfoService.Model),
                        (AnalyticsConstants.BLE_Error_OS, _deviceInfoService.Platform + " - " + _deviceInfoService.OSVersion),
                        (AnalyticsConstants.BLE_Error_AppVersion, _appVersionService.GetVersionString()), 
                        (AnalyticsConstants.BLE_Error_LibVersion, _appVersionService.GetBravodexLibVersionString()));
                    // Reported as non-terminating through the same path as processor errors, which
                    // stops the run and raises OnError.
                    OnProcessingError(this, new UnhandledExceptionEventArgs(new MissingSamplesException(), false));
                    break;
                case BravodexErrorArgs.BravodexErrorType.CorruptData:
                    _analyticsService?.Track(AnalyticsConstants.BLE_Error_Corrupt_Data,
                        (AnalyticsConstants.BLE_Error_Device_Manufacturer, _deviceInfoService.Manufacturer),
                        (AnalyticsConstants.BLE_Error_Device_Model, _deviceInfoService.Model),
                        (AnalyticsConstants.BLE_Error_OS, _deviceInfoService.Platform + " - " + _deviceInfoService.OSVersion),
                        (AnalyticsConstants.BLE_Error_AppVersion, _appVersionService.GetVersionString()),
                        (AnalyticsConstants.BLE_Error_LibVersion, _appVersionService.GetBravodexLibVersionString()));
                    OnProcessingError(this, new UnhandledExceptionEventArgs(new CorruptDataException(), false));
                    break;
            }
        }

        private void OnBluetoothDataValueUpdate(object sender, DataCommandEventArgs e)
        {
            // Every packet from the Bluetooth service goes through the first-packet filter.
            ProcessBluetoothDataEvent(e);
        }

        private void OnProcessingError(object sender, UnhandledExceptionEventArgs e)
        { 
            // Stop is started on the thread pool without waiting, so OnError may fire before
            // teardown and saving finish.
            Task.Run(async () => await Stop().ConfigureAwait(false));
            OnError?.Invoke(sender, e);
        }
    }
}
