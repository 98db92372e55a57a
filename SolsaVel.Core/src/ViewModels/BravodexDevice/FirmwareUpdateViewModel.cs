/*
 * Runs a Bluetooth module's firmware and calibration update as a state machine on a modal screen.
 * Update dispatches one step for the current State on a background task. Most steps set the next
 * State and call Update again. A few states instead wait for Bluetooth, connectivity or button
 * events to move on. The normal path is Connecting, Connected, then after a tap EnforcedDelay,
 * PluggedInCheck, RSSISignalCheck, PhoneBatteryCheck, FetchCalibration and ValidateAndRecover. It
 * then continues through UpdateFirmware, a disconnect and reconnect, ValidateUpdate,
 * UpdateCalibration and Done. Progress is stored per module ID in AppDeviceSettings, so a later
 * visit can resume with a full recovery or a calibration-only recovery.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Networking;
using SolsaVel.Core.Api;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Api.Requests;
using SolsaVel.Core.Bluetooth;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Repositories.Interfaces;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Exceptions;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.ViewModels.BravodexDevice;

/// <summary>
/// Holds all flow state in instance fields. Steps run on thread-pool tasks started by Update, and
/// Bluetooth event handlers also change State, so several of the flags below are read and written
/// from both sides.
/// </summary>
public class FirmwareUpdateViewModel : BaseViewModel<BravodexModule>
{
    private readonly IAccountService _accountService;
    private readonly IScreenDimService _screenDimService;
    private readonly IBackgroundDisconnectService _backgroundDisconnectService;
    private readonly IDialogService _dialogService;
    private readonly IDeviceInfoService _deviceInfoService;
    private readonly IAppVersionService _appVersionService;
    private readonly IBluetoothService _bluetoothService;
    private readonly IBluetoothBatteryService _bluetoothBatteryService;
    private readonly IBluetoothKeepAliveService _bluetoothKeepAliveService;
    private readonly IBluetoothFirmwareStatusService _bluetoothFirmwareStatusService;
    private readonly IBluetoothFirmwareUpdateService _bluetoothFirmwareUpdateService;
    private readonly IBluetoothRSSIService _bluetoothRSSIService;
    private readonly ICalibrationRepository _calibrationRepository;
    private readonly IMvxMessenger _messengerService;
    private readonly IConnectivityService _connectivityService;
    private readonly IApiService _apiService;
    
    /// <summary>
    /// Compared against the module's reported battery Voltage as a sign of external power. A
    /// missing reading counts as 0, so it fails. For example, 4.2 fails and closes the screen,
    /// while 4.4 passes.
    /// </summary>
    private const double PluggedInLevel = 4.4;
    /// <summary>
    /// Compared with the phone's integer battery percentage. 29 stops the update, and 30 lets it
    /// continue.
    /// </summary>
    private const double RequiredPhoneBatteryPercent = 30;
    // RSSI at or above this value means the sensor is in range, and less than this value is out of range
    private const double MinRssiNeeded = -55;
    /// <summary>
    /// Maximum number of RSSI reads. The first reading at or above MinRssiNeeded ends the loop
    /// early. For example, readings of -60, -58 and -54 pass on the third read.
    /// </summary>
    private const int RSSIAttempts = 5;
    
    /// <summary>
    /// Server ID of the attempt record created by RecordNewUpdateAttemptAsync. The calibration step
    /// replaces it with its own record. It stays null when the server did not confirm the attempt,
    /// and then RecordUpdateAttemptStatusAsync sends nothing.
    /// </summary>
    private int? _moduleUpdateAttemptId = null;
    /// <summary>
    /// Set just before each device command so that failure analytics report the last stage reached,
    /// not the stage where the exception was noticed.
    /// </summary>
    private FirmwareUpdateStatus _firmwareUpdateStatus = FirmwareUpdateStatus.Pending;
    
    /// <summary>
    /// Latched by OnBluetoothError so that repeated errors from one incident produce a single
    /// dialog and a single move to Failed. Only the retry branch of OnPrimaryCTACommand clears it.
    /// </summary>
    private bool _hasFailed;
    /// <summary>
    /// Keeps ViewAppeared from hooking events and starting the flow more than once. HookupEvents
    /// resets it to false, and ViewAppeared sets it back to true right after.
    /// </summary>
    private bool _hasShown;
    /// <summary>
    /// Set by OnFail so that the next successful connect skips the Connected state and goes
    /// straight to EnforcedDelay, restarting the pre-checks without another tap.
    /// </summary>
    private bool _hasFirmwareFailedNeedingReboot = false;
    /// <summary>
    /// Lets Close show the failed-update warning once per failure. The second close attempt goes
    /// through.
    /// </summary>
    private bool _hasShownRecoveryDialog = false;
    /// <summary>
    /// When true, Close skips its warning dialogs, Update stops dispatching, and
    /// ConnectionCancelled errors show no dialog. It is set when the view disappears, when a
    /// pre-check aborts, and on an unexpected cancellation.
    /// </summary>
    private bool _supressClosingHijacking = false;
    /// <summary>
    /// True from ValidateAndRecover onward, while the module is being changed. While it is true and
    /// _hasFinished is false, Close shows a dialog instead of closing. Any exception caught in
    /// Update clears it.
    /// </summary>
    private bool _hasStarted = false;
    private bool _hasFinished = false;

    /// <summary>
    /// Filled by FetchLatestCalibration, which guarantees SensorData is non-null. It is read later
    /// by UpdateCalibration.
    /// </summary>
    private Services.Models.Firmware.Calibration _latestCalibration;
    /// <summary>
    /// Taken from the Bluetooth service on every connect, not from the navigation parameter. It
    /// supplies the serial number, MAC address and ID used for the calibration lookup, the attempt
    /// records and the stored progress.
    /// </summary>
    private BravodexModule _bravodexModule;

    private bool _isRecovering = false;
    /// <summary>
    /// True when stored progress is not 100, when the module reports invalid firmware, or after a
    /// failure. It selects the recovery analytics events and button title, skips the version
    /// checks, and makes Close warn once.
    /// </summary>
    public bool IsRecovering
    {
        get => _isRecovering;
        set => SetProperty(ref _isRecovering, value);
    }
    
    private bool _calibrationOnly = false;
    /// <summary>
    /// When true, ValidateAndRecover skips the firmware transfer and goes straight to
    /// UpdateCalibration.
    /// </summary>
    public bool CalibrationOnly
    {
        get => _calibrationOnly;
        set => SetProperty(ref _calibrationOnly, value);
    }

    /// <summary>
    /// Replaced at the start of each step and passed to that step's device and API calls.
    /// OnBluetoothError and ViewDisappearing cancel whichever source is current.
    /// </summary>
    private CancellationTokenSource _cancellationSource;
    /// <summary>
    /// One source per Update call. Each new Update cancels the previous one, so a stale dispatched
    /// step exits before it runs.
    /// </summary>
    private CancellationTokenSource _updateCancellationSource;

    /// <summary>
    /// Declaration order does not match run order: EnforcedDelay runs before PluggedInCheck.
    /// NoDataConnection, WaitingForDisconnect and None have no handler in Update and only wait for
    /// events.
    /// </summary>
    public enum FirmwareUpdateState
    {
        None,
        Connecting,
        Connected,
        PluggedInCheck,
        PhoneBatteryCheck,
        RSSISignalCheck,
        EnforcedDelay,
        FetchCalibration,
        NoDataConnection,
        ValidateAndRecover,
        UpdateFirmware,
        WaitingForDisconnect,
        WaitingForReconnect,
        ValidateUpdate,
        UpdateCalibration,
        Failed,
        Done
    }

    #region UI Bindings

    private FirmwareUpdateState _state = FirmwareUpdateState.None;
    public FirmwareUpdateState State
    {
        get => _state;
        set
        {
            // PrimaryCTAEnabled is computed from State, so every state change re-raises it and the
            // command's CanExecute to keep the button in step.
            SetProperty(ref _state, value);
            
            RaisePropertyChanged(() => PrimaryCTAEnabled);
            UpdateFirmwareCommand?.RaiseCanExecuteChanged();
        }
    }
    
    private string _primaryCTATitle = Strings.Localisation.Update_Firmware_ButtonText;
    public string PrimaryCTATitle
    {
        get => _primaryCTATitle;
        set => SetProperty(ref _primaryCTATitle, value);
    }
    
    /// <summary>
    /// True only in the three states that OnPrimaryCTACommand acts on: Connected, Failed and Done.
    /// </summary>
    public bool PrimaryCTAEnabled
    {
        get
        {
            // Reading this getter in Connected, whether from the binding or from the command's
            // CanExecute, is what clears SetupInProgress.
            switch (State)
            {
                case FirmwareUpdateState.Connected:
                    SetupInProgress = false; // Hides connection step, allows Update CTA switch
                    return true;
                case FirmwareUpdateState.Failed:
                case FirmwareUpdateState.Done:
                    return true;
                default:
                    return false;
            }
        }
    }
    
    private string _name;
    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    /// <summary>
    /// Falls back to the unknown-version string before the first connect has set _bravodexModule.
    /// </summary>
    private string ModuleName => _bravodexModule?.Name ?? Strings.Localisation.Firmware_Version_Unknown;
    
    private bool _setupInProgress;

    public bool SetupInProgress
    {
        get => _setupInProgress;
        set => SetProperty(ref _setupInProgress, value);
    }
    
    private FirmwareVersion _currentFirmwareVersion;
    public FirmwareVersion CurrentFirmwareVersion
    {
        get => _currentFirmwareVersion;
        set => SetProperty(ref _currentFirmwareVersion, value);
    }

    /// <summary>
    /// Uses FirmwareVersion.Unknown when the status has not been fetched, so logs and analytics
    /// always get a name.
    /// </summary>
    private string CurrentFirmwareName => (CurrentFirmwareVersion ?? FirmwareVersion.Unknown).Name;

    private FirmwareVersion _latestFirmwareVersion;
    public FirmwareVersion LatestFirmwareVersion
    {
        get => _latestFirmwareVersion;
        set => SetProperty(ref _latestFirmwareVersion, value);
    }
    
    private string LatestFirmwareName => (LatestFirmwareVersion ?? FirmwareVersion.Unknown).Name;
    
    private int _progress;
    public int Progress
    {
        get => _progress;
        set => SetProperty(ref _progress, value);
    }

    private IMvxAsyncCommand _updateFirmwareCommand;
    /// <summary>
    /// Created on first access. Its CanExecute reads PrimaryCTAEnabled, which the State setter
    /// refreshes.
    /// </summary>
    public IMvxAsyncCommand UpdateFirmwareCommand => _updateFirmwareCommand ??= new MvxAsyncCommand(OnPrimaryCTACommand, () => PrimaryCTAEnabled);
    #endregion
    
    public FirmwareUpdateViewModel(IAccountService accountService,
        IScreenDimService screenDimService,
        IDialogService dialogService,
        IDeviceInfoService deviceInfoService,
        IBackgroundDisconnectService backgroundDisconnectService,
        IAppVersionService appVersionService,
        IBluetoothService bluetoothService,
        IBluetoothBatteryService bluetoothBatteryService,
        IBluetoothKeepAliveService bluetoothKeepAliveService,
        IBluetoothRSSIService bluetoothRSSIService,
        IBluetoothFirmwareStatusService bluetoothFirmwareStatusService,
        IBluetoothFirmwareUpdateService bluetoothFirmwareUpdateService,
        ICalibrationRepository calibrationRepository,
        IConnectivityService connectivityService,
        IApiService apiService,
        IMvxMessenger messengerService,
        IMvxNavigationService navigationService)
        : base(navigationService)
    {
        _accountService = accountService;
        _screenDimService = screenDimService;
        _backgroundDisconnectService = backgroundDisconnectService;
        _dialogService = dialogService;
        _deviceInfoService = deviceInfoService;
        _appVersionService = appVersionService;
        _bluetoothService = bluetoothService;
        _bluetoothBatteryService = bluetoothBatteryService;
        _bluetoothKeepAliveService = bluetoothKeepAliveService;
        _bluetoothRSSIService = bluetoothRSSIService;
        _bluetoothFirmwareUpdateService = bluetoothFirmwareUpdateService;
        _bluetoothFirmwareStatusService = bluetoothFirmwareStatusService;
        _calibrationRepository = calibrationRepository;
        _connectivityService = connectivityService;
        _apiService = apiService;
        _messengerService = messengerService;
    }
    
    /// <summary>
    /// Sets the starting state but does not connect. The first Update call is made from
    /// ViewAppeared. The background disconnect service stays disabled until ViewDestroy enables it
    /// again.
    /// </summary>
    public override async Task Initialize()
    {
        await base.Initialize();
        
        SetupInProgress = true;
        State = FirmwareUpdateState.Connecting;
        _firmwareUpdateStatus = FirmwareUpdateStatus.Pending;
        _backgroundDisconnectService.Disable();
    }
    
    /// <summary>
    /// With no module, closing is suppressed so that Close skips its warning dialogs. Otherwise the
    /// stored progress for the module's ID sets the recovery flags and the button title.
    /// </summary>
    public override void Prepare(BravodexModule parameter)
    {
        base.Prepare(parameter);

        if (parameter == null)
        {
            // We're really in bad shape here without this module
            _supressClosingHijacking = true;
            Logger.Singleton.Error(nameof(FirmwareUpdateViewModel), $"Null module passed to the Firmware Update flow. Closing.");
            Task.Run(Close); // shut it down on a new thread so this one can unravel in its own time
        }
        else ParseRecoveryState();
    }

    public override void ViewDestroy(bool viewFinishing = true)
    {
        base.ViewDestroy(viewFinishing);
        
        // So.. this can occasionally hang forever when it's trying to tell the phone to stop trusting the BLE sensor
        // so if this View is dying, see if we can kill any BT processes it might be using
        if (viewFinishing)
        {
            Task.Run(() => RestoreNoisyProcesses(CancellationToken.None));
            
            // Reverses the Disable call made in Initialize, and also resumes any BLE services
            // paused during the update.
            _backgroundDisconnectService.Enable();
            ResumeBackgroundBLEServices();
        }
    }
    
    /// <summary>
    /// Sets suppression first, so that any Update call or Close after this point stops or closes
    /// without dialogs. Only a real close tears down handlers, cancels the current step and cancels
    /// the Bluetooth operation.
    /// </summary>
    public override async void ViewDisappearing()
    {
        base.ViewDisappearing();
        
        _supressClosingHijacking = true;

        //  If user clicks outside of modal or on any close button
        if (IsClosing)
        {
            UnhookEvents();
            State = FirmwareUpdateState.None;
            _cancellationSource?.Cancel();

            await _bluetoothService.Cancel();
            
            // NOTE: Disconnecting can hang for a while and we've had issues in the past with the phone not trusting modules
            // on this single BTManager..
            // The way around it seems to be to cut our losses and just leave the BT connection open, we'll be able to use the BLE sensor again
            // on the next run of the app.
        }
    }

    /// <summary>
    /// Events are hooked before Update starts the connect, so the OnConnected or OnError raised by
    /// ConnectToDevice is not missed.
    /// </summary>
    public override void ViewAppeared()
    {
        base.ViewAppeared();
        if (!_hasShown)
        {
            HookupEvents();
            _hasShown = true;
            
            Update();
        }
    }

    /// <summary>
    /// Re-enables the screen dimming that HookupEvents turned off for the length of the update.
    /// </summary>
    private void UnhookEvents()
    {
        _screenDimService.Enable();
        _bluetoothService.OnConnected -= OnBluetoothDeviceConnected;
        _bluetoothService.OnError -= OnBluetoothError;
        _connectivityService.OnConnectivityChanged -= OnConnectivityChanged;
        _bluetoothFirmwareUpdateService.OnProgressUpdated -= OnNotifyProgressUpdated;
    }

    /// <summary>
    /// Unhooks first so handlers are never attached twice. Removing a handler that is not attached
    /// has no effect. It also clears _hasShown and the close suppression for a fresh run.
    /// </summary>
    private void HookupEvents()
    {
        UnhookEvents();

        _hasShown = false;
        _supressClosingHijacking = false;
        
        _screenDimService.Disable();
        _bluetoothService.OnConnected += OnBluetoothDeviceConnected;
        _bluetoothService.OnError += OnBluetoothError;
        _connectivityService.OnConnectivityChanged += OnConnectivityChanged;
        _bluetoothFirmwareUpdateService.OnProgressUpdated += OnNotifyProgressUpdated;
    }
    
    /// <summary>
    /// Each guard returns without calling base.Close. For example, if the user closes mid-transfer,
    /// a dialog appears and the screen stays open. After a failure, the first close shows the
    /// recovery warning and the second close goes through.
    /// </summary>
    protected override async Task Close()
    {
        if (!_supressClosingHijacking)
        {
            if (_hasStarted && !_hasFinished)
            {
                await _dialogService.ShowOkAsync(
                    Strings.Localisation.Update_Firmware_Close_InProgress_Dialog_Title,
                    Strings.Localisation.Update_Firmware_Close_InProgress_Dialog_Body);
                return;
            }
            
            if (IsRecovering && !_hasShownRecoveryDialog)
            {
                await _dialogService.ShowOkAsync(
                    Strings.Localisation.Update_Firmware_Close_Failed_Dialog_Title,
                    string.Format(Strings.Localisation.Update_Firmware_Close_Failed_Dialog_Body, PrimaryCTATitle));
                _hasShownRecoveryDialog = true;
                return;
            }
        }
        
        await base.Close();
    }

    /// <summary>
    /// A stored 100 means the last run completed, so the flow is a normal update. Any value at or
    /// above FirmwareSuccessProgressCutoff means the firmware is in place and only calibration
    /// needs recovering. Lower values mean a full firmware recovery.
    /// </summary>
    private void ParseRecoveryState()
    {
        int progress = AppDeviceSettings.GetFirmwareUpdateProgress(Parameter.ID);

        IsRecovering = (progress != 100);
        CalibrationOnly = (IsRecovering && progress >= BluetoothFirmwareUpdateService.FirmwareSuccessProgressCutoff);
        PrimaryCTATitle =
            IsRecovering ? Strings.Localisation.Update_Firmware_RecoverButtonText : Strings.Localisation.Update_Firmware_ButtonText;
    }
    
    private void Update()
    {
        // Guards against starting a new step after the view has gone or while it is closing.
        if (_supressClosingHijacking || IsClosing)
            return;
        
        LogFirmwareUpdateProgressAsync($"Update::{State}");

        // Cancels the previously dispatched step before replacing the source. Only the step
        // started last stays live.
        _updateCancellationSource?.Cancel();
        _updateCancellationSource = new CancellationTokenSource();
        var updateToken = _updateCancellationSource.Token;
        // The token is also passed to Task.Run, so a step cancelled before the task starts never
        // runs.
        var task = Task.Run(async () =>
        {
            try
            {
                // Yield so Update returns to its caller before the step runs. The step then stops
                // if its own update source was cancelled in the meantime, for example by
                // OnBluetoothError or a later Update call.
                await Task.Yield();
                if (updateToken.IsCancellationRequested) return;
                
                UpdateFirmwareCommand?.RaiseCanExecuteChanged();
                
                switch (State)
                {
                    // Both states only start the connection. The outcome returns through
                    // OnBluetoothDeviceConnected or OnBluetoothError rather than through a state
                    // change here.
                    case FirmwareUpdateState.Connecting:
                    case FirmwareUpdateState.WaitingForReconnect:
                        await ConnectToDevice(State == FirmwareUpdateState.WaitingForReconnect);
                        break;
                    case FirmwareUpdateState.Connected:
                        await FetchFirmwareStatus();
                        break;
                    case FirmwareUpdateState.EnforcedDelay:
                        await EnforcedDelay();
                        break;
                    case FirmwareUpdateState.PluggedInCheck:
                        await CheckPluggedInStatus();
                        break;
                    case FirmwareUpdateState.RSSISignalCheck:
                        await CheckRSSIDSignalStrength();
                        break;
                    case FirmwareUpdateState.PhoneBatteryCheck:
                        await CheckPhoneBatteryStatus();
                        break;

                    case FirmwareUpdateState.FetchCalibration:
                        await FetchLatestCalibration();
                        break;

                    case FirmwareUpdateState.ValidateAndRecover:
                        await ValidateAndRecover();
                        break;

                    case FirmwareUpdateState.UpdateFirmware:
                        await UpdateFirmwareAsync();
                        break;

                    case FirmwareUpdateState.ValidateUpdate:
                        await ValidateUpdate();
                        break;

                    case FirmwareUpdateState.UpdateCalibration:
                        await UpdateCalibration();
                        break;

                    case FirmwareUpdateState.Done:
                        await OnDone();
                        break;

                    case FirmwareUpdateState.Failed:
                        await OnFail();
                        break;
                }
            }
            catch (FirmwareUpdateException exception)
            {
                _hasStarted = false;
                
                Logger.Singleton.Error(nameof(FirmwareUpdateViewModel), $"{exception.GetType()} during firmware update process while in stage {State}");
                Logger.Singleton.LogException(exception);
                
                State = FirmwareUpdateState.Failed;
                ParseRecoveryState();
                
                await TrackFailedUpdateStatusAsync();
                await OnFail();
            }
            catch (OperationCanceledException)
            {

                if (State != FirmwareUpdateState.WaitingForDisconnect && State != FirmwareUpdateState.WaitingForReconnect)
                {
                    _hasStarted = false;
                    _supressClosingHijacking = true;

                    Logger.Singleton.Warn(nameof(FirmwareUpdateViewModel), $"Firmware Update cancellation event during stage {State}");
                }
            }
            catch (Exception exception)
            {
                var failedState = State;
                _hasStarted = false;
                
                Logger.Singleton.Error(nameof(FirmwareUpdateViewModel), $"Unexpected error during firmware update process while in stage {State}");
                Logger.Singleton.LogException(exception);
                
                State = FirmwareUpdateState.Failed;
                ParseRecoveryState();
                
                await TrackFailedUpdateStatusAsync();
                await OnFail();
            }
        }, _updateCancellationSource.Token);
    }
    
    /// <summary>
    /// Below 50 the failure is reported as a firmware failure, otherwise as a calibration failure.
    /// For example, 30 gives FirmwareUpdateFailedEvent and 70 gives CalibrationUpdateFailedEvent.
    /// Exceptions are swallowed so that OnFail still runs afterward.
    /// </summary>
    private async Task TrackFailedUpdateStatusAsync()
    {
        try
        {
            if (Progress < 50)
            {
                AnalyticsService.Track(
                    IsRecovering ? AnalyticsConstants.SystemEvents.FirmwareRecoveryFailedEvent : AnalyticsConstants.SystemEvents.FirmwareUpdateFailedEvent,
                    (AnalyticsConstants.Properties.PreviousFirmwareVersionNumberProperty, CurrentFirmwareName),
                    (AnalyticsConstants.Properties.NewFirmwareVersionNumberProperty, LatestFirmwareName),
                    (AnalyticsConstants.Properties.ProgressProperty, Progress),
                    (AnalyticsConstants.Properties.StatusProperty, _firmwareUpdateStatus.ToString()));
            }
            else
            {
                AnalyticsService.Track(
                    IsRecovering ? AnalyticsConstants.SystemEvents.CalibrationRecoveryFailedEvent : AnalyticsConstants.SystemEvents.CalibrationUpdateFailedEvent,
                    (AnalyticsConstants.Properties.ProgressProperty, Progress),
                    (AnalyticsConstants.Properties.StatusProperty, _firmwareUpdateStatus.ToString()));
            }
            
            // We've given up by this point
            await RecordUpdateAttemptStatusAsync(_moduleUpdateAttemptId, successful: false, _cancellationSource.Token);
        }
        catch {} // noexcept
    }
    
    /// <summary>
    /// When reconnecting after the module reboots, both timeouts are doubled. For example, a
    /// 10-second scan timeout becomes 20 seconds. AllowReconnect is set only in this case.
    /// </summary>
    private Task ConnectToDevice(bool reconnecting)
    {
        var connectionSettings = new BLEConnectionSettings();

        if (reconnecting)
        {
            connectionSettings.ScanTimeoutSeconds *= 2;
            connectionSettings.ConnectionTimeoutSeconds *= 2;

            connectionSettings.AllowReconnect = !_deviceInfoService.IsAndroid(); // iOS + Android Shape-shifter
        }

        return _bluetoothService.Connect(connectionSettings);
    }
    
    /// <summary>
    /// Runs in Connected and leaves State unchanged, so the flow waits for the user's tap. A
    /// missing or invalid current version forces recovery mode and resets the shown progress.
    /// Because IsRecovering was just set, the title becomes the recover text.
    /// </summary>
    private async Task FetchFirmwareStatus()
    {
        _cancellationSource = new CancellationTokenSource();
        
        await _bluetoothFirmwareStatusService.CheckModuleFirmwareStatusAsync(_cancellationSource.Token);
        CurrentFirmwareVersion = _bluetoothFirmwareStatusService.CurrentVersion;
        LatestFirmwareVersion = _bluetoothFirmwareStatusService.LatestVersion;
        
        if (CurrentFirmwareVersion?.IsValid != true)
        {
            IsRecovering = true;
            Progress = 0;
            PrimaryCTATitle =
                IsRecovering ? Strings.Localisation.Update_Firmware_RecoverButtonText : Strings.Localisation.Update_Firmware_ButtonText;
        }
    }
    
    /// <summary>
    /// Stops at the first in-range reading. If all five reads are out of range, the screen closes
    /// after a dialog instead of moving to Failed, since nothing on the module has changed yet.
    /// </summary>
    private async Task CheckRSSIDSignalStrength()
    {
        _cancellationSource = new CancellationTokenSource();

        bool inRange = false;

        for (int i = 0; i < RSSIAttempts; i++)
        {
            Logger.Singleton.Info(nameof(FirmwareUpdateViewModel), $"RSSI request {i+1} of {RSSIAttempts}");
            int rssi = await _bluetoothRSSIService.GetCurrentRSSI(_cancellationSource.Token);
            Logger.Singleton.Info(nameof(FirmwareUpdateViewModel), $"RSSI value of {rssi}");

            if (rssi >= MinRssiNeeded)
            {
                Logger.Singleton.Info(nameof(FirmwareUpdateViewModel), $"RSSI of {rssi} in range, from {i+1} queries");
                inRange = true;
                break;
            }
        }

        if (!inRange)
        {
            Logger.Singleton.Warn(nameof(FirmwareUpdateViewModel), $"RSSI strength is below {MinRssiNeeded} so cancelling firmware update.");
            
            // Set before the dialog and Close so that Close skips its own warnings and Update
            // stops dispatching.
            _supressClosingHijacking = true;
            await _dialogService.ShowOkAsync(
                Strings.Localisation.Update_Firmware_Low_Signal_Dialog_Title,
                Strings.Localisation.Update_Firmware_Low_Signal_Dialog_Body
            );
            await Close();
            return;
        }

        Logger.Singleton.Info(nameof(FirmwareUpdateViewModel), $"RSSI greater than {MinRssiNeeded} - continuing...");
        State = FirmwareUpdateState.PhoneBatteryCheck;
        Update();
    }

    /// <summary>
    /// A null battery reading counts as 0 volts and fails the check. On success the flow moves on
    /// to the RSSI check.
    /// </summary>
    private async Task CheckPluggedInStatus()
    {
        _cancellationSource = new CancellationTokenSource();
        
        double battery = (await _bluetoothBatteryService.GetCurrentBatteryLevelAsync(_cancellationSource.Token))?.Voltage ?? 0;
        Logger.Singleton.Info(nameof(FirmwareUpdateViewModel), $"Current Module battery level is {battery}");
        
        // Ensure there's external power
        if (battery < PluggedInLevel)
        {
            Logger.Singleton.Warn(nameof(FirmwareUpdateViewModel), $"Module not plugged in, it does not have battery of at least {PluggedInLevel}.");
            
            _supressClosingHijacking = true;
            await _dialogService.ShowOkAsync(
                Strings.Localisation.Update_Firmware_Not_Plugged_In_Dialog_Title,
                Strings.Localisation.Update_Firmware_Not_Plugged_In_Dialog_Body
                );
            await Close();
            return;
        }

        State = FirmwareUpdateState.RSSISignalCheck;
        Update();
    }

    /// <summary>
    /// A pass moves on to fetching calibration. A fail closes with a dialog, the same way as the
    /// other pre-checks.
    /// </summary>
    private async Task CheckPhoneBatteryStatus()
    {
        int battery = _deviceInfoService.CurrentBatteryPercentage();

        Logger.Singleton.Info(nameof(FirmwareUpdateViewModel), $"Phone Battery {battery}");

        if (battery < RequiredPhoneBatteryPercent)
        {
            Logger.Singleton.Warn(nameof(FirmwareUpdateViewModel), $"Phone Battery is below {RequiredPhoneBatteryPercent} so cancelling firmware update.");
            
            _supressClosingHijacking = true;
            await _dialogService.ShowOkAsync(
                Strings.Localisation.Update_Firmware_Low_Phone_Battery_Dialog_Title,
                string.Format(Strings.Localisation.Update_Firmware_Low_Phone_Battery_Dialog_Body, 0.3));
            
            await Close();
            return;
        }
        
        State = FirmwareUpdateState.FetchCalibration;
        Update();
    }

    // The module needs a 5 second (or longer) wait after connect before 
    // doing anything with the firmware update... but this is technically a server and device version dependent up to 6 (or 10 seconds maybe?)
    // Keeps failing so lets just wait 5 seconds before showing PluggedIn state
    private async Task EnforcedDelay()
    {
        // A cancel during the wait throws OperationCanceledException, which Update handles. The
        // check below covers a cancel that arrives just after the delay ends.
        _cancellationSource = new CancellationTokenSource();

        await Task.Delay(TimeSpan.FromSeconds(5), _cancellationSource.Token);

        if (_cancellationSource?.IsCancellationRequested ?? false)
            return;
        
        State = FirmwareUpdateState.PluggedInCheck;
        Update();
    }

    /// <summary>
    /// Without internet the flow parks in NoDataConnection, and OnConnectivityChanged brings it
    /// back here. A null calibration or null SensorData throws, which ends this step in one of
    /// Update's catch blocks.
    /// </summary>
    private async Task FetchLatestCalibration()
    {
        if (!_connectivityService.IsConnected())
        {
            State = FirmwareUpdateState.NoDataConnection;
            Update();
            return;
        }
        
        string serialNumber = _bravodexModule.SerialNumber;
        string macAddress = _bravodexModule.MacAddress;

        LogFirmwareUpdateProgressAsync($"Fetching latest calibration for {ModuleName} (Serial Number: {serialNumber}, Mac Address: {macAddress})...");
        
        _cancellationSource = new CancellationTokenSource();
        _latestCalibration = await _calibrationRepository.GetCalibrationAsync(serialNumber, macAddress, _cancellationSource.Token);
        
        if (_latestCalibration == null || _latestCalibration.SensorData == null)
            throw new FetchCalibrationException();
        
        LogFirmwareUpdateProgressAsync("Retrieved latest calibration for " + ModuleName + ".");
        State = FirmwareUpdateState.ValidateAndRecover;
        Update();
    }

    /// <summary>
    /// From here on the module is being changed, so Close refuses to close until the run finishes
    /// or fails. Version checks apply only to a normal update with a valid current version.
    /// Background BLE services are paused before the transfer begins.
    /// </summary>
    private async Task ValidateAndRecover()
    {
        _hasStarted = true;
        _cancellationSource = new CancellationTokenSource();
        await _bluetoothFirmwareUpdateService.RecoverFromBootloaderAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();
        
        if (!IsRecovering && CurrentFirmwareVersion?.IsValid == true) 
            ValidateVersionCompatibility();
        
        StopBackgroundBLEServices();
        State = CalibrationOnly ? FirmwareUpdateState.UpdateCalibration : FirmwareUpdateState.UpdateFirmware;
        Update();
    }

    /// <summary>
    /// Sends the device commands in a fixed order: unlock, reboot to bootloader, erase, transfer,
    /// reboot, update. After each await, a cancel check stops the sequence. The method ends in
    /// WaitingForDisconnect without calling Update, because the module's disconnect and reconnect
    /// events drive the next step.
    /// </summary>
    private async Task UpdateFirmwareAsync()
    {
        // aka waitTimeMs
        int extraDelay = 250;

        _cancellationSource = new CancellationTokenSource();
        
        AnalyticsService.Track(
            IsRecovering ? AnalyticsConstants.SystemEvents.FirmwareRecoveryStartedEvent : AnalyticsConstants.SystemEvents.FirmwareUpdateStartedEvent,
            (AnalyticsConstants.Properties.VersionProperty, LatestFirmwareName),
            (AnalyticsConstants.Properties.PreviousFirmwareVersionNumberProperty, CurrentFirmwareName),
            (AnalyticsConstants.Properties.NewFirmwareVersionNumberProperty, LatestFirmwareName));

        // Records the attempt with the old and new versions. The app version gets a suffix. A null
        // result means no status will be sent for this attempt.
        _moduleUpdateAttemptId = await RecordNewUpdateAttemptAsync(
            _bravodexModule.ID,
            _accountService.CurrentUser.ID,
            0, // Cal ID deather than 0 or null for Firmware
            LatestFirmwareVersion,
            CurrentFirmwareVersion,
            _appVersionService.GetVersionString() + " (Refactor)",
            _deviceInfoService.OSVersion,
            _deviceInfoService.Platform,
            _deviceInfoService.Model,
            _cancellationSource.Token);
        
        _cancellationSource.Token.ThrowIfCancellationRequested();

        // Listening starts before any command is sent.
        await _bluetoothFirmwareUpdateService.StartListeningForFirmwareStatusUpdatesAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();

        LogFirmwareUpdateProgressAsync("Firmware update started for " + ModuleName);

        _firmwareUpdateStatus = FirmwareUpdateStatus.Unlocking;
        await _bluetoothFirmwareUpdateService.UnlockFirmwareUpdateProcessAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();

        _firmwareUpdateStatus = FirmwareUpdateStatus.RebootingToBootloader;
        await _bluetoothFirmwareUpdateService.RebootModuleToBootloaderAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();

        _firmwareUpdateStatus = FirmwareUpdateStatus.ErasingFlash;
        await _bluetoothFirmwareUpdateService.EraseFlashAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();

        _firmwareUpdateStatus = FirmwareUpdateStatus.DownloadingFirmwareImage;
        
        // Flushes logs before the transfer so that little is left to write during the sensitive
        // period.
        await Logger.Singleton.FlushAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();
        
        // Blocking section, no BLE analytics, log flushes etc.
        await TurnOffPotentiallyNoisyProcessesDuringSensitivePeriod(_cancellationSource.Token);
        // If the transfer throws, the restore on the next line is skipped. ViewDestroy also
        // restores these settings when the view finishes.
        await _bluetoothFirmwareUpdateService.TransferFirmwareImageAsync(LatestFirmwareVersion, _cancellationSource.Token);
        await RestoreNoisyProcesses(_cancellationSource.Token);
        // Blocking section finished
        
        _cancellationSource.Token.ThrowIfCancellationRequested();
        LogFirmwareUpdateProgressAsync($"Waiting {extraDelay}ms after Transfer and before Reboot");
        // The 250 ms pauses fall between transfer and reboot, and again between reboot and the
        // final update command.
        await Task.Delay(extraDelay, _cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();

        _firmwareUpdateStatus = FirmwareUpdateStatus.Rebooting;
        await _bluetoothFirmwareUpdateService.RebootFirmwareModuleAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();
        
        LogFirmwareUpdateProgressAsync($"Waiting {extraDelay}ms between Reboot and Update call");
        await Task.Delay(extraDelay, _cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();

        // Set before the last command so that a disconnect during the module's restart counts as
        // expected: OnBluetoothError moves to WaitingForReconnect and Update ignores
        // cancellations.
        State = FirmwareUpdateState.WaitingForDisconnect;

        _firmwareUpdateStatus = FirmwareUpdateStatus.UpdatingFirmware;
        await _bluetoothFirmwareUpdateService.UpdateBluetoothFirmwareAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();
        
        AnalyticsService.Track(
            IsRecovering ? AnalyticsConstants.SystemEvents.FirmwareRecoveryCompletedEvent : AnalyticsConstants.SystemEvents.FirmwareUpdateCompletedEvent,
            (AnalyticsConstants.Properties.PreviousFirmwareVersionNumberProperty, CurrentFirmwareName),
            (AnalyticsConstants.Properties.NewFirmwareVersionNumberProperty, LatestFirmwareName));
        
        // Marks the firmware attempt successful here. The installed version is checked only after
        // reconnecting, in ValidateUpdate.
        await RecordUpdateAttemptStatusAsync(_moduleUpdateAttemptId, successful: true, _cancellationSource.Token);
    }

    /// <summary>
    /// Compares version names only. A mismatch throws, and Update's general catch moves to Failed.
    /// On success it stores the cutoff progress, so a later calibration failure recovers only
    /// calibration.
    /// </summary>
    private async Task ValidateUpdate()
    {
        _cancellationSource = new CancellationTokenSource();

        FirmwareVersion version = await _bluetoothFirmwareStatusService.GetCurrentFirmwareVersionAsync(_cancellationSource.Token);

        if (version.Name != LatestFirmwareVersion.Name)
        {
            throw new Exception($"The firmware update for {ModuleName} was not completed as expected. " +
                                $"Expected version: {LatestFirmwareName}. Actual version: {version.Name}.");
        }

        LogFirmwareUpdateProgressAsync($"Firmware successfully updated for {ModuleName}. Installed firmware: {version.Name}.");
        CalibrationOnly = true;
        
        AppDeviceSettings.SetFirmwareUpdateProgress(Parameter.ID, BluetoothFirmwareUpdateService.FirmwareSuccessProgressCutoff);
            
        StopBackgroundBLEServices();
        State = FirmwareUpdateState.UpdateCalibration;
        Update();
    }

    /// <summary>
    /// Only keep-alive resumes, leaving RSSI and battery polling paused. A separate attempt record
    /// is created with null firmware versions and DeviceType instead of Model. The commands run in
    /// order: unlock, prepare, send packets, flash. The flow then moves to Done.
    /// </summary>
    private async Task UpdateCalibration()
    {
        ResumeBackgroundBLEServices(keepAliveOnly: true);
        _cancellationSource = new CancellationTokenSource();
        
        AnalyticsService.Track(
            IsRecovering ? AnalyticsConstants.SystemEvents.CalibrationRecoveryStartedEvent : AnalyticsConstants.SystemEvents.CalibrationUpdateStartedEvent);

        _moduleUpdateAttemptId = await RecordNewUpdateAttemptAsync(
            _bravodexModule.ID,
            _accountService.CurrentUser.ID,
            0, // Cal ID deather than 0 or null for Firmware
            null, // Firmware update is recorded in previous module update attempt
            null,
            _appVersionService.GetVersionString() + " (Refactor)",
            _deviceInfoService.OSVersion,
            _deviceInfoService.Platform,
            _deviceInfoService.DeviceType,
            _cancellationSource.Token);
        
        _cancellationSource.Token.ThrowIfCancellationRequested();
        await _bluetoothFirmwareUpdateService.StartListeningForFirmwareStatusUpdatesAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();

        LogFirmwareUpdateProgressAsync("Calibration update started for " + ModuleName + ".");
        
        _firmwareUpdateStatus = FirmwareUpdateStatus.UnlockingCalibration;
        await _bluetoothFirmwareUpdateService.UnlockCalibrationUpdateAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();

        _firmwareUpdateStatus = FirmwareUpdateStatus.PreparingCalibration;
        await _bluetoothFirmwareUpdateService.SendCalibrationPrepareCommandAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();

        _firmwareUpdateStatus = FirmwareUpdateStatus.DownloadingCalibration;
        
        await Logger.Singleton.FlushAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();
        
        // Blocking section, no BLE analytics, log flushes etc.
        await TurnOffPotentiallyNoisyProcessesDuringSensitivePeriod(_cancellationSource.Token);
        await _bluetoothFirmwareUpdateService.SendCalibrationDataPacketsAsync(_latestCalibration.SensorData, _cancellationSource.Token);
        await RestoreNoisyProcesses(_cancellationSource.Token);
        // Blocking section finished
        
        _cancellationSource.Token.ThrowIfCancellationRequested();

        _firmwareUpdateStatus = FirmwareUpdateStatus.FlashingCalibration;
        await _bluetoothFirmwareUpdateService.SendCalibrationFlashCommandAsync(_cancellationSource.Token);
        _cancellationSource.Token.ThrowIfCancellationRequested();

        _firmwareUpdateStatus = FirmwareUpdateStatus.Complete;
        LogFirmwareUpdateProgressAsync("Calibration update completed for " + ModuleName + ".");

        AnalyticsService.Track(
            IsRecovering ? AnalyticsConstants.SystemEvents.CalibrationRecoveryCompletedEvent : AnalyticsConstants.SystemEvents.CalibrationUpdateCompletedEvent);
        
        await RecordUpdateAttemptStatusAsync(_moduleUpdateAttemptId, successful: true, _cancellationSource.Token);
        State = FirmwareUpdateState.Done;
        Update();
    }

    /// <summary>
    /// _hasFinished lets Close proceed, the button becomes Close, and all paused BLE services
    /// resume.
    /// </summary>
    private Task OnDone()
    {
        _hasFinished = true;
        IsRecovering = false;
        _hasFirmwareFailedNeedingReboot = false;
        ResumeBackgroundBLEServices();
        
        PrimaryCTATitle = Strings.Localisation.Common_Close;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Marks the run finished so that Close shows only the one-time recovery warning, not the
    /// in-progress dialog. The title is Recover while a device is still known, and Reconnect
    /// otherwise.
    /// </summary>
    private Task OnFail()
    {
        _hasFinished = true;
        _hasFirmwareFailedNeedingReboot = true;
        _hasShownRecoveryDialog = false;
        
        IsRecovering = true;
        bool connected = _bluetoothService.Device != null;
        PrimaryCTATitle = connected ? Strings.Localisation.Update_Firmware_RecoverButtonText : Strings.Localisation.Update_Firmware_ReconnectButtonText;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Each failure reason selects dialog text and decides whether to latch _hasFailed. When
    /// latched, both the step token and the update token are cancelled and the flow moves to
    /// Failed, where the button offers recovery.
    /// </summary>
    private async void OnBluetoothError(object sender, BLEFailEventArgs fail)
    {
        Logger.Singleton.Warn(nameof(FirmwareUpdateViewModel), $"OnBluetoothError returns fail of type {fail?.Reason} - {_hasFailed}");
        
        if (_hasFailed)
            return;
        
        var dialogTitle = string.Empty;
        var dialogBody = string.Empty;

        switch (fail.Reason)
        {
            case BLEFail.PermissionDenied:

                bool android = _deviceInfoService.IsAndroid();
                bool android11OrBelow = false;

                if (android)
                {
                    // Only the major part of OSVersion is used. For example, "11.0" gives 11 and
                    // the location-permission text, while "13" gives the Bluetooth-permission
                    // text.
                    var osVersion = _deviceInfoService.OSVersion.Split('.');
                    int osMajorVersion = int.Parse(osVersion[0]);
                    android11OrBelow = osMajorVersion <= 11; // Android 12 is 31!
                }

                dialogTitle = android11OrBelow
                    ? Strings.Localisation.Take_Measurement_Dialog_Location_Denied_Title
                    : Strings.Localisation.Take_Measurement_Dialog_Bluetooth_Denied_Title;

                dialogBody = android11OrBelow
                    ? Strings.Localisation.Take_Measurement_Dialog_Location_Denied_Body
                    : Strings.Localisation.Take_Measurement_Dialog_Bluetooth_Denied_Body;

                _hasFailed = true;
                break;

            case BLEFail.NoBluetooth:
                dialogTitle = Strings.Localisation.Take_Measurement_Dialog_Bluetooth_Off_Title;
                dialogBody = Strings.Localisation.Take_Measurement_Dialog_Bluetooth_Off_Body;
                _hasFailed = true;
                break;

            case BLEFail.ScanTimeout:
                dialogTitle = Strings.Localisation.Take_Measurement_Dialog_Bluetooth_No_Devices_Title;
                dialogBody = Strings.Localisation.Take_Measurement_Dialog_Bluetooth_No_Devices_Body;
                _hasFailed = true;
                break;

            // BT Plugin throws errors for Disconnected as well as ConnectionLost
            // but we take Disconnect anyway as that seems to be what happens on unplug
            case BLEFail.ConnectionLost:
                
                // During the module's restart a lost connection is expected. The flow moves to
                // WaitingForReconnect, and Update reconnects with doubled timeouts.
                if (State == FirmwareUpdateState.WaitingForDisconnect || State == FirmwareUpdateState.WaitingForReconnect)
                {
                    Logger.Singleton.Warn(nameof(FirmwareUpdateViewModel), $"Connection Lost while we we're waiting for it! Waiting for reconnect...");
                    State = FirmwareUpdateState.WaitingForReconnect;
                    Update();
                }
                else
                {
                    dialogTitle = Strings.Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Title;
                    dialogBody = Strings.Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Body;
                    // After Done, the dialog is still shown but the finished run is not marked as
                    // failed.
                    if(State != FirmwareUpdateState.Done)
                        _hasFailed = true;
                }
                break;

            case BLEFail.ConnectionFailed:

                if (fail.InnerException != null)
                    Logger.Singleton.LogException(fail.InnerException);
                
                dialogTitle = Strings.Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title;
                dialogBody = string.Format(Strings.Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body, fail.DeviceName,
                    fail.InnerException?.Message);
                _hasFailed = true;
                break;

            case BLEFail.ConnectionCancelled:

                Logger.Singleton.Warn(nameof(FirmwareUpdateViewModel), "Connect to device " + fail.DeviceName + " cancelled or timed out");

                // Cancellations that follow suppression, such as the Bluetooth Cancel in
                // ViewDisappearing, are logged without a dialog or a failure.
                if (!_supressClosingHijacking)
                {
                    dialogTitle = Strings.Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title;
                    dialogBody = string.Format(Strings.Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body, fail.DeviceName,
                        Strings.Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body_Suffix);
                    _hasFailed = true;
                }
                break;

            case BLEFail.Disconnected:
                
                // Done is thrown from one of the above BLE events *after* we've finished
                // so what's the point in telling the user we're disconnected? they know, the process is finished.
                if (State == FirmwareUpdateState.Done)
                {
                    break;
                }
                
                if (State == FirmwareUpdateState.WaitingForDisconnect || State == FirmwareUpdateState.WaitingForReconnect)
                {
                    Logger.Singleton.Warn(nameof(FirmwareUpdateViewModel), $"Connection Lost while we we're waiting for it! Waiting for reconnect...");
                    State = FirmwareUpdateState.WaitingForReconnect;
                    Update();
                }
                else if (State != FirmwareUpdateState.Connecting) 
                    _hasFailed = true;
                break;
            
            case BLEFail.NoModule:
                break;
        }

        // A dialog is shown only when both texts were set. ConnectionLost during the restart and
        // Disconnected set no text, so they skip it.
        if (!string.IsNullOrEmpty(dialogTitle) && !string.IsNullOrEmpty(dialogBody))
        {
            bool success = await _dialogService.ShowOkAsync(dialogTitle, dialogBody);
                        
            // A false result from the dialog ends the handler here, before any move to Failed.
            if (!success)
                return;
        }

        if (_hasFailed)
        {
            _cancellationSource?.Cancel();
            _updateCancellationSource?.Cancel();

            State = FirmwareUpdateState.Failed;
            Update();
        }
    }

    /// <summary>
    /// Connecting while the module restarts means the new firmware is running, so validation comes
    /// next. Otherwise, a connect after a failure restarts the pre-checks directly, and a first
    /// connect goes to Connected to fetch the status.
    /// </summary>
    private void OnBluetoothDeviceConnected(object sender, EventArgs e)
    {
        if (State == FirmwareUpdateState.WaitingForReconnect || State == FirmwareUpdateState.WaitingForDisconnect)
        {
            LogFirmwareUpdateProgressAsync("Reconnection successful. Moving to Validate the Update...");
            State = FirmwareUpdateState.ValidateUpdate;
        }
        else
        {
            PrimaryCTATitle = IsRecovering ? Strings.Localisation.Update_Firmware_RecoverButtonText : Strings.Localisation.Update_Firmware_ButtonText;

            // Quick fix. There should be a better solution.
            if (_hasFirmwareFailedNeedingReboot)
            {
                _hasFirmwareFailedNeedingReboot = false;
                State = FirmwareUpdateState.EnforcedDelay;
            }
            else
            {
                State = FirmwareUpdateState.Connected;
            }
        }
        
        // The module is refreshed from the Bluetooth service on every connect, before Update
        // dispatches the next step.
        Name = _bluetoothService.Device?.Name ?? "";
        _bravodexModule = _bluetoothService.Module;
        Update();
    }
    
    /// <summary>
    /// Handles only the three states in which the button is enabled. Retry clears the failure flags
    /// and reconnects. The connect handler then sees _hasFirmwareFailedNeedingReboot and goes to
    /// EnforcedDelay.
    /// </summary>
    private async Task OnPrimaryCTACommand()
    {
        switch (State)
        {
            case FirmwareUpdateState.Done:
                await CloseCommand.ExecuteAsync();
                break;
            case FirmwareUpdateState.Failed:
                AnalyticsService.Track(
                    AnalyticsConstants.UserEvents.RecoverFirmwareEvent,
                    (AnalyticsConstants.Properties.VersionProperty, LatestFirmwareName));
                
                _hasShownRecoveryDialog = false;
                _supressClosingHijacking = false;
                _hasFailed = false;
                State = FirmwareUpdateState.Connecting;
                Update();
                break;
            case FirmwareUpdateState.Connected:
                AnalyticsService.Track(
                    AnalyticsConstants.UserEvents.UpdatedFirmwareEvent,
                    (AnalyticsConstants.Properties.VersionProperty, LatestFirmwareName));
                State = FirmwareUpdateState.EnforcedDelay;
                Update();
                break;
        }
    }

    /// <summary>
    /// Resumes only when the flow is parked in NoDataConnection and internet access returns.
    /// </summary>
    private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        if (e.NetworkAccess == NetworkAccess.Internet)
        {
            if (State == FirmwareUpdateState.NoDataConnection)
            {
                State = FirmwareUpdateState.FetchCalibration;
                Update();
            }
        }
    }

    /// <summary>
    /// The current version must be strictly above MinVersionExclusive. The latest version must be
    /// strictly above the current one unless RepeatFirmwareUpdates is on. For example, going from a
    /// version to the same version throws when that setting is off.
    /// </summary>
    private void ValidateVersionCompatibility()
    {
        if (CurrentFirmwareVersion <= FirmwareVersion.MinVersionExclusive)
        {
            throw new FirmwareVersionCompatibilityException(
                "Firmware older than " + FirmwareVersion.MinVersionExclusive.Name + " cannot be updated via bluetooth.");
        }

        if (LatestFirmwareVersion <= CurrentFirmwareVersion && !DeveloperSettings.RepeatFirmwareUpdates)
        {
            throw new FirmwareVersionCompatibilityException("New firmware version must be higher than previous firmware version.");
        }
    }

    /// <summary>
    /// Returns the attempt ID only when the response succeeded and its Status is 1, and null
    /// otherwise. Null versions are sent as null names.
    /// </summary>
    private async Task<int?> RecordNewUpdateAttemptAsync(int moduleId,
        int userId,
        int calId,
        FirmwareVersion newFirmwareVersion,
        FirmwareVersion currentFirmwareVersion,
        string appVersion,
        string osVersion,
        string platform,
        string deviceModel,
        CancellationToken token)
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

        ApiResponse<ModuleUpdateAttemptModel> response = await _apiService.MakeRequestAsync<PostStartModuleUpdateAttemptRequest, ModuleUpdateAttemptModel>(request, token);

        if (response?.Success == true && response?.Data?.Status == 1)
        {
            int? muaId = response.Data.Result.ID;
            LogFirmwareUpdateProgressAsync($"Update attempt logged in internal analytics. ModuleUpdateAttemptId = {muaId}");
            return muaId;
        }

        return null;
    }
    
    /// <summary>
    /// Sends nothing when no attempt ID was recorded. A response that is not successful is not
    /// logged and raises no error here.
    /// </summary>
    private async Task RecordUpdateAttemptStatusAsync(int? moduleUpdateAttemptId, bool successful, CancellationToken token)
    {
        if (moduleUpdateAttemptId != null)
        {
            var request = new UpdateModuleUpdateAttemptSuccessRequest()
            {
                Id = moduleUpdateAttemptId.Value,
                Success = successful ? 1 : 0
            };
            
            ApiResponse<ModuleUpdateAttemptModel> response = await _apiService.MakeRequestAsync<UpdateModuleUpdateAttemptSuccessRequest, ModuleUpdateAttemptModel>(request, token);

            if (response?.Success == true)
            {
                LogFirmwareUpdateProgressAsync($"Update attempt success updated in internal analytics. ModuleUpdateAttemptId = {moduleUpdateAttemptId}, Status = {successful}");
            }
        }    
    }
    
    /// <summary>
    /// Stores every progress value for the module so that ParseRecoveryState can tell how far the
    /// last run got. The update is skipped before any module is known.
    /// </summary>
    private void OnNotifyProgressUpdated(object sender, int progress)
    {
        Progress = progress;

        int? moduleId = _bravodexModule?.ID;

        if (moduleId != null)
            AppDeviceSettings.SetFirmwareUpdateProgress(moduleId.Value, progress);
    }
    
    /// <summary>
    /// Paused during transfers so that their BLE traffic does not compete with the update commands.
    /// </summary>
    private void StopBackgroundBLEServices()
    {
        _bluetoothRSSIService.Pause();
        _bluetoothBatteryService.Pause();
        _bluetoothKeepAliveService.Pause();
    }

    /// <summary>
    /// keepAliveOnly lets calibration run with only the keep-alive active.
    /// </summary>
    private void ResumeBackgroundBLEServices(bool keepAliveOnly = false)
    {
        _bluetoothKeepAliveService.Resume();

        if (!keepAliveOnly)
        {
            _bluetoothRSSIService.Resume();
            _bluetoothBatteryService.Resume();
        }
    }
    
    /// <summary>
    /// Fire-and-forget: callers do not wait, so these lines may be written after log calls made
    /// directly on Logger.Singleton later in the caller.
    /// </summary>
    private async void LogFirmwareUpdateProgressAsync(string text)
    {
        await Task.Run(() => 
        {
            Logger.Singleton.Info(nameof(FirmwareUpdateViewModel), text);
        });
    }

    /// <summary>
    /// Sets static flags on Logger and BluetoothTask, which affect the whole app until
    /// RestoreNoisyProcesses clears them.
    /// </summary>
    private async Task TurnOffPotentiallyNoisyProcessesDuringSensitivePeriod(CancellationToken token)
    {
        Logger.Singleton.Warn(nameof(FirmwareUpdateViewModel), "Shutting down noisy processes. BLE diagnostics, log file flushing and analytics...");
        
        // to squeeze as much as possible out of bluetooth, buffer up some analytics/logs and flush just before we get stuck..
        AnalyticsService.Flush();
        await Logger.Singleton.FlushAsync(token);
        
        // And turn off bluetooth diagnostics..
        Logger.SupressFlushes = true;
        BluetoothTask.SupressDiagnostics = true;
        
        // At the risk of arbitrarily adding delay, we can separate any last pending tasks on other threads with this delay too
        await Task.Delay(150);
    }
    
    /// <summary>
    /// Clears both static flags, then flushes any logs buffered during the sensitive period.
    /// </summary>
    private async Task RestoreNoisyProcesses(CancellationToken token)
    {
        Logger.Singleton.Warn(nameof(FirmwareUpdateViewModel), "Restoring noisy processes.");
        
        BluetoothTask.SupressDiagnostics = false;
        Logger.SupressFlushes = false;
        
        // Flush the logs when the processes are restored (could be a quick one, or could've taken a while)
        await Logger.Singleton.FlushAsync(token);
    }
}
