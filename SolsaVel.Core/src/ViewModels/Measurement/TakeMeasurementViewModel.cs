/*
 * Runs one live measurement screen: it connects to a Bluetooth module, checks its firmware and
 * verifies it, starts the measurement controller, and then turns controller events into titles,
 * timer progress, results and ribbon state. Control moves through the State property and Update():
 * Initialize sets Connecting, the first ViewAppearing after HookupEvents calls Update, and Update
 * starts ConnectToDevice, VerifyDevice or StartMeasuring on a background task according to State.
 * The connect handler and VerifyDevice each move State on and call Update again, while measurement
 * events set the later states. The failed, cancelled, finished and closing flags are combined in
 * MeasurementIsOver, which silences Update and the error handlers once the screen is ending. Close
 * stops the controller and pops back, carrying the last result only when the user finished the
 * measurement.
 */
using Microsoft.Extensions.Logging;
using SolsaVel.Core.DeepLink;
using BravaFen;
using Plugin.BLE.Abstractions.EventArgs;
using SkiaSharp;
using System.Diagnostics;
using SolsaVel.Core.Exceptions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Controllers;
using System.Drawing;
using SolsaVel.Core.Services.Essentials;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.RibbonState;
using SolsaVel.Core.RibbonState.Services;
using SolsaVel.Core.Services.Interfaces;
using System;
using SolsaVel.Core.ViewModels.Measurement.Models;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Post;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Linq;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SolsaVel.Core.ViewModels.Dialogs;
using Microsoft.Maui.Graphics;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SytaRia.Model.EventArgs;
using Color = Microsoft.Maui.Graphics.Color;
using FloorPlanMode = SolsaVel.Core.GarneRio.Post.FloorPlanMode;
using BravodexPathType = BravaFen.BravodexPath.BravodexPathType;
using Point = BravaFen.BravodexPoint;
using Timer = System.Timers.Timer;

namespace SolsaVel.Core.ViewModels.Measurement
{
    /// <summary>
    /// The view model implements the ribbon interfaces itself, so the ribbon built in Initialize
    /// calls back into the members of this class to read flags and to change the view, path type,
    /// floor plan mode and ignore points.
    /// </summary>
    public class TakeMeasurementViewModel : BaseSkiaViewModel, ISkiaResultViewModel, IRibbonView, IRibbonViewModel, IRibbonPath, IRibbonEditBasic, IRibbonMeasureFloor, IRibbonTarget
    {
        private readonly IBluetoothBatteryService _batteryService;
        private readonly IBluetoothService _bluetoothService;
        private readonly IBluetoothFirmwareStatusService _bluetoothFirmwareStatusService;
        private readonly IBluetoothFirmwareDialogService _bluetoothFirmwareDialogService;
        /// <summary>
        /// Holds the token for the current firmware check and module verification; VerifyDevice
        /// replaces it, and HandleFailedVerification and ViewDestroy cancel it to stop that flow.
        /// </summary>
        private CancellationTokenSource _verificationTokenSource;
        /// <summary>
        /// Rebuilt on every ConnectToDevice call, so a reconnect never reuses the device picked on
        /// an earlier attempt.
        /// </summary>
        private BLEConnectionSettings _currentConnectionSettings;
        /// <summary>
        /// Supplies the list of known modules for the deep link lookup and the current module for
        /// verification.
        /// </summary>
        private readonly ICalnoFen _deviceController;
        private readonly IScreenDimService _screenDimService;
        private readonly IBackgroundDisconnectService _backgroundDisconnectService;
        private readonly IMeasurementTrackingService _measurementTrackingService;
        private readonly IMeasurementResultHandler _resultHandler;
        private readonly IBrowserService _browserService;
        private readonly ITargetInformationService _targetService;
        private readonly IRibbonFactory _ribbonFactory;
        private readonly IRibbonEditService _ribbonEditService;
        private readonly IRibbonViewService _ribbonViewService;
        private readonly IRibbonFloorService _ribbonFloorService;
        private readonly ICompassService _compassService;
        private readonly IToastService _toastService;
        private readonly IDeepLinkService _deepLinkService;
        private readonly IThemeService _themeService;
        
        private DateTime _startTime;
        /// <summary>
        /// Each Update cancels the previous source and creates a new one, so at most one queued
        /// state step is still allowed to run.
        /// </summary>
        private CancellationTokenSource? _updateCancellationSource;

        /// <summary>
        /// Cleared by HookupEvents and set by ViewAppearing, so Update is started on the first
        /// appearance after each hookup and not on every later appearance.
        /// </summary>
        private bool _hasShown = false;
        
        /// <summary>
        /// These four flags are only ever set to true in this class; any of them, or the base
        /// IsClosing, makes MeasurementIsOver true and stops further state steps and error dialogs.
        /// </summary>
        private bool _measurementHasFailed = false;
        private bool _measurementHasCancelled = false;
        private bool _measurementHasFinished = false;
        private bool _measurementIsClosing = false;
        
        /// <summary>
        /// Starts as None; Initialize moves it to Connecting, and ViewDestroy puts it back to None
        /// when the view finishes.
        /// </summary>
        private MeasurementState _state = MeasurementState.None;

        /// <summary>
        /// Created with a 5 second interval by ConnectToDevice and with a 1 second interval by
        /// UpdateTitle in WaitingToRestart; Update stops and clears it so a stale fallback title
        /// cannot overwrite a newer one.
        /// </summary>
        private Timer stateTimer = null!;
        
        // Keep track of when the measurement was started to compare to time measurement was connected.
        DateTime ConnectedTime { get; set; }
        
        /// <summary>
        /// Starts the fallback title timer and then asks the Bluetooth service to connect; success
        /// arrives later through OnBluetoothDeviceConnected and failure through OnBluetoothError.
        /// </summary>
        private async Task ConnectToDevice()
        {
            // We check after some time if device was connected.
            // If not we show a message to the user.
            stateTimer = new Timer(5000);
            // If no state step replaces the timer within 5 seconds, StateTimerElapsed changes the
            // title.
            stateTimer.Elapsed += StateTimerElapsed;
            stateTimer.Start();
            
            _currentConnectionSettings = new BLEConnectionSettings();
            
            // A deep link can name the device; the name is matched case-insensitively against the
            // controller's current modules, and when nothing matches Device stays null.
            if (!string.IsNullOrEmpty(_deepLinkService?.ActiveQuery?.Device))
            {
                _currentConnectionSettings.Device =
                    _deviceController?.CurrentModules?.FirstOrDefault(x =>
                        string.Equals(x.Name, _deepLinkService.ActiveQuery.Device,
                            StringComparison.InvariantCultureIgnoreCase));
            }
            
            // Completion of this call does not mean the module is connected; that is reported only
            // through the OnConnected event.
            await _bluetoothService.Connect(_currentConnectionSettings);
        }

        /// <summary>
        /// Runs on a timer thread once the interval passes: a screen still in Connecting gets the
        /// check-device title, and any other state gets the continue title.
        /// </summary>
        private void StateTimerElapsed(object? sender, EventArgs e)
        {
            // Time is up so we update our View
            if (State == MeasurementState.Connecting)
                Title = Localisation.Take_Measurement_Title_CheckDevice;
            else
                Title = Localisation.Take_Measurement_Title_Continue;

            // The timer fires once; it is stopped and dropped here so that Update and the next
            // UpdateTitle start from no timer.
            stateTimer.Stop();
            stateTimer = null;
        }

        /// <summary>
        /// Records the connection time, which the ConnectionLost branch uses in its log, and moves
        /// to Verifying so that Update runs VerifyDevice.
        /// </summary>
        private void OnBluetoothDeviceConnected(object sender, EventArgs e)
        {
            ConnectedTime = DateTime.Now;
            Logger.Singleton.Info(nameof(TakeMeasurementViewModel), $"Connected at {ConnectedTime}");
            
            State = MeasurementState.Verifying;
            Update();
        }

