/*
 * Updates a module's firmware and calibration over Bluetooth LE, and decides whether to prompt the
 * user about it. A caller sets the module with InitializeAsync or CheckModuleFirmwareStatusAsync,
 * connects with ConnectToModuleAsync, loads calibration with RetrieveLatestCalibrationAsync, then
 * runs PerformFirmwareUpdateAsync or PerformFirmwareRecoveryAsync. Each stage writes a command to
 * a characteristic and waits on a single-use TaskCompletionSource. An event handler completes that
 * source when a status notification, a connection, a dropout or a rediscovery arrives. Progress
 * from 0 to 100 goes out through NotifyProgressUpdated and is stored per module. A stored value
 * other than 100 later marks the module as needing repair.
 */
using SolsaVel.Core.Api;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Api.Requests;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Calibration;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Repositories.Interfaces;
using SolsaVel.Core.Services.Models.Exceptions;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Services.Models.UserFeatures;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.Utilities;
using SolsaVel.Core.ViewModels;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.BravodexDevice;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.Generic;
using System.IO;

using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using static SolsaVel.Core.Bluetooth.Services.BluetoothConstants;
using MvvmCross.Plugin.Messenger;
using System.ComponentModel.DataAnnotations;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Keeps the state of one module and one update in instance fields, so the waits and event
    /// handlers below all read and replace the same fields.
    /// </summary>
    public class BluetoothFirmwareService : IFirmwareService
    {
        /// <summary>
        /// Set by InitializeAsync or CheckModuleFirmwareStatusAsync. Most methods dereference it,
        /// and ConnectToModuleAsync throws FirmwareServiceStateException while it is null.
        /// </summary>
        private BravodexModule _bravodexModule;
        /// <summary>
        /// Filled by RetrieveLatestCalibrationAsync. UpdateCalibrationAsync reads its SensorData,
        /// so that fetch has to run before any calibration upload.
        /// </summary>
        private Models.Firmware.Calibration _latestCalibration;
        /// <summary>
        /// Name of the newest available version, set by GetModuleFirmwareStatusAsync and used in
        /// the update dialog text and by DismissFirmwareUpdateAsync.
        /// </summary>
        private string _latestFirmwareVersionString;
        /// <summary>
        /// Only chooses between the recovery and the update analytics events in UpdateFirmwareAsync
        /// and UpdateCalibrationAsync; nothing else reads it.
        /// </summary>
        private bool _isRecovering;
        /// <summary>
        /// Set when a PageAttemptCountException triggers the single restart in UpdateFirmwareAsync.
        /// Once it is set, a later page failure is rethrown instead of restarting, and no code here
        /// sets it back to false.
        /// </summary>
        private bool _recoveryAttempted;
        /// <summary>
        /// Set by OnBluetoothServiceConnected and cleared by OnBluetoothServiceError during an
        /// awaited dropout. ValidateConnection and ConnectToModuleAsync read it together with the
        /// service's Device.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Gates OnBluetoothServiceError, so only an error that arrives while
        /// AwaitBluetoothDropoutAsync is waiting completes the dropout task.
        /// </summary>
        private bool _awaitingBluetoothDropout;
        /// <summary>
        /// Gates OnDeviceDiscovered and OnBluetoothScanTimedOut, so they act only while
        /// AwaitDeviceReappearanceAsync is waiting, and only once per wait.
        /// </summary>
        private bool _awaitingDeviceReappearance;

        /// <summary>
        /// Backend ID of the running attempt, as returned by RecordNewUpdateAttemptAsync. It is
        /// null when that request failed, and RecordUpdateAttemptStatusAsync then sends nothing.
        /// </summary>
        private int? _moduleUpdateAttemptId;

        // Timeouts
        private int _connectionTimeout = 20000;
        /// <summary>
        /// Milliseconds AwaitStatusUpdateAsync waits for an expected status code before it throws
        /// ConfirmationNotRecievedException.
        /// </summary>
        private int _statusCodeTimeout = 20000;

        // Limits
        private int _pageAttemptLimit = 2;
        /// <summary>
        /// Like _pageAttemptLimit above, this counts total tries, not retries: with 2, a page or a
        /// sensor packet is sent at most twice before its count exception is thrown.
        /// </summary>
        private int _sensorAttemptLimit = 2;

        // Battery threshold
        private double _pluggedInBatteryThreshold = 4.4;

        // BlueTooth Scanning
        private int _bluetoothScanTimeout = 20000;

        // Firmware Status
        private string[] _expectedStatusCodes;
        /// <summary>
        /// _expectedStatusCodes holds the codes the current AwaitStatusUpdateAsync accepts, and is
        /// null when no code is awaited. _firmwareUpdateStatus is the stage last entered;
        /// BroadcastProgressUpdate maps it to a percentage, and the failure analytics report it.
        /// </summary>
        private FirmwareUpdateStatus _firmwareUpdateStatus;

        // Task Completion Sources
        private TaskCompletionSource<bool> _connectTaskCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// This source and the ones around it each complete once. After a wait ends, the code swaps
        /// in a new instance, so the next wait never sees an old result.
        /// </summary>
        private TaskCompletionSource<string> _firmwareStatusTaskCompletionSource = new TaskCompletionSource<string>();
        /// <summary>
        /// Completed only by OnBluetoothServiceError, and only while _awaitingBluetoothDropout is
        /// set.
        /// </summary>
        private TaskCompletionSource<bool> _bluetoothDropoutTaskCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Completed by OnDeviceDiscovered, or faulted with a TimeoutException by
        /// OnBluetoothScanTimedOut.
        /// </summary>
        private TaskCompletionSource<bool> _deviceReappearanceTaskCompletionSource = new TaskCompletionSource<bool>();

        /// <summary>
        /// Set by CheckModuleFirmwareStatusAsync. It tells RedirectToDeviceFirmwareUpdateAsync to
        /// cancel the measurement and wait for its reply before navigating.
        /// </summary>
        private bool _measurementInProgress;

        /// <summary>
        /// Held only between subscribing to MeasurementCancelledMessage and receiving it;
        /// CompleteFirmwareRedirectAsync unsubscribes, disposes and clears it.
        /// </summary>
        private MvxSubscriptionToken _measurementCancelledSubscriptionToken;

        private readonly IBluetoothService _bluetoothService;
        private readonly IBluetoothCharacteristicService _bluetoothCharacteristicService;
        private readonly IBluetoothScanService _bluetoothScanService;
        private readonly IBluetoothBatteryService _bluetoothBatteryService;
        private readonly IFirmwareVersionRepository _firmwareVersionRepository;
        private readonly ICalibrationRepository _calibrationRepository;
        private readonly ICalibrationDataTransposer _calibrationDataTransposer;
        private readonly IScreenDimService _screenDimService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IDialogService _dialogService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IApiService _apiService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IAccountService _accountService;
        private readonly IAppVersionService _appVersionService;
        private readonly IMvxMessenger _messengerService;
        private readonly IUserFeatureService _userFeatureService;

        /// <summary>
        /// True only when the battery voltage is above the threshold: 4.5 gives true, 4.4 gives
        /// false. With no battery reading the lifted comparison yields false, so the module counts
        /// as not plugged in.
        /// </summary>
        public bool IsPluggedInViaUsb => BluetoothConstants.CurrentBattery?.Voltage > _pluggedInBatteryThreshold;

        /// <summary>
        /// Receives each percentage from BroadcastProgressUpdate; it may be left null.
        /// </summary>
        public Action<int> NotifyProgressUpdated { get; set; }

        public BluetoothFirmwareService(
            IBluetoothService bluetoothService,
            IBluetoothCharacteristicService bluetoothCharacteristicService,
            IBluetoothScanService bluetoothScanService,
            IBluetoothBatteryService bluetoothBatteryService,
            IFirmwareVersionRepository firmwareVersionRepository,
            ICalibrationRepository calibrationRepository,
            ICalibrationDataTransposer calibrationDataTransposer,
            IScreenDimService screenDimService,
            IAnalyticsService analyticsService,
            IDialogService dialogService,
            IMvxNavigationService navigationService,
            IApiService apiService,
            IDeviceInfoService deviceInfoService,
            IAccountService accountService,
            IAppVersionService appVersionService,
            IMvxMessenger messengerService,
            IUserFeatureService userFeatureService)
        {
            _bluetoothService = bluetoothService;
            _bluetoothCharacteristicService = bluetoothCharacteristicService;
            _bluetoothScanService = bluetoothScanService;
            _bluetoothBatteryService = bluetoothBatteryService;
            _firmwareVersionRepository = firmwareVersionRepository;
            _calibrationRepository = calibrationRepository;
            _calibrationDataTransposer = calibrationDataTransposer;
            _screenDimService = screenDimService;
            _analyticsService = analyticsService;

            _dialogService = dialogService;
            _navigationService = navigationService;

            _apiService = apiService;
            _deviceInfoService = deviceInfoService;
            _accountService = accountService;
            _appVersionService = appVersionService;
            _messengerService = messengerService;
            _userFeatureService = userFeatureService;
        }

        /// <summary>
        /// Only stores the module, replacing any earlier one; the awaited completed task does no
        /// I/O.
        /// </summary>
        public async Task InitializeAsync(BravodexModule bravodexModule)
        {
            await Task.FromResult(0);
            _bravodexModule = bravodexModule;
        }

        /// <summary>
        /// Returns at once when a connection is recorded and a device is present. Otherwise both
        /// handlers are removed before they are added, so repeated calls never attach them twice.
        /// It then starts the connect and waits up to the given milliseconds (20000 when null),
        /// throwing TimeoutException if no connected event came.
        /// </summary>
        public async Task ConnectToModuleAsync(int? timeout = null)
        {
            if (_bravodexModule == null) throw new FirmwareServiceStateException("Firmware service has not been initialized.");

            // Requires a device as well as the flag, so a set flag with no device still goes
            // through a full connect.
            if (_isConnected && _bluetoothService.Device != null) return;

            _bluetoothService.OnConnected -= OnBluetoothServiceConnected;
            _bluetoothService.OnError -= OnBluetoothServiceError;
            _bluetoothService.OnConnected += OnBluetoothServiceConnected;
            _bluetoothService.OnError += OnBluetoothServiceError;

            var settings = new BLEConnectionSettings
            {
                RestartScan = true,
                RetryOnBLEStateChange = true,
                AllowReconnect = true,
                Device = _bravodexModule,
            };

            await _bluetoothService.Connect(settings);
            await AwaitConnectionAsync(timeout);
        }

        /// <summary>
        /// Does nothing unless a connection is recorded; otherwise it cancels through the Bluetooth
        /// service. _isConnected is left unchanged here.
        /// </summary>
        public async Task DisconnectFromModuleAsync()
        {
            if (!_isConnected) return;

            await _bluetoothService.Cancel();
        }

        /// <summary>
        /// With forceRecheck, the version is read from the module's firmware-version characteristic
        /// through LockAwait, keyed by this method's name. Without it, the cached
        /// LastKnownFirmwareVersion is returned, or null when no module is set.
        /// </summary>
        public async Task<FirmwareVersion> GetCurrentFirmwareVersionAsync(bool forceRecheck = false)
        {
            if (forceRecheck)
            {
                FirmwareVersion version = null;
                await LockAwait($"{nameof(BluetoothFirmwareService)}.{nameof(GetCurrentFirmwareVersionAsync)}", async () =>
                {
                    var firmwareVersionCharacteristic = await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.FirmwareVersion) as FirmwareVersionCharacteristicHandler;
                    var versionString = await firmwareVersionCharacteristic.ReadAsync();
                    version = new FirmwareVersion(versionString);
                });
                return version;
            }
            else
            {
                await Task.FromResult(0);
                return _bravodexModule?.LastKnownFirmwareVersion;
            }
        }

        public async Task<FirmwareVersion> GetLatestFirmwareVersionAsync()
        {
            var versions = await _firmwareVersionRepository.GetAvailableFirmwareVersionsAsync(CancellationToken.None);
            // Keeps a running best and replaces it only when Versions.IsGreaterThan(next, best) is
            // true; for example, 1.12, 1.15, 1.13 yields 1.15. An empty list makes Aggregate throw
            // InvalidOperationException, which GetModuleFirmwareStatusAsync turns into Unknown.
            var latest = versions.Aggregate((best, next) => Versions.IsGreaterThan(next.Name, best.Name) ? next : best);
            return latest;
        }

        /// <summary>
        /// Fetches calibration by the module's serial number and MAC address into
        /// _latestCalibration for the later upload. Any failure is logged and replaced by
        /// FetchCalibrationException, so callers see one exception type.
        /// </summary>
        public async Task RetrieveLatestCalibrationAsync()
        {
            try
            {
                var serialNumber = _bravodexModule.SerialNumber;
                var macAddress = _bravodexModule.MacAddress;

                LogFirmwareUpdateProgressAsync($"Fetching latest calibration for {_bravodexModule.Name} (Serial Number: {serialNumber}, Mac Address: {macAddress})...");
                _latestCalibration = await _calibrationRepository.GetCalibrationAsync(serialNumber, macAddress);
                LogFirmwareUpdateProgressAsync($"Retrieved latest calibration for {_bravodexModule.Name}.");
            }
            catch (Exception ex)
            {
                LogFirmwareUpdateProgressAsync($"Failed to retrieve latest calibration for {_bravodexModule.Name}.");
                Logger.Singleton.LogException(ex);
                throw new FetchCalibrationException();
            }
        }

        /// <summary>
        /// Checks the connection first. It then either sends the recover command (previous version
        /// named N/A) or checks the version pair, and after that requires USB power. Firmware is
        /// written and confirmed by reading the version back; only then is calibration uploaded, so
        /// a version mismatch skips calibration.
        /// </summary>
        public async Task PerformFirmwareUpdateAsync(FirmwareUpdate firmwareUpdate, CancellationToken  cancellationToken)
        {
            _screenDimService.Disable();
            ValidateConnection();

            // A previous version named N/A skips ValidateVersionCompatibility, and the recover
            // command is sent before anything else.
            if(firmwareUpdate.PreviousFirmwareVersion.Name == "N/A")
            {
                _isRecovering = false;
                await RecoverFromBootloaderAsync();
            }
            else
            {
                _isRecovering = true;
                ValidateVersionCompatibility(firmwareUpdate);
            }
            ValidateModuleIsPluggedIn();

            // Battery polling is paused for the whole transfer and resumed in the finally block,
            // whatever the outcome.
            _bluetoothBatteryService.Pause();

            try
            {
                await UpdateFirmwareAsync(firmwareUpdate.LatestFirmwareVersion, firmwareUpdate.PreviousFirmwareVersion, cancellationToken);
                // Reads the installed version back from the module. A name other than the target
                // throws, which skips the completion event and the calibration upload.
                await ValidateFirmwareUpdateAsync(firmwareUpdate);

                _analyticsService.Track(AnalyticsConstants.SystemEvents.FirmwareUpdateCompletedEvent,
                (AnalyticsConstants.Properties.PreviousFirmwareVersionNumberProperty, firmwareUpdate?.PreviousFirmwareVersion?.Name ?? ""),
                (AnalyticsConstants.Properties.NewFirmwareVersionNumberProperty, firmwareUpdate?.LatestFirmwareVersion?.Name ?? ""));


                // Uses the cached serial number and MAC address, and the calibration stored by
                // RetrieveLatestCalibrationAsync.
                await UpdateCalibrationAsync(_bravodexModule.SerialNumber, _bravodexModule.MacAddress, cancellationToken);
            }
            finally
            {
                _bluetoothBatteryService.Resume();
                _screenDimService.Enable();
            }
        }

        /// <summary>
        /// Always sends the recover command first. With calibrationOnly, the firmware steps are
        /// skipped and only calibration is rewritten; otherwise it runs the update sequence without
        /// the version check. _isRecovering keeps whatever value it last had.
        /// </summary>
        public async Task PerformFirmwareRecoveryAsync(FirmwareUpdate firmwareUpdate, bool calibrationOnly, CancellationToken cancellationToken)
        {
            _screenDimService.Disable();
            ValidateConnection();

            await RecoverFromBootloaderAsync();
            ValidateModuleIsPluggedIn();

            _bluetoothBatteryService.Pause();

            try
            {
                if (!calibrationOnly)
                {
                    await UpdateFirmwareAsync(firmwareUpdate.LatestFirmwareVersion, firmwareUpdate.PreviousFirmwareVersion, cancellationToken);
                    await ValidateFirmwareUpdateAsync(firmwareUpdate);
                }

                await UpdateCalibrationAsync(_bravodexModule.SerialNumber, _bravodexModule.MacAddress, cancellationToken);
            }
            finally
            {
                _bluetoothBatteryService.Resume();
                _screenDimService.Enable();
            }
        }

        #region Connection

        /// <summary>
        /// Completes the pending connect wait, then swaps in a fresh source and detaches itself, so
        /// a second connected event cannot reach a completed source. ConnectToModuleAsync attaches
        /// it again on the next connect.
        /// </summary>
        private void OnBluetoothServiceConnected(object sender, EventArgs e)
        {
            _isConnected = true;
            _connectTaskCompletionSource.SetResult(true);
            _connectTaskCompletionSource = new TaskCompletionSource<bool>();
            _bluetoothService.OnConnected -= OnBluetoothServiceConnected;
        }

        /// <summary>
        /// Ignored unless a dropout is awaited. In that case it detaches both handlers and marks
        /// the link as lost, so the reconnect after the update does not return early. It then
        /// completes the dropout wait.
        /// </summary>
        private void OnBluetoothServiceError(object sender, EventArgs e)
        {
            if (_awaitingBluetoothDropout)
            {
                _bluetoothService.OnConnected -= OnBluetoothServiceConnected;
                _bluetoothService.OnError -= OnBluetoothServiceError;
                _isConnected = false;
                _awaitingBluetoothDropout = false;
                _bluetoothDropoutTaskCompletionSource.SetResult(true);
            }
        }

        /// <summary>
        /// Returns at once if the connected event already fired during Connect. Otherwise it
        /// creates a new source and waits for either that source or the delay. The handler is
        /// detached either way, and a missing connection throws TimeoutException naming the
        /// timeout.
        /// </summary>
        private async Task AwaitConnectionAsync(int? timeout = null)
        {
            if (_isConnected) return;

            if (timeout == null) timeout = _connectionTimeout;

            var timeoutTask = Task.Delay(timeout.Value);
            _connectTaskCompletionSource = new TaskCompletionSource<bool>();

            await Task.WhenAny(_connectTaskCompletionSource.Task, timeoutTask);
            _bluetoothService.OnConnected -= OnBluetoothServiceConnected;

            if (!_isConnected) throw new TimeoutException($"Bluetooth connection timed out. (Timeout: {timeout}ms)");
        }

        /// <summary>
        /// Completes the reappearance wait when the module's BLE ID is seen while a wait is
        /// pending. The flag is cleared first, so repeat discoveries of the same device do not
        /// complete it again.
        /// </summary>
        private async void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            await Task.FromResult(0);

            if (e.Device.Id == _bravodexModule.BleGuid && _awaitingDeviceReappearance)
            {
                _awaitingDeviceReappearance = false;
                _deviceReappearanceTaskCompletionSource.SetResult(true);
                _deviceReappearanceTaskCompletionSource = new TaskCompletionSource<bool>();
            }
        }

        /// <summary>
        /// Faults the pending reappearance wait with a TimeoutException, so
        /// AwaitDeviceReappearanceAsync throws instead of waiting forever.
        /// </summary>
        private void OnBluetoothScanTimedOut(object sender, EventArgs e)
        {
            if (_awaitingDeviceReappearance)
            {
                _awaitingDeviceReappearance = false;
                var timeoutException = new TimeoutException("BlueTooth scan timed out whilst awaiting device reappearance.");
                _deviceReappearanceTaskCompletionSource.SetException(timeoutException);
                _deviceReappearanceTaskCompletionSource = new TaskCompletionSource<bool>();
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Requires both the recorded connection and a device on the Bluetooth service; otherwise
        /// it throws ConnectionStateException.
        /// </summary>
        private void ValidateConnection()
        {
            if (!_isConnected || _bluetoothService.Device == null) throw new ConnectionStateException("Must be connected to the module to get current firmware version.");
        }

        /// <summary>
        /// The previous version must rank above 1.10 under Versions.IsGreaterThan, and the target
        /// must rank above the previous version.
        /// </summary>
        private void ValidateVersionCompatibility(FirmwareUpdate firmwareUpdate)
        {
            if (!Versions.IsGreaterThan(firmwareUpdate.PreviousFirmwareVersion.Name, "1.10")) throw new FirmwareVersionCompatibilityException("Firmware older than 1.10 cannot be updated via bluetooth.");
            // An equal or older target version is only allowed when
            // DeveloperSettings.RepeatFirmwareUpdates is set.
            if (!Versions.IsGreaterThan(firmwareUpdate.LatestFirmwareVersion.Name, firmwareUpdate.PreviousFirmwareVersion.Name) && !DeveloperSettings.RepeatFirmwareUpdates) throw new FirmwareVersionCompatibilityException("New firmware version must be higher than previous firmware version.");
        }

        /// <summary>
        /// Throws ModuleNotPluggedInException whenever IsPluggedInViaUsb is false, including when
        /// there is no battery reading.
        /// </summary>
        private void ValidateModuleIsPluggedIn()
        {
            if (!IsPluggedInViaUsb) throw new ModuleNotPluggedInException();
        }

        #endregion

        #region Firmware

        /// <summary>
        /// Runs the firmware stages in a fixed order: record the attempt, start status
        /// notifications, unlock, reboot to bootloader, erase, send the pages and reboot. It then
        /// waits for the link to drop and the module to reappear while the Bluetooth firmware
        /// command goes out, reconnects, and stops notifications. Each stage waits for its
        /// confirmation before the next one starts. A page failure restarts the whole sequence
        /// once; any other failure is logged, tracked with the last stage, recorded as failed and
        /// rethrown.
        /// </summary>
        private async Task UpdateFirmwareAsync(FirmwareVersion newFirmwareVersion, FirmwareVersion currentFirmwareVersion, CancellationToken cancellationToken)
        {
            try
            {
                if(_isRecovering) 
                {
                    _analyticsService.Track(AnalyticsConstants.SystemEvents.FirmwareRecoveryStartedEvent, (AnalyticsConstants.Properties.PreviousFirmwareVersionNumberProperty, currentFirmwareVersion.Name), (AnalyticsConstants.Properties.NewFirmwareVersionNumberProperty, newFirmwareVersion.Name));
                }
                else
                {
                    _analyticsService.Track(AnalyticsConstants.UserEvents.UpdatedFirmwareEvent, (AnalyticsConstants.Properties.PreviousFirmwareVersionNumberProperty, currentFirmwareVersion.Name), (AnalyticsConstants.Properties.NewFirmwareVersionNumberProperty, newFirmwareVersion.Name));
                }

                // The attempt ID is kept in the field so the success or failure record at the end
                // refers to the same attempt. The calibration ID is sent as 0.
                _moduleUpdateAttemptId = await RecordNewUpdateAttemptAsync(_bravodexModule.ID, _accountService.CurrentUser.ID, 0, newFirmwareVersion, currentFirmwareVersion, _appVersionService.GetVersionString(), _deviceInfoService.OSVersion, _deviceInfoService.Platform, _deviceInfoService.Model, cancellationToken);

                // Notifications have to be on before the first command that expects a status code,
                // or its confirmation would not reach OnFirmwareStatusValueUpdated.
                await StartListeningForFirmwareStatusUpdatesAsync();
                LogFirmwareUpdateProgressAsync($"Firmware update started for {_bravodexModule.Name}");
                await UnlockFirmwareUpdateProcessAsync();
                await RebootModuleToBootloaderAsync();
                await EraseFlashAsync();
                await DownloadFirmwareImageAsync(newFirmwareVersion, cancellationToken);
                await RebootFirmwareModuleAsync();
                LogFirmwareUpdateProgressAsync("Waiting for 120ms...");
                await Task.Delay(120);
                LogFirmwareUpdateProgressAsync("Progressing...");
                // The list starts the three tasks in order, and each runs synchronously up to its
                // first await. So the dropout flag is set and the scan started before
                // UpdateBluetoothFirmwareAsync sends its command, and the drop that command causes
                // is caught. All three must finish, and a timeout in either wait fails the update.
                await Task.WhenAll(new List<Task> { AwaitBluetoothDropoutAsync(), AwaitDeviceReappearanceAsync(), UpdateBluetoothFirmwareAsync() });
                LogFirmwareUpdateProgressAsync($"Reconnecting to {_bravodexModule.Name}...");
                // The dropout cleared _isConnected, so ConnectToModuleAsync does a full connect
                // rather than returning early. It waits up to 30000 ms instead of the 20000 ms
                // default.
                await ConnectToModuleAsync(30000);
                LogFirmwareUpdateProgressAsync($"Reconnected to {_bravodexModule.Name}. Proceeding...");
                await StopListeningForFirmwareStatusUpdatesAsync();

                if (_isRecovering)
                {
                    _analyticsService.Track(AnalyticsConstants.SystemEvents.FirmwareRecoveryCompletedEvent, (AnalyticsConstants.Properties.PreviousFirmwareVersionNumberProperty, currentFirmwareVersion.Name), (AnalyticsConstants.Properties.NewFirmwareVersionNumberProperty, newFirmwareVersion.Name));
                }
                else
                {
                    _analyticsService.Track(AnalyticsConstants.SystemEvents.FirmwareUpdateCompletedEvent, (AnalyticsConstants.Properties.PreviousFirmwareVersionNumberProperty, currentFirmwareVersion.Name), (AnalyticsConstants.Properties.NewFirmwareVersionNumberProperty, newFirmwareVersion.Name));
                }


                await RecordUpdateAttemptStatusAsync(_moduleUpdateAttemptId, true, cancellationToken);
            }
            catch(PageAttemptCountException e)
            {
                // Reached when one page used up its tries. Because this clause comes first, these
                // failures skip the general catch below, with its failure analytics and
                // failed-attempt record. An exception rethrown from here is not caught by the
                // sibling clause either.
                LogFirmwareUpdateProgressAsync($"Page attempt count exceeded.");
                Logger.Singleton.LogException(e);
                if(!_recoveryAttempted)
                {
                    LogFirmwareUpdateProgressAsync($"Trying to recover and restart update process...");
                    _recoveryAttempted = true;
                    await RecoverFromBootloaderAsync();
                    // The restart runs the whole sequence again, including a new attempt record
                    // and the unlock and erase steps.
                    await UpdateFirmwareAsync(newFirmwareVersion, currentFirmwareVersion, cancellationToken);
                }
                else
                {
                    LogFirmwareUpdateProgressAsync($"Recovery already attempted. Rethrowing exception.");
                    throw e;
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including timeouts and cancellation, is reported with the
                // stage held in _firmwareUpdateStatus before it is rethrown.
                LogFirmwareUpdateProgressAsync($"Firmware update failed for {_bravodexModule.Name}");
                Logger.Singleton.LogException(ex);

                if (_isRecovering)
                {
                    _analyticsService.Track(AnalyticsConstants.SystemEvents.FirmwareRecoveryFailedEvent, (AnalyticsConstants.Properties.PreviousFirmwareVersionNumberProperty, currentFirmwareVersion.Name), (AnalyticsConstants.Properties.NewFirmwareVersionNumberProperty, newFirmwareVersion.Name), (AnalyticsConstants.Properties.StatusProperty, _firmwareUpdateStatus.ToString()));
                }
                else
                {
                    _analyticsService.Track(AnalyticsConstants.SystemEvents.FirmwareUpdateFailedEvent, (AnalyticsConstants.Properties.PreviousFirmwareVersionNumberProperty, currentFirmwareVersion.Name), (AnalyticsConstants.Properties.NewFirmwareVersionNumberProperty, newFirmwareVersion.Name), (AnalyticsConstants.Properties.StatusProperty, _firmwareUpdateStatus.ToString()));
                }

                await RecordUpdateAttemptStatusAsync(_moduleUpdateAttemptId, false, cancellationToken);

                throw ex;
            }
        }

        /// <summary>
        /// Writes one packet to the firmware-data characteristic through LockAwait, and throws
        /// SendFirmwareDataException when the handler reports anything but SUCCESS_CODE. Every
        /// command and page in both sequences goes through here, except the Bluetooth firmware
        /// command.
        /// </summary>
        private async Task SendFirmwareDataAsync(byte[] firmwareData)
        {
            await LockAwait($"{nameof(BluetoothFirmwareService)}.{nameof(SendFirmwareDataAsync)}", async () =>
            {
                var firmwareDataCharacteristic = await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.FirmwareData) as FirmwareDataCharacteristicHandler;
                var success = await firmwareDataCharacteristic.WriteAsync(firmwareData);

                if (success != BaseCharacteristicHandler.SUCCESS_CODE)
                {
                    Logger.Singleton.Error($"{nameof(BluetoothFirmwareService)}.{nameof(SendFirmwareDataAsync)}", "Failed to send firmware data.");
                    throw new SendFirmwareDataException();
                }
            });
        }

        /// <summary>
        /// Same as SendFirmwareDataAsync, but writes to the command characteristic; only
        /// UpdateBluetoothFirmwareAsync uses it.
        /// </summary>
        private async Task SendCommandAsync(byte[] commandData)
        {
            await LockAwait($"{nameof(BluetoothFirmwareService)}.{nameof(SendCommandAsync)}", async () =>
            {
                var commandCharacteristic = await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.Command) as CommandCharacteristicHandler;
                var success = await commandCharacteristic.WriteAsync(commandData);

                if (success != BaseCharacteristicHandler.SUCCESS_CODE) throw new SendCommandException();
            });
        }

        /// <summary>
        /// Builds the unlock command from the serial number read untrimmed from the module itself,
        /// not from the cached module data. No status code is awaited, so the write result is the
        /// only check.
        /// </summary>
        private async Task UnlockFirmwareUpdateProcessAsync()
        {
            _firmwareUpdateStatus = FirmwareUpdateStatus.Unlocking;
            BroadcastProgressUpdate(_firmwareUpdateStatus);

            var serialNumber = await ((await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.SerialNumber)) as SerialNumberCharacteristicHandler).ReadUntrimmedAsync();
            var data = FirmwareUtilities.GetUnlockFirmwareUpdateProcessCommand(serialNumber);

            LogFirmwareUpdateProgressAsync($"Unlocking firmware update with command: '{data.ToHexadecimalString()}'");
            await SendFirmwareDataAsync(data);
            LogFirmwareUpdateProgressAsync("Unlocked firmware. Proceeding...");
        }

        /// <summary>
        /// Waits for status 0110 after the reboot-to-bootloader command. If it does not arrive,
        /// ConfirmationNotRecievedException reaches UpdateFirmwareAsync's general catch.
        /// </summary>
        private async Task RebootModuleToBootloaderAsync()
        {
            _firmwareUpdateStatus = FirmwareUpdateStatus.RebootingToBootloader;
            BroadcastProgressUpdate(_firmwareUpdateStatus);

            var data = FirmwareUtilities.GetRebootToBootloaderCommand();

            LogFirmwareUpdateProgressAsync($"Rebooting to bootloader with command: '{data.ToHexadecimalString()}'");
            await SendFirmwareDataAsync(data);
            LogFirmwareUpdateProgressAsync("Reboot to bootloader command sent. Awaiting status code 0110...");
            await AwaitStatusUpdateAsync("0110");
            LogFirmwareUpdateProgressAsync("Status code 0110 received. Proceeding...");
        }

        /// <summary>
        /// Waits for status 1010 after the erase command, within the status timeout.
        /// </summary>
        private async Task EraseFlashAsync()
        {
            _firmwareUpdateStatus = FirmwareUpdateStatus.ErasingFlash;
            BroadcastProgressUpdate(_firmwareUpdateStatus);

            var data = FirmwareUtilities.GetEraseCommand();

            LogFirmwareUpdateProgressAsync($"Erasing flash with command: '{data.ToHexadecimalString()}'");
            await SendFirmwareDataAsync(data);
            LogFirmwareUpdateProgressAsync("Erase flash command sent. Awaiting status code 1010.");
            await AwaitStatusUpdateAsync("1010");
            LogFirmwareUpdateProgressAsync("Status code 1010 received. Proceeding...");
        }

        /// <summary>
        /// Loads the image from the embedded resource named by FirmwareImagePath, checks that it
        /// splits into whole 560-byte pages, and sends them in order. For example, a 5600-byte
        /// image gives 10 pages, while 5601 bytes throws InvalidFirmwareImageException. A
        /// zero-length image passes the check and sends no pages.
        /// </summary>
        private async Task DownloadFirmwareImageAsync(FirmwareVersion firmwareVersion, CancellationToken cancellationToken)
        {
            // The stage is set without a broadcast, because its percentage needs page counts;
            // casting a null page to double would throw. SendPageAsync supplies the counts.
            _firmwareUpdateStatus = FirmwareUpdateStatus.DownloadingFirmwareImage;

            var path = firmwareVersion.FirmwareImagePath;

            if (string.IsNullOrWhiteSpace(path)) throw new InvalidFirmwareImageException();

            LogFirmwareUpdateProgressAsync($"Getting firmware image as byte array...");
            byte[] firmwareImageData;
            using (var fileStream = GetFirmwareImageStream(path))
            {
                using (var memStream = new MemoryStream())
                {
                    // A missing resource yields a null stream. The using statement accepts null,
                    // and this check turns it into InvalidFirmwareImageException.
                    if (fileStream == null) throw new InvalidFirmwareImageException();

                    fileStream.CopyTo(memStream);
                    firmwareImageData = memStream.ToArray();
                }
            }
            LogFirmwareUpdateProgressAsync($"Validating firmware image...");
            int pageLength = 560;

            if (firmwareImageData.Length % pageLength != 0) throw new InvalidFirmwareImageException();

            int numberofPages = firmwareImageData.Length / pageLength;

            LogFirmwareUpdateProgressAsync($"{numberofPages} pages to send.");

            for (int pageIndex = 0; pageIndex < numberofPages; pageIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Each page starts with a fresh try count.
                int pageAttemptIndex = 0;

                await SendPageAsync(pageIndex, pageAttemptIndex, numberofPages, pageLength, firmwareImageData, cancellationToken);
            }
        }

        /// <summary>
        /// Looks the image up among this assembly's embedded resources; the result is null when no
        /// resource has that name.
        /// </summary>
        private Stream GetFirmwareImageStream(string path)
        {
            var assembly = typeof(BluetoothFirmwareService).GetTypeInfo().Assembly;
            return assembly.GetManifestResourceStream(path);
        }

        /// <summary>
        /// Splits one page into 140-byte chunks, prefixes each with the same four header bytes,
        /// sends them, then waits for 1010 or 2010. Without confirmation it calls itself with the
        /// try count raised, and at the limit it throws PageAttemptCountException. With a limit of
        /// 2: try 0 times out, try 1 times out, and the call with index 2 throws.
        /// </summary>
        private async Task SendPageAsync(int pageIndex, int pageAttemptIndex, int totalPages, int pageLength, byte[] firmwareImageData, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (pageAttemptIndex >= _pageAttemptLimit) throw new PageAttemptCountException(pageIndex, _pageAttemptLimit);

            try
            { 
                var page = new byte[pageLength];
                // Page pageIndex starts at byte pageIndex * 560; for example, page 3 starts at
                // byte 1680.
                Array.Copy(firmwareImageData, pageIndex * pageLength, page, 0, pageLength);

                // 560 / 140 gives exactly 4 chunks per page, with no bytes left over.
                int subPageLength = 140;


                for (var i = 0; i < pageLength / subPageLength; i++)
                {
                    // Four header bytes plus 140 data bytes make a 144-byte packet.
                    var subPageArray = new byte[subPageLength + 4];

                    subPageArray[0] = 0x5A;
                    subPageArray[1] = 0x5A;
                    subPageArray[2] = 0x5A;
                    subPageArray[3] = 0xD0;

                    Array.Copy(page, i * subPageLength, subPageArray, 4, subPageLength);

                    await SendFirmwareDataAsync(subPageArray);
                }

                // Progress is broadcast with the one-based page number before the confirmation
                // arrives.
                BroadcastProgressUpdate(_firmwareUpdateStatus, pageIndex + 1, totalPages);
                LogFirmwareUpdateProgressAsync($"Page {pageIndex + 1} of {totalPages} sent. (Attempt {pageAttemptIndex + 1} of {_pageAttemptLimit}) Awaiting 1010 or 2010 as confirmation...");
                await AwaitStatusUpdateAsync("1010", "2010");
                LogFirmwareUpdateProgressAsync("Confirmation received. Continuing...");
            }
            catch (ConfirmationNotRecievedException e)
            {
                LogFirmwareUpdateProgressAsync($"Confirmation not received for page {pageIndex + 1} of {totalPages}");
                Logger.Singleton.LogException(e);
                // The count exception thrown by the nested call leaves this catch block and goes
                // to the caller.
                await SendPageAsync(pageIndex, ++pageAttemptIndex, totalPages, pageLength, firmwareImageData, cancellationToken);
            }
        }

        /// <summary>
        /// Waits for status 0001 after the reboot command.
        /// </summary>
        private async Task RebootFirmwareModuleAsync()
        {
            _firmwareUpdateStatus = FirmwareUpdateStatus.Rebooting;
            BroadcastProgressUpdate(_firmwareUpdateStatus);

            var data = FirmwareUtilities.GetRebootCommand();

            LogFirmwareUpdateProgressAsync($"Rebooting with command: '{data.ToHexadecimalString()}'");
            await SendFirmwareDataAsync(data);
            LogFirmwareUpdateProgressAsync("Reboot command sent. Awaiting status code 0001...");
            await AwaitStatusUpdateAsync("0001");
            LogFirmwareUpdateProgressAsync("Confirmation received. Continuing...");
        }

        /// <summary>
        /// Sends through the command characteristic and waits for no status code. The dropout and
        /// rediscovery waits running beside it are what show that it finished.
        /// </summary>
        private async Task UpdateBluetoothFirmwareAsync()
        {
            _firmwareUpdateStatus = FirmwareUpdateStatus.UpdatingFirmware;
            BroadcastProgressUpdate(_firmwareUpdateStatus);

            var data = FirmwareUtilities.GetUpdateBluetoothFirmwareCommand();

            LogFirmwareUpdateProgressAsync($"Updating bluetooth firmware with command: '{data.ToHexadecimalString()}'");
            await SendCommandAsync(data);
            LogFirmwareUpdateProgressAsync("Bluetooth firmware update command sent. Awaiting dropout...");
        }

        /// <summary>
        /// Sends the recover command without waiting for any status code. It runs before updates of
        /// modules shown as N/A, before every recovery, and before the restart after a page
        /// failure.
        /// </summary>
        private async Task RecoverFromBootloaderAsync()
        {
            var data = FirmwareUtilities.GetRecoverCommand();

            LogFirmwareUpdateProgressAsync($"Recovering with command: '{data.ToHexadecimalString()}'");
            await SendFirmwareDataAsync(data);
            LogFirmwareUpdateProgressAsync("Recover command sent. Proceeding with update...");
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription when this is called
        /// again for calibration or a restart.
        /// </summary>
        private async Task StartListeningForFirmwareStatusUpdatesAsync()
        {
            var firmwareStatusCharacteristic = await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.FirmwareStatus) as FirmwareStatusCharacteristicHandler;

            firmwareStatusCharacteristic.OnValueUpdated -= OnFirmwareStatusValueUpdated;
            firmwareStatusCharacteristic.OnValueUpdated += OnFirmwareStatusValueUpdated;
            await firmwareStatusCharacteristic.StartUpdatesAsync();
        }

        /// <summary>
        /// Stops notifications and detaches the handler; it is called at the end of the firmware
        /// sequence.
        /// </summary>
        private async Task StopListeningForFirmwareStatusUpdatesAsync()
        {
            var firmwareStatusCharacteristic = await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.FirmwareStatus) as FirmwareStatusCharacteristicHandler;
            await firmwareStatusCharacteristic.StopUpdatesAsync();
            firmwareStatusCharacteristic.OnValueUpdated -= OnFirmwareStatusValueUpdated;
        }

        /// <summary>
        /// Publishes the accepted codes, then waits on the shared status source against the
        /// timeout. If the timeout delay has completed, it throws ConfirmationNotRecievedException.
        /// Otherwise it clears the codes and swaps in a fresh source, so the source is still unset
        /// when the next wait begins.
        /// </summary>
        private async Task AwaitStatusUpdateAsync(params string[] expectedStatusCodes)
        {
            _expectedStatusCodes = expectedStatusCodes;
            var timeoutTask = Task.Delay(_statusCodeTimeout);
            var updateTask = _firmwareStatusTaskCompletionSource.Task;
            await Task.WhenAny(timeoutTask, updateTask);

            if (timeoutTask.IsCompleted) throw new ConfirmationNotRecievedException(expectedStatusCodes.ToList());

            _expectedStatusCodes = null;
            _firmwareStatusTaskCompletionSource = new TaskCompletionSource<string>();
        }

        /// <summary>
        /// Each notification is logged and acted on after a 100 ms delay, and completes the wait
        /// only if its code is in the current accepted set. Clearing the set first, and using
        /// TrySetResult, stop a second matching notification from completing the same wait. A
        /// failed completion is logged with the task status.
        /// </summary>
        private async void OnFirmwareStatusValueUpdated(object sender, FirmwareStatusEventArgs e)
        {
            LogFirmwareUpdateProgressAsync($"Status code received: {e.StatusCode}. Waiting 100ms...");
            await Task.Delay(100);

            if (_expectedStatusCodes != null && _expectedStatusCodes.Contains(e.StatusCode))
            {
                var statusCode = e.StatusCode;
                _expectedStatusCodes = null;

                if (_firmwareStatusTaskCompletionSource.TrySetResult(statusCode))
                {
                    LogFirmwareUpdateProgressAsync($"100ms wait complete for expected status code {e.StatusCode}.");
                    LogFirmwareUpdateProgressAsync($"Completing TaskCompletionSource: {_firmwareStatusTaskCompletionSource.GetHashCode()}.");
                }
                else
                {
                    LogFirmwareUpdateProgressAsync($"Failed to set result for task completion source: {_firmwareStatusTaskCompletionSource.GetHashCode()}.");
                    LogFirmwareUpdateProgressAsync($"Task status: {_firmwareStatusTaskCompletionSource.Task.Status}.");
                }
            }
        }

        /// <summary>
        /// Sets the dropout flag synchronously, before the first await, so the flag is armed before
        /// the Bluetooth firmware command is sent. After a successful wait it swaps in a fresh
        /// source.
        /// </summary>
        private async Task AwaitBluetoothDropoutAsync()
        {
            LogFirmwareUpdateProgressAsync($"Awaiting bluetooth dropout...");
            _awaitingBluetoothDropout = true;
            // Completed by OnBluetoothServiceError while _awaitingBluetoothDropout is set. If no
            // error event arrives within the scan timeout, the wait fails.
            var dropoutTask = _bluetoothDropoutTaskCompletionSource.Task;
            await Task.WhenAny(dropoutTask, Task.Delay(_bluetoothScanTimeout));
            if (!dropoutTask.IsCompleted)
            {
                _awaitingBluetoothDropout = false;
                throw new TimeoutException($"Bluetooth dropout was not detected. (Timeout: {_bluetoothScanTimeout}ms)");
            }
            _bluetoothDropoutTaskCompletionSource = new TaskCompletionSource<bool>();
            LogFirmwareUpdateProgressAsync($"Bluetooth dropout occurred. Proceeding...");
        }

        /// <summary>
        /// Sets the flag, attaches the discovery and scan-timeout handlers, and starts a low-power
        /// scan limited to the scan timeout, all before the first await. On success it detaches the
        /// discovery handler, stops scanning and swaps in a fresh source.
        /// </summary>
        private async Task AwaitDeviceReappearanceAsync()
        {
            LogFirmwareUpdateProgressAsync($"Awaiting device reappearance...");
            _awaitingDeviceReappearance = true;
            _bluetoothScanService.DeviceDiscovered += OnDeviceDiscovered;
            _bluetoothScanService.BluetoothScanTimedOut += OnBluetoothScanTimedOut;
            _bluetoothScanService.StartScanning(ScanMode.LowPower, _bluetoothScanTimeout);

            // There is no separate delay here: OnBluetoothScanTimedOut is what ends a failed wait,
            // and its TimeoutException comes out of this await.
            await _deviceReappearanceTaskCompletionSource.Task;

            _bluetoothScanService.DeviceDiscovered -= OnDeviceDiscovered;
            await _bluetoothScanService.StopScanningAsync();
            _deviceReappearanceTaskCompletionSource = new TaskCompletionSource<bool>();
            LogFirmwareUpdateProgressAsync($"Device reappeared. Proceeding...");
        }

        /// <summary>
        /// The log write runs on the thread pool, and callers continue without waiting for it.
        /// </summary>
        public async void LogFirmwareUpdateProgressAsync(string progressMessage)
        {
            await Task.Run(() => Logger.Singleton.Info("Firmware Update", progressMessage));
        }

        /// <summary>
        /// Maps the stage to a percentage, reports it through NotifyProgressUpdated and stores it
        /// under the module ID. GetModuleNeedsRepairingAsync later treats any stored value but 100
        /// as an unfinished update. The two transfer stages need page and totalPages, because
        /// casting a null int? to double throws InvalidOperationException.
        /// </summary>
        private void BroadcastProgressUpdate(FirmwareUpdateStatus firmwareUpdateStatus, int? page = null, int? totalPages = null)
        {
            int progress = 0;

            switch (firmwareUpdateStatus)
            {
                case FirmwareUpdateStatus.Pending: progress = 0; break;
                case FirmwareUpdateStatus.Unlocking: progress = 1; break;
                case FirmwareUpdateStatus.RebootingToBootloader: progress = 2; break;
                case FirmwareUpdateStatus.ErasingFlash: progress = 3; break;
                // Page transfer covers 4 to 48. Page 5 of 10 gives 0.5 * 44 = 22, plus 4 = 26; the
                // last page gives 48.
                case FirmwareUpdateStatus.DownloadingFirmwareImage: progress = (int)(((double)page / (double)totalPages) * 44d) + 4; break;
                case FirmwareUpdateStatus.Rebooting: progress = 49; break;
                case FirmwareUpdateStatus.UpdatingFirmware: progress = 50; break;
                case FirmwareUpdateStatus.UnlockingCalibration: progress = 51; break;
                case FirmwareUpdateStatus.PreparingCalibration: progress = 52; break;
                // Calibration starts at 53. Callers pass the zero-based sensor index out of 48, so
                // sensor 0 gives 53, and sensor 47 gives (int)(0.979 * 45) = 44, plus 53 = 97.
                case FirmwareUpdateStatus.DownloadingCalibration: progress = (int)(((double)page / (double)totalPages) * 45d) + 53; break;
                case FirmwareUpdateStatus.FlashingCalibration: progress = 99; break;
                case FirmwareUpdateStatus.Complete: progress = 100; break;
            }
            NotifyProgressUpdated?.Invoke(progress);
            // The stored value is what remains after an interrupted update, and it reads 100 only
            // after Complete.
            AppDeviceSettings.SetFirmwareUpdateProgress(_bravodexModule.ID, progress);
        }

        #endregion

        #region Calibration

        /// <summary>
        /// Uploads _latestCalibration in four stages: unlock, prepare (0130), 96 sensor packets
        /// each confirmed with D230, and flash (F130). The flash stage sets Complete and stores
        /// 100. Failures are logged, tracked with the last stage, recorded as a failed attempt and
        /// rethrown.
        /// </summary>
        private async Task UpdateCalibrationAsync(string serialNumber, string macAddress, CancellationToken cancellationToken)
        {
            try
            {
                if (_isRecovering)
                {
                    _analyticsService.Track(AnalyticsConstants.SystemEvents.CalibrationRecoveryStartedEvent);
                }
                else
                {
                    _analyticsService.Track(AnalyticsConstants.SystemEvents.CalibrationUpdateStartedEvent);
                }

                // The attempt record here carries no version names and sends DeviceType where the
                // firmware attempt sends Model.
                _moduleUpdateAttemptId = await RecordNewUpdateAttemptAsync(_bravodexModule.ID, _accountService.CurrentUser.ID, 0, null, null, _appVersionService.GetVersionString(), _deviceInfoService.OSVersion, _deviceInfoService.Platform, _deviceInfoService.DeviceType, cancellationToken);

                // The handler is removed before it is added, so subscribing again after the
                // firmware sequence does not double it.
                await StartListeningForFirmwareStatusUpdatesAsync();
                LogFirmwareUpdateProgressAsync($"Calibration update started for {_bravodexModule.Name}.");
                await UnlockCalibrationUpdateAsync();
                await SendCalibrationPrepareCommandAsync();
                await SendCalibrationDataPacketsAsync(_latestCalibration.SensorData, cancellationToken);
                await SendCalibrationFlashCommandAsync();
                LogFirmwareUpdateProgressAsync($"Calibration update completed for {_bravodexModule.Name}.");
                if (_isRecovering)
                {
                    _analyticsService.Track(AnalyticsConstants.SystemEvents.CalibrationRecoveryCompletedEvent);
                }
                else
                {
                    _analyticsService.Track(AnalyticsConstants.SystemEvents.CalibrationUpdateCompletedEvent);
                }

                await RecordUpdateAttemptStatusAsync(_moduleUpdateAttemptId, true, cancellationToken);
            }
            catch (Exception ex)
            {
                LogFirmwareUpdateProgressAsync($"Calibration update failed for {_bravodexModule.Name}");
                Logger.Singleton.LogException(ex);

                if (_isRecovering)
                {
                    _analyticsService.Track(AnalyticsConstants.SystemEvents.CalibrationRecoveryFailedEvent, (AnalyticsConstants.Properties.StatusProperty, _firmwareUpdateStatus.ToString()));
                }
                else
                {
                    _analyticsService.Track(AnalyticsConstants.SystemEvents.CalibrationUpdateFailedEvent, (AnalyticsConstants.Properties.StatusProperty, _firmwareUpdateStatus.ToString()));
                }

                await RecordUpdateAttemptStatusAsync(_moduleUpdateAttemptId, false, cancellationToken);

                throw ex;
            }
        }

        /// <summary>
        /// Builds the unlock command with the same builder and untrimmed serial number as the
        /// firmware unlock, and awaits no status code.
        /// </summary>
        private async Task UnlockCalibrationUpdateAsync()
        {
            _firmwareUpdateStatus = FirmwareUpdateStatus.UnlockingCalibration;
            BroadcastProgressUpdate(_firmwareUpdateStatus);

            var serialNumber = await((await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.SerialNumber)) as SerialNumberCharacteristicHandler).ReadUntrimmedAsync();
            var data = FirmwareUtilities.GetUnlockFirmwareUpdateProcessCommand(serialNumber);

            LogFirmwareUpdateProgressAsync($"Unlocking calibration update with command: '{data.ToHexadecimalString()}'");
            await SendFirmwareDataAsync(data);
            LogFirmwareUpdateProgressAsync("Unlocked calibration update. Proceeding...");
        }

        /// <summary>
        /// Waits for 0130, then pauses 100 ms before the first data packet.
        /// </summary>
        private async Task SendCalibrationPrepareCommandAsync()
        {
            _firmwareUpdateStatus = FirmwareUpdateStatus.PreparingCalibration;
            BroadcastProgressUpdate(_firmwareUpdateStatus);

            var data = FirmwareUtilities.GetCalibrationPrepareCommand();

            LogFirmwareUpdateProgressAsync("Sending calibration prepare command...");
            await SendFirmwareDataAsync(data);
            LogFirmwareUpdateProgressAsync("Calibration prepare command sent. Awaiting status code 0130...");
            await AwaitStatusUpdateAsync("0130");
            LogFirmwareUpdateProgressAsync("Status code 0130 received. Waiting for 100ms...");
            await Task.Delay(100);
            LogFirmwareUpdateProgressAsync("Proceeding...");
        }

        /// <summary>
        /// Loads the sensor matrix into the transposer, then sends an A packet and then a G packet
        /// for each of 48 sensor indexes, 96 in all. A missing confirmation allows up to
        /// _sensorAttemptLimit tries per packet, and the last failure becomes
        /// SensorAttemptCountException; any other exception stops the upload at once. The stage is
        /// set without a broadcast, because its percentage needs a sensor count, which
        /// SendSensorDataAsync supplies.
        /// </summary>
        private async Task SendCalibrationDataPacketsAsync(double[][] sensorData, CancellationToken cancellationToken)
        {
            _firmwareUpdateStatus = FirmwareUpdateStatus.DownloadingCalibration;
            LogFirmwareUpdateProgressAsync("Sending calibration data packets...");

            _calibrationDataTransposer.Initialize(sensorData);

            // 48 is also the total that SendSensorDataAsync passes to the progress calculation.
            for (var sensorIndex = 0; sensorIndex < 48; sensorIndex++)
            {
                var sensorTypes = new List<string>() { "A", "G" };

                foreach (var sensorType in sensorTypes)
                {
                    var sensorAttemptIndex = 0;
                    // With a limit of 2, a timeout raises the count to 1 and the loop resends; a
                    // second timeout raises it to 2 and throws.
                    while (sensorAttemptIndex < _sensorAttemptLimit)
                    {
                        try
                        {
                            await SendSensorDataAsync(sensorIndex, sensorType, cancellationToken);
                            break;
                        }
                        catch (ConfirmationNotRecievedException)
                        {
                            sensorAttemptIndex++;
                            if (sensorAttemptIndex >= _sensorAttemptLimit) throw new SensorAttemptCountException(sensorIndex, sensorType, _sensorAttemptLimit);
                        }
                    }
                }
            }

            LogFirmwareUpdateProgressAsync("Calibration data packets sent. Proceeding...");
        }

        /// <summary>
        /// Builds one packet from the transposer's values for this sensor and type, sends it, waits
        /// for D230, then reports progress for this zero-based index out of 48. Cancellation is
        /// checked before any work, so a cancelled upload stops between packets.
        /// </summary>
        private async Task SendSensorDataAsync(int sensorIndex, string sensorType, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            LogFirmwareUpdateProgressAsync($"Getting data for sensor {sensorIndex}({sensorType})...");
            var sensorData = _calibrationDataTransposer.GetSensorData(sensorType, sensorIndex);
            var data = FirmwareUtilities.GetCalibrationDataPacket(sensorIndex, sensorType.ToUpperInvariant(), sensorData);

            LogFirmwareUpdateProgressAsync($"Sending data for sensor {sensorIndex}({sensorType})...");
            await SendFirmwareDataAsync(data);
            LogFirmwareUpdateProgressAsync("Data sent. Awaiting status code D230...");
            await AwaitStatusUpdateAsync("D230");
            LogFirmwareUpdateProgressAsync("D230 received. Proceeding...");
            BroadcastProgressUpdate(_firmwareUpdateStatus, sensorIndex, 48);
        }

        /// <summary>
        /// Waits for F130, then marks the stage Complete, which stores 100 and so clears the
        /// needs-repair state for this module.
        /// </summary>
        private async Task SendCalibrationFlashCommandAsync()
        {
            _firmwareUpdateStatus = FirmwareUpdateStatus.FlashingCalibration;
            BroadcastProgressUpdate(_firmwareUpdateStatus);

            var data = FirmwareUtilities.GetCalibrationFlashCommand();

            LogFirmwareUpdateProgressAsync("Sending calibration flash command...");
            await SendFirmwareDataAsync(data);
            LogFirmwareUpdateProgressAsync("Calibration flash command sent. Awaiting status code F130...");
            await AwaitStatusUpdateAsync("F130");
            LogFirmwareUpdateProgressAsync("Status code F130 received. Calibration update complete.");
            _firmwareUpdateStatus = FirmwareUpdateStatus.Complete;
            BroadcastProgressUpdate(_firmwareUpdateStatus);
        }

        /// <summary>
        /// Forces a fresh read of the version characteristic and compares names exactly. A mismatch
        /// throws a plain Exception that names both versions.
        /// </summary>
        private async Task ValidateFirmwareUpdateAsync(FirmwareUpdate firmwareUpdate)
        {
            var newFirmwareVersion = await GetCurrentFirmwareVersionAsync(true);

            if (newFirmwareVersion.Name != firmwareUpdate.LatestFirmwareVersion.Name) throw new Exception($"The firmware update for {_bravodexModule.Name} was not completed as expected. Expected version: {firmwareUpdate.LatestFirmwareVersion.Name}. Actual version: {newFirmwareVersion.Name}.");

            LogFirmwareUpdateProgressAsync($"Firmware successfully updated for {_bravodexModule.Name}. Installed firmware: {newFirmwareVersion.Name}.");
        }

        #endregion

        #region Status

        /// <summary>
        /// Without FirmwareUpdate feature access it returns UpToDate and changes nothing but
        /// _measurementInProgress. With access it stores the module, works out the status, and may
        /// show a dialog before returning the status.
        /// </summary>
        public async Task<ModuleFirmwareStatus> CheckModuleFirmwareStatusAsync(BravodexModule bravodexModule, bool measurementInProgress = false)
        {
            _measurementInProgress = measurementInProgress;

            // CancellationToken.None means the caller cannot cancel this check.
            bool hasFeatureAccess = await _userFeatureService.CheckUserFeatureAccessAsync(FeatureKey.FirmwareUpdate, CancellationToken.None);
            if (hasFeatureAccess)
            {
                _bravodexModule = bravodexModule;
                ModuleFirmwareStatus status = await GetModuleFirmwareStatusAsync(bravodexModule);

                await ShowFirmwareMessageAsync(status);

                return status;
            }
            return ModuleFirmwareStatus.UpToDate;
        }

        /// <summary>
        /// Any exception becomes Unknown, such as an empty version list, a repository failure or a
        /// null module. Repair is checked before update, so an unfinished install or a version
        /// shown as N/A is reported as NeedsRepair even when a newer version exists.
        /// </summary>
        public async Task<ModuleFirmwareStatus> GetModuleFirmwareStatusAsync(BravodexModule bravodexModule)
        {
            try
            {
                await InitializeAsync(bravodexModule);
                var currentFirmwareVersion = await GetCurrentFirmwareVersionAsync();
                var latestFirmwareVersion = await GetLatestFirmwareVersionAsync();
                _latestFirmwareVersionString = latestFirmwareVersion.Name;

                if (await GetModuleNeedsRepairingAsync(bravodexModule.ID, currentFirmwareVersion))
                {
                    return ModuleFirmwareStatus.NeedsRepair;
                }
                else if (currentFirmwareVersion != null && latestFirmwareVersion != null && Versions.IsGreaterThan(latestFirmwareVersion.Name, currentFirmwareVersion.Name))
                {
                    return ModuleFirmwareStatus.UpdateAvailable;
                }

                return ModuleFirmwareStatus.UpToDate;
            }
            catch
            {
                return ModuleFirmwareStatus.Unknown;
            }
        }

        /// <summary>
        /// Dialogs appear only while the Bluetooth device reports Connected, and a null service or
        /// device counts as not connected. Statuses other than UpdateAvailable and NeedsRepair show
        /// nothing.
        /// </summary>
        private async Task ShowFirmwareMessageAsync(ModuleFirmwareStatus status)
        {
            bool shouldShowDialog = _bluetoothService?.Device?.State is DeviceState.Connected;
            if (shouldShowDialog)
            {
                switch (status)
                {
                    case ModuleFirmwareStatus.UpdateAvailable:
                        await ShowUpdateFirmwareDialogAsync();
                        break;

                    case ModuleFirmwareStatus.NeedsRepair:
                        await ShowRepairModuleDialogAsync();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Confirming leads to the firmware update screen through
        /// RedirectToDeviceFirmwareUpdateAsync; cancelling does nothing here.
        /// </summary>
        private async Task ShowRepairModuleDialogAsync()
        {
            var title = Localisation.Firmware_Dialog_NeedsRepair_Title;
            var message = Localisation.Firmware_Dialog_NeedsRepair_Body;
            var buttonText = Localisation.Firmware_Dialog_NeedsRepair_PrimaryCTA;
            var cancelButtonText = Localisation.Common_Cancel;
            await _dialogService.ShowConfirmationCancelAsync(title, message, buttonText, cancelButtonText, confirmationAction: RedirectToDeviceFirmwareUpdateAsync);
        }

        /// <summary>
        /// NextTime always shows the dialog, NextWeek shows it only after the stored deferral date
        /// has passed, and any other preference shows it. The three actions are update now, defer
        /// to next time, and the one labelled ignore, which stores a seven-day deferral.
        /// </summary>
        private async Task ShowUpdateFirmwareDialogAsync()
        {
            bool shouldShow = false;

            switch (AppDeviceSettings.FirmwareUpdateDeferralPreference)
            {
                case UpdateDeferralPreference.NextTime:
                    shouldShow = true;
                    break;

                case UpdateDeferralPreference.NextWeek:
                    // Compared in local time, as SetDeferralPreference stores it.
                    DateTime deferredThrough = AppDeviceSettings.FirmwareUpdateDeferralDate;
                    if (DateTime.Now > deferredThrough)
                    {
                        shouldShow = true;
                    }
                    break;

                default:
                    shouldShow = true;
                    break;
            }

            if(shouldShow)
            {
                var title = Localisation.Firmware_Dialog_UpdateAvailable_Title;
                var message = string.Format(Localisation.Firmware_Dialog_UpdateAvailable_Message, _latestFirmwareVersionString);
                var buttonText = Localisation.Update_Firmware_UpdateAvailable_DialogNowText;
                var negativeButtonText = Localisation.Update_Firmware_UpdateAvailable_DialogNextTimeText;
                var negativeButton2Text = Localisation.Firmware_Dialog_UpdateAvailable_Ignore;
                await _dialogService.ShowOptionsAsync(title, message, (buttonText, UpdateNowAsync), actionTwo: (negativeButtonText, DeferUntilNextTimeAsync), actionThree: (negativeButton2Text, DeferUntilNextWeekAsync));
            }
        }

        /// <summary>
        /// Resets the preference to NextTime so the next check prompts again, then starts the
        /// redirect.
        /// </summary>
        private async Task UpdateNowAsync()
        {
            SetDeferralPreference(UpdateDeferralPreference.NextTime);
            await RedirectToDeviceFirmwareUpdateAsync();
        }

        private async Task DeferUntilNextTimeAsync()
        {
            await Task.FromResult(0);
            SetDeferralPreference(UpdateDeferralPreference.NextTime);
        }

        private async Task DeferUntilNextWeekAsync()
        {
            await Task.FromResult(0);
            SetDeferralPreference(UpdateDeferralPreference.NextWeek);
        }

        /// <summary>
        /// Only NextWeek writes a date, seven days from now in local time. Switching to NextTime
        /// leaves the old date stored, and ShowUpdateFirmwareDialogAsync does not read it for that
        /// preference.
        /// </summary>
        private void SetDeferralPreference(UpdateDeferralPreference updateDeferralPreference)
        {
            if (updateDeferralPreference == UpdateDeferralPreference.NextWeek)
            {
                AppDeviceSettings.FirmwareUpdateDeferralDate = DateTime.Now.AddDays(7);
            }

            AppDeviceSettings.FirmwareUpdateDeferralPreference = updateDeferralPreference;
        }

        /// <summary>
        /// Returns at once, and navigation happens later in CompleteFirmwareRedirectAsync. During a
        /// measurement it subscribes before publishing the cancel request, so a reply published
        /// straight away is still received.
        /// </summary>
        private Task RedirectToDeviceFirmwareUpdateAsync()
        {
            if (_measurementInProgress)
            {
                _measurementCancelledSubscriptionToken = _messengerService.Subscribe<MeasurementCancelledMessage>(CompleteFirmwareRedirectAsync);
                CancelOngoingMeasurement();
            }
            else
            {
                CompleteFirmwareRedirectAsync(null);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called directly or by the messenger. It drops the one-time subscription if there is one,
        /// waits 500 ms and navigates to the update screen with the current module. The message
        /// argument is never read, so null is accepted.
        /// </summary>
        private async void CompleteFirmwareRedirectAsync(MeasurementCancelledMessage measurementCancelledMessage)
        {
            if (_measurementCancelledSubscriptionToken != null)
            {
                _messengerService.Unsubscribe<MeasurementCancelledMessage>(_measurementCancelledSubscriptionToken);
                _measurementCancelledSubscriptionToken.Dispose();
                _measurementCancelledSubscriptionToken = null;
            }

            await Task.Delay(500);
            await _navigationService.Navigate<UpdateFirmwareViewModel, BravodexModule>(_bravodexModule);
        }

        /// <summary>
        /// Stores the latest version name as ignored for this module's ID.
        /// </summary>
        private async Task DismissFirmwareUpdateAsync()
        {
            await Task.FromResult(0);
            int moduleSerialNumber = _bravodexModule.ID;
            string latestFirmwareVersion = _latestFirmwareVersionString;
            AppDeviceSettings.SetFirmwareIgnoreVersion(moduleSerialNumber, latestFirmwareVersion);
        }

        /// <summary>
        /// Publishes a cancel request with this service as sender;
        /// RedirectToDeviceFirmwareUpdateAsync has already subscribed to
        /// MeasurementCancelledMessage before this runs.
        /// </summary>
        private void CancelOngoingMeasurement()
        {
            _messengerService.Publish<CancelMeasurementMessage>(new CancelMeasurementMessage(this));
        }

        /// <summary>
        /// True when the version reads N/A or the stored progress for the module is anything but
        /// 100; for example, 26 left by an update stopped during page transfer.
        /// </summary>
        public async Task<bool> GetModuleNeedsRepairingAsync(int moduleId, FirmwareVersion currentFirmwareVersion)
        {
            int moduleUpdateProgress = await GetModuleUpdateProgressAsync(moduleId);

            if (currentFirmwareVersion?.Name == "N/A" || moduleUpdateProgress != 100)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Falls back to the current module's ID when none is given, and reads the stored value
        /// synchronously.
        /// </summary>
        public async Task<int> GetModuleUpdateProgressAsync(int? moduleId = null)
        {
            await Task.FromResult(0);
            if (!moduleId.HasValue)
            {
                moduleId = _bravodexModule.ID;
            }
            return AppDeviceSettings.GetFirmwareUpdateProgress(moduleId.Value);
        }

        /// <summary>
        /// Posts the start of an attempt and returns its ID only when the response succeeded and
        /// its Status is 1. Otherwise it returns null, which turns the matching status update into
        /// a no-op. Null versions are sent as null names.
        /// </summary>
        private async Task<int?> RecordNewUpdateAttemptAsync(int moduleId, int userId, int calId, FirmwareVersion newFirmwareVersion, FirmwareVersion currentFirmwareVersion, string appVersion, string osVersion, string platform, string deviceModel, CancellationToken token)
        {
            var request = new PostStartModuleUpdateAttemptRequest()
            {
                ModuleId = moduleId,
                UserId = userId,
                CalId = calId,
                FwVerNew = newFirmwareVersion?.Name,
                FwVer = currentFirmwareVersion?.Name,
                AppVer = appVersion,
                OsVer = osVersion,
                Platform = platform,
                DeviceModel = deviceModel,
            };

            var response = await _apiService.MakeRequestAsync<PostStartModuleUpdateAttemptRequest, ModuleUpdateAttemptModel>(request, token);
            if (response?.Success == true && response != null)
            {
                if (response.Data?.Status == 1)
                {
                    // This local shares the field's name but is a separate variable; the caller
                    // assigns the returned value to the field.
                    var _moduleUpdateAttemptId = response.Data.Result.ID;
                    LogFirmwareUpdateProgressAsync($"Update attempt logged in internal analytics. ModuleUpdateAttemptId = {_moduleUpdateAttemptId}");
                    return _moduleUpdateAttemptId;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the outcome as 1 or 0 for a recorded attempt, and a null ID sends nothing. A
        /// response without Success only skips the log line.
        /// </summary>
        private async Task RecordUpdateAttemptStatusAsync(int? moduleUpdateAttemptId, bool successful, CancellationToken token)
        {
            if(moduleUpdateAttemptId.HasValue)
            {
                var request = new UpdateModuleUpdateAttemptSuccessRequest()
                {
                    Id = moduleUpdateAttemptId.Value,
                    Success = successful ? 1 : 0,
                };

                var response = await _apiService.MakeRequestAsync<UpdateModuleUpdateAttemptSuccessRequest, ModuleUpdateAttemptModel>(request, token); ;
                if (response?.Success ?? false)
                {
                    LogFirmwareUpdateProgressAsync($"Update attempt success updated in internal analytics. ModuleUpdateAttemptId = {moduleUpdateAttemptId}, Status = {successful}");
                }
            }
        }

        #endregion
    }
}