        /// <summary>
        /// An async void event handler that maps each Bluetooth failure to an optional dialog and
        /// to a choice between closing the screen and running Update again.
        /// </summary>
        private async void OnBluetoothError(object sender, BLEFailEventArgs fail)
        {
            Logger.Singleton.Warn(nameof(TakeMeasurementViewModel), $"BluetoothService returns fail of type {fail?.Reason} - Fail:{_measurementHasFailed} - Cancel:{_measurementHasCancelled} - Finish:{_measurementHasFinished} - Close:{_measurementIsClosing}");

            // Once the screen is failing, cancelled, finished or closing, further Bluetooth
            // failures are only logged.
            if (MeasurementIsOver)
                return;
            
            // A dialog is shown only when both strings are filled in, so cases that leave them
            // empty close or update silently.
            string dialogTitle = string.Empty;
            string dialogBody = string.Empty;
            bool close = false;

            switch (fail.Reason)
            {
                // No module: the screen closes with no dialog, because both strings stay empty.
                case BLEFail.NoModule:
                    close = true;
                    break;

                case BLEFail.PermissionDenied:
                    // On Android the major OS version decides whether the denial concerns the
                    // location permission (11 or lower) or the Bluetooth permission; other
                    // platforms always get the Bluetooth texts.
                    var android = _deviceInfoService.IsAndroid();
                    var android11OrBelow = false;

                    if (android)
                    {
                        // version syntax ##.##.##
                        var daVersion = _deviceInfoService.OSVersion.Split('.');
                        // Takes the first dot-separated part as the major version, e.g. "12.1.0"
                        // gives 12, which is above 11, so the Bluetooth-denied texts are chosen.
                        var osMajorVersion = int.Parse(daVersion[0]);

                        android11OrBelow = osMajorVersion <= 11;
                    }

                    dialogTitle = android11OrBelow
                        ? Localisation.Take_Measurement_Dialog_Location_Denied_Title
                        : Localisation.Take_Measurement_Dialog_Bluetooth_Denied_Title;
                    dialogBody = android11OrBelow
                        ? Localisation.Take_Measurement_Dialog_Location_Denied_Body
                        : Localisation.Take_Measurement_Dialog_Bluetooth_Denied_Body;
                    close = true;
                    break;

                // Bluetooth turned off and a scan that found no devices each show their own dialog
                // and then close.
                case BLEFail.NoBluetooth:
                    dialogTitle = Localisation.Take_Measurement_Dialog_Bluetooth_Off_Title;
                    dialogBody = Localisation.Take_Measurement_Dialog_Bluetooth_Off_Body;
                    close = true;
                    break;

                case BLEFail.ScanTimeout:
                    dialogTitle = Localisation.Take_Measurement_Dialog_Bluetooth_No_Devices_Title;
                    dialogBody = Localisation.Take_Measurement_Dialog_Bluetooth_No_Devices_Body;
                    close = true;
                    break;

                // A lost connection before the measurement started sends the screen back to
                // Connecting so it can reconnect; after it started, the screen is marked Done and
                // closes with a dialog.
                case BLEFail.ConnectionLost:
                    Logger.Singleton.Error(nameof(TakeMeasurementViewModel), $"Connection Lost at {DateTime.Now}");
                    // MeasurementStarted is set only when StartMeasuring gets a successful start
                    // from the controller.
                    if (!MeasurementStarted)
                    {
                        Logger.Singleton.Warn(nameof(TakeMeasurementViewModel),
                            $"Lost connection but we have no result yet so trying to reconnect. Time since connection {(DateTime.Now - ConnectedTime).TotalMilliseconds}ms");
                        // USE CASE:
                        // We start a measurement before having permissions to connect to device.
                        // Once user accepts permissions, measurement starts and connecting is shown
                        // What we're trying to achieve for this use case:
                        // If we lost connection once we already have measured some data
                        // we would like to stay in this scene so when user connects a new device he can do measurement
                        // with minimal interaction. The only thing is there might be equipment changed
                        // so user has to start a new measurement then.
                        State = MeasurementState.Connecting;
                        
                        // The toast service is taken from the MvvmCross IoC container; close stays
                        // false in this branch, so the handler ends with Update, which in
                        // Connecting calls ConnectToDevice again.
                        var toast = MvvmCross.Base.MvxSingleton<MvvmCross.IoC.IMvxIoCProvider>.Instance.Resolve<IToastService>();
                        toast?.Show(Localisation.On_Boarding_Connect_Device_Connecting_Wait, ToastDuration.Short);
                    }
                    else
                    {
                        // With a measurement under way the connection cannot be resumed, so the
                        // screen ends after the dialog.
                        State = MeasurementState.Done;
                        dialogTitle = Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Title;
                        dialogBody = Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Body;
                        close = true;
                    }
                    break;

                // The inner exception is logged, and its message is placed into the dialog body
                // together with the device name.
                case BLEFail.ConnectionFailed:
                    if (fail.InnerException != null)
                        Logger.Singleton.LogException(fail.InnerException);
                    dialogTitle = Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title;
                    dialogBody = string.Format(Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body,
                        fail.DeviceName, fail.InnerException?.Message);
                    close = true;
                    break;

                // A cancelled connect caused by the user's own abort shows no dialog and does not
                // close from here, because the abort path already closes.
                case BLEFail.ConnectionCancelled:
                    Logger.Singleton.Warn(nameof(TakeMeasurementViewModel), $"Connect to device {fail.DeviceName} cancelled or timed out");
                    if (_measurementHasCancelled == false)
                    {
                        dialogTitle = Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title;
                        dialogBody = string.Format(Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body,
                            fail.DeviceName, Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Body_Suffix);
                        close = true;
                    }
                    break;

                // A plain disconnect while still connecting is ignored, so the connect attempt in
                // progress goes on; in any other state the screen closes without a dialog.
                case BLEFail.Disconnected:
                    if (State != MeasurementState.Connecting)
                    {
                        State = MeasurementState.Done;
                        close = true;
                    }
                    break;
            }

            // Both flags latch: once a failure closes the screen they stay true, even if a later
            // failure would not close.
            _measurementHasFailed = _measurementHasFailed || close;
            _measurementIsClosing = _measurementIsClosing || close;

            // If the dialog returns false, the handler stops here and neither closes nor calls
            // Update.
            if (!string.IsNullOrEmpty(dialogTitle) && !string.IsNullOrEmpty(dialogBody))
            {
                var success = await _dialogService.ShowOkAsync(dialogTitle, dialogBody);
                if (!success) return;
            }

            // Closing goes through CloseCommand, which leads to Close; otherwise Update runs the
            // step that fits the state set above.
            if (close)
                await CloseCommand?.ExecuteAsync()!;
            else
                Update();
        }
        
        // Flag used for auto-popping back to previous measurement - MVVMCROSS BUG FIX
        public static bool DidCancelLastMeasurement { get; private set; } = false;

        /// <summary>
        /// A screen rebuilt after the process was killed is closed rather than resumed.
        /// </summary>
        protected override bool CloseOnRestoreFromProcessDeath => true;
        /// <summary>
        /// Checked first by Update, OnBluetoothError and OnMeasurementError, so no new connection,
        /// start or error dialog begins while the screen is ending.
        /// </summary>
        private bool MeasurementIsOver => (_measurementHasFailed || _measurementHasCancelled || _measurementHasFinished || _measurementIsClosing || IsClosing);
        
        /// <summary>
        /// Adds the mode to the base screen name, e.g. a base name followed by "/Target" in target
        /// mode.
        /// </summary>
        protected override string ScreenName => $"{base.ScreenName}/{Mode}";

        protected override bool InProgressMeasurement => true;

        /// <summary>
        /// Read from the measurement controller each time; OnMeasurementTimerDidChange raises the
        /// change notification when the controller reports new durations.
        /// </summary>
        public MeasurementTimerDurations TimerDurations => _measurementController.Durations;

        private BravodexEventArgs _bravodexEvent;
        /// <summary>
        /// Holds the latest raw event from the measurement controller, set first thing in
        /// OnMeasurementEvent.
        /// </summary>
        public BravodexEventArgs BravodexEvent { get => _bravodexEvent; set => SetProperty(ref _bravodexEvent, value); }
        public MeasurementState State { get => _state; set => SetProperty(ref _state, value); }

        private float _timerProgress;
        public float TimerProgress { get => _timerProgress; set => SetProperty(ref _timerProgress, value); }
        
        private MeasurementTimerState _timerState;
        public MeasurementTimerState TimerState { get => _timerState; set => SetProperty(ref _timerState, value); }

        private MeasurementResult? _lastMeasurementResult;
        /// <summary>
        /// Setting the result also sets CurrentLayer: when adding a layer it is the last layer of
        /// the result, otherwise the whole result serves as the layer.
        /// </summary>
        public MeasurementResult LastMeasurementResult
        {
            get => _lastMeasurementResult;
            set
            {
                SetProperty(ref _lastMeasurementResult, value);
                CurrentLayer = IsLayer ? value?.Layers?.LastOrDefault() : value;
            }
        }

        private MeasurementResultLayer? _currentLayer;
        public MeasurementResultLayer? CurrentLayer
        {
            get => _currentLayer;
            set => SetProperty(ref _currentLayer, value);
        }

        private string _title;
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        private string _subtitle;
        public string Subtitle { get => _subtitle; set => SetProperty(ref _subtitle, value); }

        private string _drawHintText;
        public string DrawHintText { get => _drawHintText; set => SetProperty(ref _drawHintText, value); }

        private string _primaryButtonTitle;
        public string PrimaryButtonTitle { get => _primaryButtonTitle; set => SetProperty(ref _primaryButtonTitle, value); }

        private bool _canFinishMeasurement;
        /// <summary>
        /// CanShowTools and CanChangeView both depend on this flag, so their change notifications
        /// are raised with it.
        /// </summary>
        public bool CanFinishMeasurement
        {
            get => _canFinishMeasurement;

            set
            {
                SetProperty(ref _canFinishMeasurement, value);
                RaisePropertyChanged(() => CanShowTools);
                RaisePropertyChanged(() => CanChangeView);
            }
        }
        
        /// <summary>
        /// Set by CalculateDistanceValues to true only when distance values were calculated for the
        /// current mode.
        /// </summary>
        private bool _distanceResultIsVisible = false;
        public bool DistanceResultIsVisible { get => _distanceResultIsVisible; set => SetProperty(ref _distanceResultIsVisible, value); }
        
        public string CurrentMeasurementTitle => string.Empty;

        private MvxAsyncCommand _abortMeasurementCommand;
        /// <summary>
        /// The commands are created on first use and cached in their fields.
        /// </summary>
        public MvxAsyncCommand AbortMeasurementCommand => _abortMeasurementCommand ?? (_abortMeasurementCommand = new MvxAsyncCommand(OnAbortMeasurement));
        private MvxAsyncCommand _finishMeasurementCommand;
        public MvxAsyncCommand FinishMeasurementCommand => _finishMeasurementCommand ?? (_finishMeasurementCommand = new MvxAsyncCommand(OnFinishMeasurementPressed));
        private MvxCommand _autoRotateCommand;
        public MvxCommand AutoRotateCommand => _autoRotateCommand ?? (_autoRotateCommand = new MvxCommand(OnAutoRotateClicked));
        private readonly IMeasurementController _measurementController;

        /// <summary>
        /// The base Skia view model reads the result through this member, and it is the same object
        /// as LastMeasurementResult.
        /// </summary>
        public MeasurementResult CurrentSkiaResult => LastMeasurementResult;

        /// <summary>
        /// This screen reports no surface volume or area; both are fixed at zero.
        /// </summary>
        public float CurrentSurfaceVolume => 0f;
        public float CurrentSurfaceArea => 0f;

        /// <summary>
        /// InProgressMeasurement is always true here, so the scene can be rotated in every mode
        /// except Target.
        /// </summary>
        public override bool CanRotateScene => Mode != MeasurementMode.Target || !InProgressMeasurement;

        public bool AutoRotateSupported => _compassService.IsSupported;

        /// <summary>
        /// Finishing with no usable result falls back to abort; otherwise the stick setting and
        /// target status are saved into the result, the result is tracked, and the screen closes
        /// carrying the result.
        /// </summary>
        private async Task OnFinishMeasurementPressed()
        {
            Logger.Singleton.Info(nameof(TakeMeasurementViewModel), "Measurement Finished");

			// no valid point (no finished node)
			if (!CanFinishMeasurement)
			{
				// CanFinishMeasurement becomes true only after the first result arrives in
				// OnMeasurementResult, so before that Finish acts like Abort.
				await AbortMeasurementCommand.ExecuteAsync();
				return;
			}
            
			// The flag is set before any await, so Bluetooth and measurement errors raised while
			// finishing are ignored, and Close later pops back with the result.
			_measurementHasFinished = true;
            await _dialogService.BlockAndAwaitActiveDialogs();
            
            // Track result
            var stickUsed = MeasurementModeOptionSettings.UseBravodexStick;
            if (LastMeasurementResult != null)
            {
                LastMeasurementResult.StickUsedInLayer = stickUsed;
                LastMeasurementResult.TargetsStatus = _targetService.GetTargetsStatus();
            }

            await _measurementTrackingService.TrackResult(LastMeasurementResult);

			// The last path type is stored before closing, while LastMeasurementResult still holds
			// this measurement's paths.
			SaveLastPathType();

			await CloseCommand.ExecuteAsync();
        }

        /// <summary>
        /// Marks the measurement as cancelled, both for this instance and through the static flag
        /// read elsewhere, records an analytics event, and closes without a result.
        /// </summary>
        private async Task OnAbortMeasurement()
        {
            Logger.Singleton.Info(nameof(TakeMeasurementViewModel), "User Cancelled Measurement");
            // Setting the cancel flag first makes the ConnectionCancelled branch of
            // OnBluetoothError skip its dialog when the close cancels the connection.
            _measurementHasCancelled = true;
            DidCancelLastMeasurement = true;

            await _dialogService.BlockAndAwaitActiveDialogs();

            AnalyticsService.Track(AnalyticsConstants.UserEvents.CancelledMeasurementEvent, (AnalyticsConstants.Properties.MeasurementIdProperty, CurrentDrawingData?.Measurement?.Id), (AnalyticsConstants.Properties.MeasurementTypeProperty, Parameter?.MeasurementType.ToFriendlyString()), (AnalyticsConstants.Properties.StickUsedProperty, CurrentDrawingData?.Measurement?.StickUsed)); ;

            await CloseCommand.ExecuteAsync();
        }
        
        /// <summary>
        /// Checks the connected module's firmware, shows an update dialog for the status, closes
        /// when repair is needed, then starts module verification in the background and moves to
        /// Starting without waiting for it.
        /// </summary>
        private async Task VerifyDevice()
        {
            var currentModule = _deviceController.CurrentModule();
            
            // With no current module there is nothing to verify, so the screen closes.
            if (currentModule == null)
            {
                await CloseCommand.ExecuteAsync();
                return;
            }
            
            _verificationTokenSource = new CancellationTokenSource();
            var status = await _bluetoothFirmwareStatusService.CheckModuleFirmwareStatusAsync(_verificationTokenSource.Token);
            
            // Each cancellation check stops the flow if ViewDestroy or a failed verification
            // cancelled the token during the await before it.
            if (_verificationTokenSource.IsCancellationRequested) return;
            
            await _bluetoothFirmwareDialogService.ShowUpdateDialog(status);
            
            if (_verificationTokenSource.IsCancellationRequested) return;
            
            // A module that needs repair cannot measure, so the screen closes after the update
            // dialog.
            if (status == ModuleFirmwareStatus.NeedsRepair)
            {
                Logger.Singleton.Warn(nameof(TakeMeasurementViewModel), $"Module needs repairing and can't measure.");
                await CloseCommand.ExecuteAsync();
                return;
            }
            
            // Verification runs in the background so measuring can start right away; the flow gets
            // a fresh token, and a later failure is handled by HandleFailedVerification, which may
            // close the screen mid-measurement.
            _ = Task.Run(async () =>
            {
                _verificationTokenSource = new CancellationTokenSource();
                var verification = await _deviceController.VerifyExistingModule(currentModule, _verificationTokenSource.Token);
                Logger.Singleton.Info(nameof(TakeMeasurementViewModel), $"Verified device {currentModule.SerialNumber} and got result {verification}");

                if (_verificationTokenSource.IsCancellationRequested)
                {
                    return;
                }
                if (verification != ModuleValidationStatus.Valid)
                {
                    await HandleFailedVerification(verification);
                }
            });
            
            // Starting makes Update call StartMeasuring.
            State = MeasurementState.Starting;
            Update();
        }
        
        /// <summary>
        /// Cancels the verification token so the flow cannot handle a failure twice, picks dialog
        /// texts for the status, and closes the screen once the dialog returns true.
        /// </summary>
        private async Task HandleFailedVerification(ModuleValidationStatus status)
        {
            if (_verificationTokenSource.IsCancellationRequested == false)
            {
                // The cancellation check above means a token already cancelled by ViewDestroy or
                // an earlier failure shows no dialog here.
                Logger.Singleton.Info(nameof(TakeMeasurementViewModel), $"Handling failed verification status of '{status}'");
                
                // Cancel any other flow
                _verificationTokenSource.Cancel();
                
                var dialogTitle = string.Empty;
                var dialogBody = string.Empty;

                switch (status)
                {
                    case ModuleValidationStatus.Blocked:
                        dialogTitle = Localisation.Verify_Bravodex_Device_Dialog_Blocked_Title;
                        dialogBody = Localisation.Verify_Bravodex_Device_Dialog_Blocked_Subtitle;
                        break;
                    case ModuleValidationStatus.NoDataConnection:
                        dialogTitle = Localisation.Verify_Bravodex_Device_Dialog_No_Data_Title;
                        dialogBody = Localisation.Verify_Bravodex_Device_Dialog_No_Data_Subtitle;
                        break;
                    case ModuleValidationStatus.WrongPassword:
                        dialogTitle = Localisation.Verify_Bravodex_Device_Dialog_Locked_Title;
                        dialogBody = Localisation.Verify_Bravodex_Device_Dialog_Locked_Wrong_Password;
                        break;
                    // Unknown and invalid-serial statuses share the generic failed texts; a status
                    // without a case leaves both strings empty.
                    case ModuleValidationStatus.Unknown:
                    case ModuleValidationStatus.InvalidSerial:
                        dialogTitle = Localisation.Verify_Bravodex_Device_Dialog_Failed_Title;
                        dialogBody = Localisation.Verify_Bravodex_Device_Dialog_Failed_Subtitle;
                        break;
                }

                // The screen closes only when the dialog returns true.
                var success = await _dialogService.ShowOkAsync(dialogTitle, dialogBody);
                if (success) await CloseCommand.ExecuteAsync();
            }
        }
        
        /// <summary>
        /// Recomputes the specific result and warnings of LastMeasurementResult, then hands it to
        /// the Skia controller; the order matters because both warning lists are built from the
        /// specific result.
        /// </summary>
        private void RebuildSkiaResult(bool resetProjection = true)
        {
            try
            {
                Logger.Singleton.Info(nameof(TakeMeasurementViewModel), "Rebuilding Skia Result");
                
                // The early return still runs the finally block, so the view is refreshed even
                // when there is nothing to rebuild.
                if (LastMeasurementResult == null)
                {
                    Logger.Singleton.Warn(nameof(TakeMeasurementViewModel), "LastMeasurementResult is null - nothing to rebuild?");
                    return;
                }

                LastMeasurementResult.SpecificResult = _resultHandler.GetSpecificResult(LastMeasurementResult.Result, LastMeasurementResult.Mode);
                LastMeasurementResult.Warnings = _resultHandler.GetWarnings(LastMeasurementResult.Result, LastMeasurementResult.SpecificResult);
                LastMeasurementResult.ConsolidatedWarnings = _resultHandler.GetConsolidatedWarnings(LastMeasurementResult.Result, LastMeasurementResult.SpecificResult);
                
                SetWarnings(LastMeasurementResult);
                
                // The true argument tells the Skia controller this is a rebuild of the live
                // result; Initialize passes false when showing the earlier measurement under a new
                // layer.
                _skiaMeasurementController.SetResult(LastMeasurementResult, true);

                Logger.Singleton.Info(nameof(TakeMeasurementViewModel), "Rebuilt Skia Result");
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(TakeMeasurementViewModel), "Error rebuilding skia result " + ex.Message);
                Logger.Singleton.LogSilentException(ex);
            }
            finally
            {
                // Runs after success, after an exception and after the early return alike.
                OnRefresh();
            }
        }

        /// <summary>
        /// After the base selection logic, refreshes the ribbon and the three selection-dependent
        /// properties that decide whether the selected point can be ignored or labelled.
        /// </summary>
        protected override void OnPointOrEdgeSelected()
        {
            base.OnPointOrEdgeSelected();

            RefreshRibbon();
            
            RaisePropertyChanged(() => CanToggleIgnorePoint);
            RaisePropertyChanged(() => CurrentIgnorePoint);
            RaisePropertyChanged(() => CanLabelCurrentPoint);
        }
        
        /// <summary>
        /// Saves the path type of this measurement so a later layer can start with it, because the
        /// path type in use changes to a default when layering.
        /// </summary>
        private void SaveLastPathType()
        {
            // We won't know what path type user last used when layering a measurement as path type changes to some default
            var pathType = LastMeasurementResult?.Result?.LastLegPath?.PathType;

            if (pathType == null)
            {
                // Without a last-leg path, the first path's type is used.
                pathType = LastMeasurementResult?.Result?.Paths?.FirstOrDefault()?.PathType;
			}
			else if (pathType == BravodexPathType.LastLeg)
			{
				// When the last leg is a LastLeg path, the second-to-last path is used: paths
				// Dot2Dot, Arc, LastLeg reversed give LastLeg, Arc, Dot2Dot, and skipping one
				// gives Arc.
				pathType = LastMeasurementResult?.Result?.Paths?.ToArray().Reverse().Skip(1).FirstOrDefault()?.PathType;
			}

            // Nothing is saved when no path type was found, so the earlier setting stays.
            if (pathType != null)
            {
                MeasurementModeOptionSettings.LastUsedPathType = pathType.Value;
            }
        }
        
        public void OnBrowserOpenUrl(string url)
        {
            // The browser is opened on a thread-pool task, and the caller does not wait for it.
            _ = Task.Run(() => _browserService.OpenBrowser(url));
        }

        /// <summary>
        /// Flips the stored auto-rotate setting when the compass is supported, then locks or
        /// unlocks the compass datum to match and shows a toast; without compass support only the
        /// unsupported toast and event are shown.
        /// </summary>
        private void OnAutoRotateClicked()
        {
            if (AutoRotateSupported)
            {
                MeasurementModeOptionSettings.TargetModeAutoRotateEnabled = !MeasurementModeOptionSettings.TargetModeAutoRotateEnabled;

                if (MeasurementModeOptionSettings.TargetModeAutoRotateEnabled)
                {
                    // Enabling auto-rotate unlocks the datum reference, and disabling it locks the
                    // datum reference.
                    _compassService.UnlockDatumReference();
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.CompassUnlock);
                }
                else
                {
                    _compassService.LockDatumReference();
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.CompassLock);
                }

                _toastService.Show(MeasurementModeOptionSettings.TargetModeAutoRotateEnabled
                    ? Localisation.Setting_Out_Auto_Rotate_Enabled
                    : Localisation.Setting_Out_Auto_Rotate_Disabled, ToastDuration.Short);
            }
            else
            {
                AnalyticsService.Track(AnalyticsConstants.UserEvents.CompassLockUnsupported);
                _toastService.Show(Localisation.Setting_Out_Auto_Rotate_Unsupported, ToastDuration.Short);
            }
        }

        /// <summary>
        /// The constructor stores its dependencies and passes the shared ones to the base
        /// constructor; no events are subscribed here, since HookupEvents does that.
        /// </summary>
        public TakeMeasurementViewModel(IRibbonFactory ribbonFactory, 
            IRibbonEditService ribbonEditService,
            IRibbonViewService ribbonViewService,
            IRibbonFloorService ribbonFloorService,
            IBluetoothService bluetoothService,
            IBluetoothFirmwareStatusService bluetoothFirmwareStatusService,
            IBluetoothFirmwareDialogService bluetoothFirmwareDialogService,
            IDeviceInfoService deviceInfoService,
            IScreenDimService screenDimService,
            IBackgroundDisconnectService backgroundDisconnectService,
            ICalnoFen deviceController,
            ISkiaMeasurementController skiaMeasurementController,
            IBluetoothBatteryService batteryService,
            IMeasurementController measurementController,
            IDialogService dialogService,
            IMeasurementTrackingService measurementTrackingService,
            IMeasurementResultHandler resultHandler,
            IBrowserService browserService,
            ISaveStateService saveStateService,
            ICoachService coachService,
            IMvxNavigationService navigationService,
            ITargetInformationService targetService,
            ICompassService compassService,
            IToastService toastService,
            IDeepLinkService deepLinkService,
            IThemeService themeService) : base(deviceInfoService, skiaMeasurementController, dialogService, saveStateService, coachService, navigationService)
        {
            _ribbonFactory = ribbonFactory;
            _ribbonEditService = ribbonEditService;
            _ribbonViewService = ribbonViewService;
            _ribbonFloorService = ribbonFloorService;
            _bluetoothService = bluetoothService;
            _bluetoothFirmwareStatusService = bluetoothFirmwareStatusService;
            _bluetoothFirmwareDialogService = bluetoothFirmwareDialogService;
            _batteryService = batteryService;
            _measurementController = measurementController;
            _screenDimService = screenDimService;
            _backgroundDisconnectService = backgroundDisconnectService;
            _measurementTrackingService = measurementTrackingService;
            _resultHandler = resultHandler;
            _browserService = browserService;
            _targetService = targetService;
            _compassService = compassService;
            _toastService = toastService;
            _deepLinkService = deepLinkService;
            _themeService = themeService;
            _deviceController = deviceController;
        }

        public override async Task Initialize()
        {
            // Clears the static cancel flag left by an earlier screen, so it reflects only this
            // measurement.
            DidCancelLastMeasurement = false;
            
            // Timer bar durations depend on the mode, so they are set before the timer events are
            // hooked.
            _measurementController.SetTimerBarDurations(Mode);
            
            HookupEvents();

            Ribbon = _ribbonFactory.Create(this);

            PrimaryButtonTitle = Localisation.Take_Measurement_Button_Finish;
            
            // A new layer shows no draw hint, target mode shows its welcome text, and every other
            // mode shows the empty-drawing hint.
            if (IsLayer)
                DrawHintText = string.Empty;
            else if (Mode == MeasurementMode.Target)
                DrawHintText = Localisation.Target_Mode_Welcome;
            else
                DrawHintText = Localisation.Take_Measurement_Draw_Empty_Hint;

            // A path type from the deep link overrides the default path type from settings.
            var pathType = MeasurementModeOptionSettings.DefaultPathType;
            if (_deepLinkService?.ActiveQuery?.PathType != null)
                pathType = _deepLinkService.ActiveQuery.PathType.Value;


            // Parameter/deeplink pathtype settings
            switch (Mode)
            {
                // Drawing modes use the chosen path type, but a new layer starts on the Null path
                // type; modes without a case keep the controller's current path type.
                case MeasurementMode.Draw2D:
                case MeasurementMode.Draw3D:
                case MeasurementMode.MultiPath:
                    OnChangePathType(IsLayer ? BravodexPathType.Null : pathType);
                    break;
                    
                case MeasurementMode.Trace:
                    OnChangePathType(BravodexPathType.Trace);
                    break;

                case MeasurementMode.Target:
                    OnChangePathType(BravodexPathType.Dot2Dot);
                    break;
            }

            _startTime = DateTime.UtcNow;
            
            // Initialize does not start connecting itself; ViewAppearing calls Update, which
            // starts ConnectToDevice from this state.
            State = MeasurementState.Connecting;
            UpdateTitle();

            await base.Initialize();
            await RaisePropertyChanged(() => CurrentPathType);
            
            if (IsLayer)
            {
                var origin = _themeService.IsDarkMode ? Localisation.Take_Measurement_Subtitle_Layer_Origin_Dark : Localisation.Take_Measurement_Subtitle_Layer_Origin_Light;
                // The earlier measurement is passed to the Skia controller so the new layer is
                // drawn on top of it, and the renderer is put into its origin or first-anchor
                // step.
                Subtitle = IsFloorplanMode ? "_Place your device in the original room, on one side of the anchor door" : origin;
                
                _skiaMeasurementController.SetResult(Parameter?.Current, false);

                if (Renderer is ISkiaLayerRenderer layerRenderer)
                    layerRenderer.NewLayerState = NewLayerState.SetOrigin;

                if (Renderer is FloorPlanRenderer floorplanRenderer)
                    floorplanRenderer.CurrentAddRoomState = AddRoomState.WaitingOnFirstAnchor;
            }
            
            // The paths ribbon opens only in modes that allow path changes; floor plan mode opens
            // the floor ribbon so the title of the path bar is refreshed.
            if (CanChangePath) Ribbon.ShowRibbon(RibbonTypeEnum.Paths, true);
            if (IsFloorplanMode) Ribbon.ShowRibbon(RibbonTypeEnum.Floor_Measure, true); // To refresh path top title
                
            // The action is set only when empty, so one supplied earlier is kept.
            if (ShowPathTypeRibbonAction == null) ShowPathTypeRibbonAction = OnShowPathTypeRibbon;
        }

        /// <summary>
        /// Events are hooked again when the view is created; the -= before each += keeps exactly
        /// one subscription per handler even though Initialize hooked them already.
        /// </summary>
        public override void ViewCreated()
        {
            base.ViewCreated();
            HookupEvents();
        }
        
        /// <summary>
        /// Clears the shown flag and turns off screen dimming and background disconnection for the
        /// measurement, subscribes each handler once, pauses battery polling and starts the
        /// compass; ViewDestroy undoes each of these.
        /// </summary>
        private void HookupEvents()
        {
            _hasShown = false;
            _screenDimService.Disable();
            _backgroundDisconnectService.Disable();

            _ribbonEditService.OnRebuildSkiaResult -= OnRebuildSkiaResult;
            _ribbonEditService.OnRebuildSkiaResult += OnRebuildSkiaResult;
            
            _ribbonViewService.OnProjectionModeChanged -= OnProjectionModeChanged;
            _ribbonViewService.OnProjectionModeChanged += OnProjectionModeChanged;
            
            _bluetoothService.OnConnected -= OnBluetoothDeviceConnected;
            _bluetoothService.OnConnected += OnBluetoothDeviceConnected;
            _bluetoothService.OnError -= OnBluetoothError;
            _bluetoothService.OnError += OnBluetoothError;

            _measurementController.TimerDidChange -= OnMeasurementTimerDidChange;
            _measurementController.TimerDidChange += OnMeasurementTimerDidChange;
            _measurementController.TimerStateDidChange -= OnMeasurementTimerStateChange;
            _measurementController.TimerStateDidChange += OnMeasurementTimerStateChange;
            _measurementController.TimerDidUpdate -= OnMeasurementTimerDidUpdate;
            _measurementController.TimerDidUpdate += OnMeasurementTimerDidUpdate;
            _measurementController.MeasurementResult -= OnMeasurementResult;
            _measurementController.MeasurementResult += OnMeasurementResult;
            _measurementController.MeasurementEvent -= OnMeasurementEvent;
            _measurementController.MeasurementEvent += OnMeasurementEvent;
            _measurementController.MeasurementError -= OnMeasurementError;
            _measurementController.MeasurementError += OnMeasurementError;

            _compassService.ReadingChanged -= OnCompassReadingChanged;
            _compassService.ReadingChanged += OnCompassReadingChanged;

            _targetService.OnHintTextChange -= OnTargetHintTextChanged;
            _targetService.OnHintTextChange += OnTargetHintTextChanged;

            _batteryService.Pause();
            
			_compassService.Start();
        }

        /// <summary>
        /// An async void override; all teardown happens only when the view is finishing, and the
        /// base ViewDestroy runs last.
        /// </summary>
        public override async void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
            {
                // Setting None removes the state a later Update would act on.
                State = MeasurementState.None;

                Ribbon?.Dispose();
                
                _screenDimService.Enable();
                _backgroundDisconnectService.Enable();

                _ribbonEditService.OnRebuildSkiaResult -= OnRebuildSkiaResult;
                _ribbonViewService.OnProjectionModeChanged -= OnProjectionModeChanged;
                _bluetoothService.OnConnected -= OnBluetoothDeviceConnected;
                _bluetoothService.OnError -= OnBluetoothError;
                _measurementController.TimerDidChange -= OnMeasurementTimerDidChange;
                _measurementController.TimerStateDidChange -= OnMeasurementTimerStateChange;
                _measurementController.TimerDidUpdate -= OnMeasurementTimerDidUpdate;
                _measurementController.MeasurementResult -= OnMeasurementResult;
                _measurementController.MeasurementEvent -= OnMeasurementEvent;
                _measurementController.MeasurementError -= OnMeasurementError;

                _compassService.ReadingChanged -= OnCompassReadingChanged;
                _targetService.OnHintTextChange -= OnTargetHintTextChanged;
                
                // Pending verification and state steps are cancelled before the compass and the
                // Bluetooth connection are stopped.
                _verificationTokenSource?.Cancel();
                _updateCancellationSource?.Cancel();
                _compassService?.Stop();
                // Battery polling resumes only after the Bluetooth cancel has completed.
                await _bluetoothService.Cancel(null);
                _batteryService.Resume();
                _dialogService.EnableDialogs();
            }

            // Runs for finishing and non-finishing views alike.
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Marks the screen as closing, waits for open dialogs, drops the result, event and error
        /// handlers, stops the controller and pops back to the mode screen.
        /// </summary>
        protected override async Task Close()
        {
            // A second close request while one is already under way returns at once.
            if (IsClosing) return;

            _measurementIsClosing = true;
            
            await _dialogService.BlockAndAwaitActiveDialogs();

            if (_measurementController != null)
            {
                // The handlers are removed before StopMeasuring, so nothing the controller raises
                // while stopping reaches them.
                _measurementController.MeasurementResult -= OnMeasurementResult;
                _measurementController.MeasurementEvent -= OnMeasurementEvent;
                _measurementController.MeasurementError -= OnMeasurementError;
            }
            
            await StopMeasuring();
            
            // Only a finished measurement carries its result back; cancelled and failed
            // measurements pop back without one.
            if (_measurementHasFinished)
                await PopToWithResult(typeof(MeasurementModeViewModel), LastMeasurementResult, true);
            else
                await PopTo(typeof(MeasurementModeViewModel), true);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            if (!_hasShown)
            {
                _hasShown = true;
                // Update runs on a thread-pool task, so the appearing call does not wait for the
                // state step to begin.
                Task.Run(Update);
            }
        }
        
        /// <summary>
        /// Updates the title for the current state and starts the state's step on a background
        /// task, cancelling any step queued by an earlier Update.
        /// </summary>
        private void Update()
        {
            // Once the measurement is over, nothing is updated or started.
            if (MeasurementIsOver) return;
            
            Logger.Singleton.Trace(nameof(TakeMeasurementViewModel), $"{State}");
            
            // A pending fallback timer is stopped because the new state's title replaces it;
            // UpdateTitle may start a new one.
            stateTimer?.Stop();
            stateTimer = null;
            
            UpdateTitle();
            
            _updateCancellationSource?.Cancel();
            _updateCancellationSource = new CancellationTokenSource();
            var updateToken = _updateCancellationSource.Token;

            _ = Task.Run(async () =>
            {
                await Task.Yield();
                
                // If another Update ran in the meantime, its Cancel makes this one quit, so only
                // the newest state's step runs.
                if (updateToken.IsCancellationRequested) return;

                // Only Verifying, Connecting and Starting start work; other states only get their
                // title.
                switch (State)
                {
                    case MeasurementState.Verifying:
                        await VerifyDevice();
                        break;

                    case MeasurementState.Connecting:
                        await ConnectToDevice();
                        break;

                    case MeasurementState.Starting:
                        await StartMeasuring();
                        break;

                    // no default
                }

            }, _updateCancellationSource.Token);
        }
        
        /// <summary>
        /// Maps each state to a title; None and Done have no case and keep the title they had, and
        /// WaitingToRestart also starts a 1 second timer.
        /// </summary>
        private void UpdateTitle()
        {
            switch (State)
            {
                case MeasurementState.Connecting:
                    Title = Localisation.Take_Measurement_Title_WaitingToConnect;
                    break;

                case MeasurementState.Verifying:
                    Title = Localisation.Take_Measurement_Title_CheckDevice;
                    break;

                case MeasurementState.Starting:
                    Title = Localisation.Take_Measurement_Title_Connecting;
                    break;

                case MeasurementState.WaitingForStartPosition:
                    Title = Localisation.Take_Measurement_Title_PlaceStart;
                    break;

                case MeasurementState.WaitingToMove:
                    Title = Localisation.Take_Measurement_Title_Start;
                    break;

                case MeasurementState.Moving:
                    Title = Localisation.Take_Measurement_Title_Moving;
                    break;

                case MeasurementState.WaitingForRestartPosition:
                    Title = Localisation.Take_Measurement_Title_Wait;
                    break;

                case MeasurementState.WaitingToRestart:
                    Title = Localisation.Take_Measurement_Title_PointCaptured;
                    // After one second StateTimerElapsed replaces the point-captured title with
                    // the continue title, because this state is not Connecting.
                    stateTimer = new Timer(1000);
                    stateTimer.Elapsed += StateTimerElapsed;
                    stateTimer.Start();
                    break;

                case MeasurementState.Failed:
                    Title = Localisation.Take_Measurement_Title_Failed;
                    break;

                // no default
            }
        }
        
        /// <summary>
        /// Raises the flags the ribbon binds to, recomputes the toolbar icons in between, then asks
        /// the ribbon to refresh itself.
        /// </summary>
        private void RefreshRibbon()
        {
            RaisePropertyChanged(() => CanFinishMeasurement);
            RaisePropertyChanged(() => CanShowTools);
            UpdateToolbarIcons();
            RaisePropertyChanged(() => CanChangePath);
            RaisePropertyChanged(() => CanChangeFloorPlanMode);

            Ribbon?.Refresh();
        }
        
        public bool ShouldHideCanvasbuttons
        {
            get
            {
                // While a new layer is still waiting for its origin, the canvas buttons are
                // hidden; otherwise they are hidden in target and floor plan modes and when there
                // is no result.
                if (IsLayer && Renderer is ISkiaLayerRenderer {NewLayerState: NewLayerState.SetOrigin})
                    return true;
                return IsTargetMode || IsFloorplanMode || CurrentSkiaResult == null;
            }
        }

        /// <summary>
        /// Layer mode is detected by the parameter carrying an earlier measurement.
        /// </summary>
        private bool IsLayer => Parameter?.Current != null;
        
        public bool IsTargetMode => BravodexModesHelper.IsTargetMode(Mode);
        public bool IsRibbonEnabled => BravodexModesHelper.IsFloorplanMode(Mode) || BravodexModesHelper.IsLayerAndPathsMode(Mode);
        public bool IsFloorplanMode => BravodexModesHelper.IsFloorplanMode(Mode);
        public bool IsAngleMode => BravodexModesHelper.IsAngleMode(Mode);
        public bool IsDistanceMode => BravodexModesHelper.IsDistanceMode(Mode);

        private bool MeasurementStarted { get; set; }

        /// <summary>
        /// True when the result has at least one layer; with no result the lifted comparison
        /// against null gives false.
        /// </summary>
        public bool HasMoreThanOneLayer => CurrentSkiaResult?.Layers.Count > 0;
        /// <summary>
        /// Floor plan and target modes cannot change view, and other modes can only once a result
        /// allows finishing.
        /// </summary>
        public bool CanChangeView => Mode != MeasurementMode.Floorplan && Mode != MeasurementMode.Target && CanFinishMeasurement;
        public bool DisplayResult => CanFinishMeasurement;
        public bool CanChangePath => BravodexModesHelper.IsLayerAndPathsMode(Mode);
        public bool ChangePathSupported => BravodexModesHelper.IsLayerAndPathsMode(Mode);
        public bool ChangeViewSupported => Mode != MeasurementMode.Floorplan && Mode != MeasurementMode.Target;
        public bool ToolsSupported => !IsFloorplanMode && BravodexModesHelper.IsEditableMode(Mode);
        /// <summary>
        /// Tools need a layer and a finishable result, and are limited to editable modes outside
        /// floor plan mode.
        /// </summary>
        public bool CanShowTools => (CurrentLayer != null) && this.CanFinishMeasurement && !IsFloorplanMode && BravodexModesHelper.IsEditableMode(Mode);
        /// <summary>
        /// A point can be marked ignored only with no edge selected, when it is a default or ignore
        /// point, is not a path start or finish point unless it is the layer's finish point, and is
        /// not on a Null path, in layer-and-paths modes.
        /// </summary>
        public bool CanToggleIgnorePoint => CurrentLayer != null && SelectedEdge == -1 && IsCurrentPointADefaultOrIgnorePoint() && (!IsCurrentPointAPathStartFinishPoint() || GetSelectedLayer()?.Result?.FinishPoint == GetSelectedPoint()) && !IsCurrentPointOnANullPath() && BravodexModesHelper.IsLayerAndPathsMode(Mode);
        public bool CanLabelCurrentPoint => (CurrentLayer != null) && SelectedEdge == -1 && IsCurrentPointADefaultOrIgnorePoint() && !IsCurrentPointOnANullPath() && BravodexModesHelper.IsLayerAndPathsMode(Mode);
        
        public bool CurrentIgnorePoint => IsCurrentPointIgnorePoint();
        public BravodexPathType CurrentPathType => _skiaMeasurementController.CurrentPathType;
        
        public bool HideToolbarBackground => IsTargetMode || IsAngleMode || IsDistanceMode;

        private string _runText;
        public string RunText { get => _runText; set => SetProperty(ref _runText, value); }

        private string _riseText;
        public string RiseText { get => _riseText; set => SetProperty(ref _riseText, value); }

        private string _gradientText;
        public string GradientText { get => _gradientText; set => SetProperty(ref _gradientText, value); }

        private string _angleText;
        public string AngleText { get => _angleText; set => SetProperty(ref _angleText, value); }

        /// <summary>
        /// With no selected point, layer-and-paths modes fall back to the last point of the current
        /// layer, so the ribbon acts on the newest point.
        /// </summary>
        public override Point GetSelectedPoint() => base.GetSelectedPoint() ?? (BravodexModesHelper.IsLayerAndPathsMode(Mode) ? GetSelectedLayer()?.Result?.Points?.LastOrDefault() : null);
        public override MeasurementResultLayer? GetSelectedLayer() => CurrentLayer;

        /// <summary>
        /// Holds the finish point the user asked to ignore while it is still the end of the path;
        /// it is applied on the next restart event.
        /// </summary>
        private BravodexPoint? _pendingIgnorePoint = null; 
        /// <summary>
        /// A point waiting to be ignored already counts as ignored for the ribbon.
        /// </summary>
        protected override bool IsCurrentPointIgnorePoint() => base.IsCurrentPointIgnorePoint() || GetSelectedPoint() == _pendingIgnorePoint;

        /// <summary>
        /// Returns at once in Done, Failed or Connecting, or when the measurement is over, e.g.
        /// after a connection loss moved the state back to Connecting during the verification step.
        /// </summary>
        private async Task StartMeasuring()
        {
            if (!(State != MeasurementState.Done && State != MeasurementState.Failed && State != MeasurementState.Connecting) || MeasurementIsOver) return;

            try
            {
                // A MeasurementInProgressException from here is caught below and only logged.
                var started = await _measurementController.Start(Mode);

                // start was successful; good to go!
                if (started)
                {
                    // On success the Skia controller starts with settings built from the
                    // parameter, and the path type shown on the ribbon is refreshed.
                    MeasurementStarted = true;
                    State = MeasurementState.WaitingForStartPosition;
                    _skiaMeasurementController.Start(MeasurementSettings.Inflate(Parameter));
                    await RaisePropertyChanged(() => CurrentPathType);
                }
                // something went wrong; fail; tell the user
                else if (State != MeasurementState.Connecting)
                {
                    // A failed start shows the unexpected-error dialog and closes only when the
                    // dialog returns true; a failed start while back in Connecting skips this and
                    // falls through to Update.
                    State = MeasurementState.Failed;
                    Logger.Singleton.Error(nameof(TakeMeasurementViewModel), "Failed to start the MeasurementController inside StartMeasuring. Showing dialog and closing.");
                    if (!await _dialogService.ShowOkAsync(Localisation.Measurement_Unexpected_Error_Dialog_Title, Localisation.Measurement_Unexpected_Error_Dialog_Body))
                        return;
                    await (CloseCommand?.ExecuteAsync() ?? Task.CompletedTask);
                    return;
                }
                // After a successful start Update only changes the title; if the state went back
                // to Connecting, Update starts a new connection attempt.
                Update();
            }
            catch (MeasurementInProgressException)
            {
                Logger.Singleton.Error(nameof(TakeMeasurementViewModel), "Measurement tried to start when one is already in progress.");
            }
            
        }
        
        /// <summary>
        /// Stops the measurement controller, marks the state Done, stops the Skia controller and
        /// refreshes the projection flag; Close runs this before popping back.
        /// </summary>
        private async Task StopMeasuring()
        {
            Logger.Singleton.Info(nameof(TakeMeasurementViewModel), "Stopping Measurement");
            await (_measurementController?.Stop() ?? Task.CompletedTask);
            State = MeasurementState.Done;
            _skiaMeasurementController?.Stop();

            await RaisePropertyChanged(() => CanChangeProjection);
        }
        
        private void OnMeasurementTimerDidChange(object? sender, MeasurementTimerDurations durations)
        {
            RaisePropertyChanged(() => TimerDurations);
        }

        /// <summary>
        /// Progress is the elapsed fraction of the total timer duration, clamped to 0 to 1: 2500 of
        /// 10000 ms gives 0.25, and 12000 ms gives 1.
        /// </summary>
        private void OnMeasurementTimerDidUpdate(object? sender, TimeSpan duration)
        {
            var total = (float)TimerDurations.TotalDuration.TotalMilliseconds;
            var current = (float)duration.TotalMilliseconds;

            TimerProgress = MathF.Max(0, MathF.Min(1, current / total));
        }
        
        /// <summary>
        /// The yellow and red timer states replace the title with a pause prompt; other timer
        /// states keep the current title.
        /// </summary>
        private void OnMeasurementTimerStateChange(object? sender, MeasurementTimerState state)
        {
            TimerState = state;
            if (TimerState == MeasurementTimerState.Yellow) Title = Localisation.Take_Measurement_Title_PauseNowYellow;
            if (TimerState == MeasurementTimerState.Red) Title = Localisation.Take_Measurement_Title_PauseNowRed;
        }

        /// <summary>
        /// Handles each new result from the controller: enriches it, stores it, updates warnings,
        /// layer steps, distance values, deep-link projection and targets, then allows finishing.
        /// </summary>
        private void OnMeasurementResult(object? sender, MeasurementControllerResult e)
        {
            var measurementResult = e?.Result;
            
            // Trace paths will generate floor information; but we need to enable the tool
            if (MeasurementModeOptionSettings.TracePathElevation == MeasurementModeOptionSettings.TracePathElevationEnum.TrueHeight && measurementResult?.Result?.HasToolOfType(typeof(BravodexFlightPointZInterpTool)) == false)
                measurementResult.Result?.AddTool(new BravodexFlightPointZInterpTool());
            
            // When adding a layer, the stored result is not replaced here; the steps below still
            // run with this result.
            if (!IsLayer) LastMeasurementResult = e?.Result;

            SetWarnings(measurementResult);
            UpdateLayerState(e);
            CalculateDistanceValues();
            UpdateDeepLinkProjection();
            UpdateTargetState();

            OnPointOrEdgeSelected();
            
            // The first result clears the draw hint and makes Finish available.
            DrawHintText = string.Empty;
            CanFinishMeasurement = true;
            
            RefreshRibbon();
        }

        private void OnCompassReadingChanged(object sender, CompassAlignmentData data)
        {
            // Compass readings turn the target renderer when there is one, and then a redraw is
            // requested.
            TargetRenderer?.OrientationChange(data);

            RaisePropertyChanged(() => Redraw);
        }
        
        /// <summary>
        /// Advances the new-layer step on each result; the floor plan add-room flow runs first
        /// anchor, second anchor, first room point, sampled, done, and this handler takes the steps
        /// after the second anchor.
        /// </summary>
        private void UpdateLayerState(MeasurementControllerResult result)
        {
            if (IsLayer && Renderer is ISkiaLayerRenderer {NewLayerState: not NewLayerState.Done})
            {
                // Any result after the origin step ends the generic new-layer flow.
                Subtitle = string.Empty;
                ((ISkiaLayerRenderer)Renderer).NewLayerState = NewLayerState.Done;
            }

            if (IsLayer && Renderer is FloorPlanRenderer {CurrentAddRoomState: not AddRoomState.Done} floorPlanRenderer)
            {
                switch (floorPlanRenderer.CurrentAddRoomState)
                {
                    case AddRoomState.WaitingOnSecondAnchor:
                        Subtitle = "_Now place the device in the new room, opposite the first anchor point";
                        floorPlanRenderer.CurrentAddRoomState = AddRoomState.WaitingOnFirstRoomPoint;
                        break;
                    
                    case AddRoomState.WaitingOnFirstRoomPoint:
                        Subtitle = "_You can now measure the new room as normal.";
                        floorPlanRenderer.CurrentAddRoomState = AddRoomState.FirstRoomPointSampled;
                        // The last point of this result is stored as the first point of the new
                        // room.
                        floorPlanRenderer.FirstAddRoomPoint = result.Result?.Result?.Points?.LastOrDefault();
                        break;
                    
                    case AddRoomState.FirstRoomPointSampled:
                        Subtitle = string.Empty;
                        floorPlanRenderer.CurrentAddRoomState = AddRoomState.Done;
                        break;
                }
            }
        }
        
        /// <summary>
        /// When a deep link asks for a projection mode that differs from the result's, the
        /// projection is switched and the result rebuilt; nothing happens while either value is
        /// missing.
        /// </summary>
        private void UpdateDeepLinkProjection()
        {
            if (_deepLinkService?.ActiveQuery?.ProjectionMode != null &&
                LastMeasurementResult?.Result?.ProjectionMode != null &&
                LastMeasurementResult!.Result.ProjectionMode != _deepLinkService.ActiveQuery.ProjectionMode)
            {
                SetProjectionMode(_deepLinkService.ActiveQuery.ProjectionMode.Value);
                RebuildSkiaResult();
            }
        }
        
        /// <summary>
        /// In target mode, targets are applied to the latest result, the newest point is checked
        /// against them, and their status is passed to the target renderer.
        /// </summary>
        private void UpdateTargetState()
        {
            if (Mode != MeasurementMode.Target) return;
                
            _targetService.ApplyTargetsTo(LastMeasurementResult?.Result);
            _targetService.CheckLatestPointAgainstTargets();
            TargetRenderer?.SetTargets(_targetService.GetTargetsStatus());
        }

        /// <summary>
        /// The target service sets the subtitle directly through this handler.
        /// </summary>
        private void OnTargetHintTextChanged(object? sender, string text) => Subtitle = text;

        protected override void OnDrawingDataChanged(object? sender, SkiaDrawingEventArgs e)
        {
            // On a projection reset, an angle result switches between the two angle modes
            // according to whether it found separate surfaces.
            if (e.ResetProjection)
            {
                if (e?.Measurement?.SpecificResult is BravodexAngularResult ar)
                {
                    if (Mode == MeasurementMode.AngleBetweenSurfaces && !ar.FlagSeparateSurface)
                        OnSetMeasurementMode(MeasurementMode.AngleBetweenLines);
                    else if (Mode == MeasurementMode.AngleBetweenLines && ar.FlagSeparateSurface)
                        OnSetMeasurementMode(MeasurementMode.AngleBetweenSurfaces);
                }
            }
            
            // The base handler runs first; then the drawing's measurement becomes
            // LastMeasurementResult, which also sets CurrentLayer.
            base.OnDrawingDataChanged(sender, e);
            
            LastMeasurementResult = e.Measurement;

            OnPointOrEdgeSelected();

            RefreshRibbon();
        }

        protected override void OnFloorPlanDataChanged(object sender, FloorPlanEventArgs e)
        {
            base.OnFloorPlanDataChanged(sender, e);
            RefreshRibbon();
        }

        private void OnMeasurementEvent(object sender, BravodexEventArgs e)
        {
            // A stationary event whose status has just changed to waiting to start moving means an
            // anchor point was sampled, which moves the layer and add-room flows one step on.
            BravodexEvent = e;

            // anchor point sampled; increase state
            if (e.Stationary && e.StatusHasChanged && e.Status == StatusFlag.Waiting_to_start_moving)
            {
                CheckTutorial = true; // Lets onboarding coach know we have updated the bravodex event
                
                // For a new layer the sampled origin moves the renderer on to the datum line step.
                if (IsLayer && Renderer is ISkiaLayerRenderer {NewLayerState: NewLayerState.SetOrigin})  
                {
                    Subtitle = _themeService.IsDarkMode ? Localisation.Take_Measurement_Subtitle_Layer_Datum_Line_Dark : Localisation.Take_Measurement_Subtitle_Layer_Datum_Line_Light;
                    LayerRenderer.NewLayerState = NewLayerState.SetDatum;
                    RaisePropertyChanged(() => Redraw);
                }

                // In a floor plan the first door anchor moves the flow to the second anchor.
                if (IsLayer && Renderer is FloorPlanRenderer {CurrentAddRoomState: AddRoomState.WaitingOnFirstAnchor} floorPlanRenderer)
                {
                    Subtitle = "_Now, in the same room, place your device on the other side of the door";
                    floorPlanRenderer.CurrentAddRoomState = AddRoomState.WaitingOnSecondAnchor;
                    RaisePropertyChanged(() => Redraw);
                }
            }

            switch (e.Status)
            {
                // Moving to WaitingToMove also records the start of the measurement with its first
                // path type.
                case StatusFlag.Waiting_to_start_moving:
                    State = MeasurementState.WaitingToMove;
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.StartedMeasurementEvent,
                        (AnalyticsConstants.Properties.PathTypeProperty, e.Result?.Paths?.FirstOrDefault()?.PathType.ToString()),
                        (AnalyticsConstants.Properties.MeasurementTypeProperty, Parameter.MeasurementType.ToFriendlyString()));
                    Update();
                    break;

                case StatusFlag.Waiting_to_restart_moving:
                    State = MeasurementState.WaitingToRestart;
                    Logger.Singleton.Info(nameof(TakeMeasurementViewModel),$"PENDING IGNORE -> {_pendingIgnorePoint}, CURRENTLAYER -> {CurrentLayer}");
                    // A finish point waiting to be ignored is applied now that it is no longer the
                    // end of the path, and the selection is cleared.
                    if (_pendingIgnorePoint != null) ToggleIgnorePoint(_pendingIgnorePoint);
                    SelectedPoint = -1;
                    RaisePropertyChanged(nameof(ShouldHideCanvasbuttons));
                    Update();
                    break;

                case StatusFlag.Waiting_for_valid_first_location:
                    State = MeasurementState.WaitingForStartPosition;
                    Update();
                    break;

                // While waiting for a valid pause location, a moving device is Moving and a
                // stationary one waits for the restart position.
                case StatusFlag.Waiting_for_valid_pause_location:
					// moving
					if (!e.Stationary)
                        State = MeasurementState.Moving;

					// stationary
					else
                        State = MeasurementState.WaitingForRestartPosition;
                    Update();
                    break;

                // no default
            }
        }

        /// <summary>
        /// An async void handler that maps the measurement library's exception to a dialog, then
        /// ends the measurement when the dialog returns true.
        /// </summary>
        private async void OnMeasurementError(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Singleton.Error(nameof(TakeMeasurementViewModel), $"Measurement Error {e.ExceptionObject.GetType()}");

            // ignore if we're closing down
            if (MeasurementIsOver == true) return;

            // The library error is recorded with the measurement id, mode and exception text
            // before any dialog is shown.
            AnalyticsService?.Track(AnalyticsConstants.SystemEvents.LibraryErrorEvent, (AnalyticsConstants.Properties.MeasurementIdProperty, CurrentDrawingData?.Measurement?.Id), (AnalyticsConstants.Properties.MeasurementTypeProperty, CurrentDrawingData?.Measurement?.Mode.ToString()), (AnalyticsConstants.Properties.ReasonProperty, e.ExceptionObject.ToString()));
            
            // Show an error message matching the failure
            var error = e.ExceptionObject;
            
            string title;
            string body;
            
            switch (error)
            {
                case CorruptDataException:
                    title = Localisation.Take_Measurement_Dialog_Bluetooth_Corrupt_Data_Title;
                    body = Localisation.Take_Measurement_Dialog_Bluetooth_Corrupt_Data_Body;
                    break;
                
                case MissingSamplesException:
                    title = Localisation.Take_Measurement_Dialog_Bluetooth_MTU_Unsupported_Title;
                    body = Localisation.Take_Measurement_Dialog_Bluetooth_MTU_Unsupported_Body;
                    break;
                
                case NoDataReceivedException:
                    title = Localisation.Take_Measurement_Dialog_Bluetooth_No_Data_received_Title;
                    body = Localisation.Take_Measurement_Dialog_Bluetooth_No_Data_received_Body;
                    break;
                
                case SaturationAccelException:
                    title = Localisation.Take_Measurement_Dialog_Saturation_Accel_Error_Title;
                    body = Localisation.Take_Measurement_Dialog_Saturation_Accel_Error_Body;
                    break;
                
                case SaturationGyroException:
                    title = Localisation.Take_Measurement_Dialog_Saturation_Gyro_Error_Title;
                    body = Localisation.Take_Measurement_Dialog_Saturation_Gyro_Error_Body;
                    break;
                
                // Any exception type without a case gets the generic unexpected-error texts.
                default:
                    title = Localisation.Measurement_Unexpected_Error_Dialog_Title;
                    body = Localisation.Measurement_Unexpected_Error_Dialog_Body;
                    break;
            }
            
            var success = await _dialogService.ShowOkAsync(title, body);

            if (success)
            {
                Logger.Singleton.Error(nameof(TakeMeasurementViewModel), $"Measurement closing due to error, CanFinishMeasurement={CanFinishMeasurement}");

                // With a result ready, the error ends through Finish, so the result is tracked and
                // returned; without one the screen closes with nothing.
                if (CanFinishMeasurement)
                {
                    // Close using normal finish button
                    await (FinishMeasurementCommand?.ExecuteAsync() ?? Task.CompletedTask);
                }
                else
                {
                    await (CloseCommand?.ExecuteAsync() ?? Task.CompletedTask);
                }
            }
        }
        
        /// <summary>
        /// The message parameter is ignored; any unit change just refreshes the view.
        /// </summary>
        private void OnMeasurementUnitsChangedMessage(MeasuringUnitsChangedMessage _) => OnRefresh();

        private void OnRebuildSkiaResult(object _, bool __) => RebuildSkiaResult();

        /// <summary>
        /// Every projection change also rebuilds the result so warnings and drawing match the new
        /// projection.
        /// </summary>
        protected override void SetProjectionMode(ProjectionModeEnum mode)
        {
            base.SetProjectionMode(mode);
            RebuildSkiaResult();
        }

        private void OnProjectionModeChanged(object _, ProjectionModeEnum mode) => SetProjectionMode(mode);

        /// <summary>
        /// Changes the mode on the view model, the stored result and its inner result, and on the
        /// Skia controller, then redraws.
        /// </summary>
        public void OnSetMeasurementMode(MeasurementMode mode)
        {
            Mode = mode;
            
            if (LastMeasurementResult != null)
            {
                LastMeasurementResult.Mode = mode;

                // Expects Result to be set whenever LastMeasurementResult is.
                LastMeasurementResult.Result.Mode = mode.ToBravodexMode();
            }
            
            _skiaMeasurementController.SetMode(mode);
            
            RaisePropertyChanged(() => Redraw);
        }

        /// <summary>
        /// Invalidates the renderer, re-raises the result, layer and redraw notifications and
        /// refreshes the ribbon.
        /// </summary>
        public void OnRefresh()
        {
            Renderer?.Invalidate();
            RaisePropertyChanged(() => LastMeasurementResult);
            RaisePropertyChanged(() => CurrentLayer);
            RaisePropertyChanged(() => Redraw);
            RefreshRibbon();
        }
        
        private void CalculateDistanceValues()
        {
            // Distance values come from the first layer when layers exist, otherwise from the
            // whole result.
            var layer = LastMeasurementResult?.Layers?.FirstOrDefault() ?? LastMeasurementResult;
            var values = BravodexModesHelper.IsDistanceMode(Mode) ? SkiaLibUtils.CalculateDistanceValues(layer?.Result) : null;

            // Outside distance mode values stay null, which hides the distance panel and leaves
            // the old texts in place.
            DistanceResultIsVisible = values != null;
            if (values == null) return;

            RunText = values.RunText;
            RiseText = values.RiseText;
            GradientText = values.GradientText;
            AngleText = values.AngleText;
        }
        
        public RibbonTypeEnum ToolbarViewRibbonType { get => _toolbarViewRibbonType; private set => SetProperty(ref _toolbarViewRibbonType, value); }
        public RibbonTypeEnum ToolbarPathRibbonType { get => _toolbarPathRibbonType; private set => SetProperty(ref _toolbarPathRibbonType, value);}
        public RibbonTypeEnum ToolbarFloorplanRibbonType { get => _toolbarFloorplanRibbonType; private set => SetProperty(ref _toolbarFloorplanRibbonType, value);}
        public IRibbon? Ribbon { get => _ribbon; private set => SetProperty(ref _ribbon, value);}
        
        /// <summary>
        /// Starting icons for the view, path and floor plan buttons before the first
        /// UpdateToolbarIcons call.
        /// </summary>
        private RibbonTypeEnum _toolbarViewRibbonType = RibbonTypeEnum.View_Plan;
        private RibbonTypeEnum _toolbarPathRibbonType = RibbonTypeEnum.Paths_Dot2Dot;
        private RibbonTypeEnum _toolbarFloorplanRibbonType = RibbonTypeEnum.Floor_ModeWall;
        public FloorPlanMode CurrentFloorPlanMode { get; private set; } = FloorPlanMode.Wall;
        
        private IRibbon? _ribbon;

        /// <summary>
        /// Cross sections, volume and contours are not offered on this screen, so their flags are
        /// false and their commands do nothing.
        /// </summary>
        public bool CanShowCrossSection => false;
        public bool CanShowVolume => false;
        public bool CanShowContours => false;
        public bool IsShowingVolume => false;
        public override bool IsShowingContours => false;
        public bool CanChangeFloorPlanMode => CanFinishMeasurement;

        public Task OnShowCrossSectionCommand(bool viaFab = false) => Task.CompletedTask;
        public void ToggleVolumeView(){}
        public void ToggleContoursView(bool setupRenderer = true){}
        public void SetContourMode(bool is3D) {}
        
        /// <summary>
        /// Picks the view icon from the first applicable option: projection, distance view, circle
        /// or arc, then angles; when none applies the view icon is left as it was.
        /// </summary>
        private void UpdateToolbarIcons()
        {
            if (CanChangeProjection)
            {
                ToolbarViewRibbonType = ProjectionMode switch
                {
                    ProjectionModeEnum.PlanView => RibbonTypeEnum.View_Plan,
                    ProjectionModeEnum.BestFitPlane => RibbonTypeEnum.View_Fit,
                    ProjectionModeEnum.Free3D => RibbonTypeEnum.View_3D,
                    _ => RibbonTypeEnum.None
                };
            }
            else if (CanToggleDistanceMode)
            {
                // The stored distance projection 0 shows the plan icon and 1 the gradient icon;
                // any other value shows none.
                ToolbarViewRibbonType = MeasurementModeOptionSettings.MMO_Distance_Projection switch
                {
                    0 => RibbonTypeEnum.View_Distance_Plan,
                    1 => RibbonTypeEnum.View_Distance_Gradient,
                    _ => RibbonTypeEnum.None
                };
            }
            else if (CanToggleCircleArc)
            {
                ToolbarViewRibbonType = Mode == MeasurementMode.Circle ? RibbonTypeEnum.View_Circle : RibbonTypeEnum.View_Arc;
            }
            else if (CanToggleAngles)
            {
                // AngleBetweenLines maps to the surface icon and any other angle mode to the lines
                // icon.
                ToolbarViewRibbonType = Mode == MeasurementMode.AngleBetweenLines ? RibbonTypeEnum.View_Angle_Surface : RibbonTypeEnum.View_Angle_Lines;
            }
            
            // Unknown floor plan modes fall back to the wall icon.
            ToolbarFloorplanRibbonType = CurrentFloorPlanMode switch
            {
                FloorPlanMode.Window => RibbonTypeEnum.Floor_ModeWindow,
                FloorPlanMode.Door => RibbonTypeEnum.Floor_ModeDoor,
                FloorPlanMode.Wall => RibbonTypeEnum.Floor_ModeWall,
                FloorPlanMode.Stairs => RibbonTypeEnum.Floor_ModeStairs,
                _ => RibbonTypeEnum.Floor_ModeWall
            };

            // Several path types share an icon: both trace types use the trace icon, and straight
            // line, last leg and unknown types use the dot-to-dot icon.
            ToolbarPathRibbonType = CurrentPathType switch
            {
                BravodexPathType.PointsPath => RibbonTypeEnum.Paths_Points,
                BravodexPathType.Null => RibbonTypeEnum.Paths_Null,
                BravodexPathType.Trace => RibbonTypeEnum.Paths_Trace,
                BravodexPathType.SmoothTrace => RibbonTypeEnum.Paths_Trace,
                BravodexPathType.Arc => RibbonTypeEnum.Paths_Arc,
                BravodexPathType.Wall => RibbonTypeEnum.Paths_Wall,
                BravodexPathType.Circle => RibbonTypeEnum.Paths_Circle,
                BravodexPathType.Dot2Dot => RibbonTypeEnum.Paths_Dot2Dot,
                BravodexPathType.StraightLine => RibbonTypeEnum.Paths_Dot2Dot,
                BravodexPathType.LastLeg => RibbonTypeEnum.Paths_Dot2Dot,
                _ => RibbonTypeEnum.Paths_Dot2Dot
            };
        }
        
        /// <summary>
        /// The Skia controller holds the path type; this view model refreshes the ribbon and
        /// redraws so the new type shows at once.
        /// </summary>
        public void OnChangePathType(BravodexPathType pathType)
        {
            _skiaMeasurementController.SetPathType(pathType);
            
            RefreshRibbon();
            
            Renderer?.Invalidate();
            
            RaisePropertyChanged(() => CurrentPathType);
            RaisePropertyChanged(() => LastMeasurementResult);
            RaisePropertyChanged(() => Redraw);
        }

        private void OnShowPathTypeRibbon()
        {
            // The path ribbon opens only in modes where the path can be changed.
            if (!CanChangePath) return;
            Ribbon?.ShowRibbon(RibbonTypeEnum.Paths, true);
        }

        /// <summary>
        /// The finish point of the current layer is not changed right away but marked pending, to
        /// be applied at the next restart; any other point is toggled at once.
        /// </summary>
        public void ToggleIgnorePoint()
        {
            var point = GetSelectedPoint();
            if (point == CurrentLayer?.Result?.FinishPoint)
                TogglePendingIgnorePoint(point);
            else
                ToggleIgnorePoint(point);
        }

        private void ToggleIgnorePoint(Point point)
        {
            // The edit service toggles the point in the selected layer; if a pending point exists
            // it is toggled back to none, otherwise the selection flags are refreshed.
            _ribbonEditService.ToggleIgnorePoint(GetSelectedLayer(), CurrentDrawingData, point, true);
            if (_pendingIgnorePoint != null)
                TogglePendingIgnorePoint(_pendingIgnorePoint);
            else OnPointOrEdgeSelected();

        }

        private void TogglePendingIgnorePoint(Point point)
        {
            // Selecting the same point twice clears it: null to point A gives A, A again gives
            // null, and B while A is pending gives B.
            _pendingIgnorePoint = _pendingIgnorePoint == point ? null : point;
            if (_pendingIgnorePoint != null) _toastService.Show(Localisation.Pending_Ignore_Point_Toast_Message, ToastDuration.Short);
            // The renderer draws the pending point, so it is updated before the redraw.
            SelectableRenderer.PendingIgnorePoint = _pendingIgnorePoint;
            OnPointOrEdgeSelected();
            RaisePropertyChanged(() => Redraw);
        }

        /// <summary>
        /// Each toggle hands the current view state and a callback to the view ribbon service,
        /// which makes the change and calls back into this view model.
        /// </summary>
        public void ToggleViewProjection(ProjectionModeEnum type) =>
            _ribbonViewService.ToggleViewProjection(type, ProjectionMode, CurrentDrawingData, false, Reset, true);
        /// <summary>
        /// The distance toggle refreshes the view through the unit-change handler once it is done.
        /// </summary>
        public void ToggleDistanceView(RibbonTypeEnum type) => _ribbonViewService.ToggleDistanceView(type, () => OnMeasurementUnitsChangedMessage(null), true);
        public void ToggleCircleArcView(RibbonTypeEnum type) => _ribbonViewService.ToggleCircleArcView(type, Mode, OnSetMeasurementMode);
        public void ToggleAngleLinesView(RibbonTypeEnum type) => _ribbonViewService.ToggleAngleLinesView(type, Mode, Reset, OnSetMeasurementMode, true);
        /// <summary>
        /// The floor service applies the mode to the current layer and then calls
        /// OnSetFloorPlanMode.
        /// </summary>
        public void SetFloorPlanMode(FloorPlanMode mode) => _ribbonFloorService.SetFloorPlanMode(mode, CurrentLayer, OnSetFloorPlanMode);

        private void OnSetFloorPlanMode(FloorPlanMode mode)
        {
            // The stored mode decides the floor plan icon, so the ribbon is refreshed after it
            // changes.
            CurrentFloorPlanMode = mode;
            RefreshRibbon();
        }
    }
}
