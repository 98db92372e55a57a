/*
 * Runs the screen that connects to the Bluetooth device passed in as Parameter, checks it and
 * registers it. Appearing subscribes to the Bluetooth service's connected and error events and
 * starts a connection in the background. Disappearing unsubscribes and cancels that connection.
 * Once connected, VerifyAndRegister reads the serial number, checks internet access and asks the
 * device controller to verify the serial; a valid serial goes to Register with a generated
 * pincode. Each failure path tracks an analytics event, usually shows a dialog and closes the
 * screen, while success goes to Finish. The _isRegistering flag keeps the flow from starting
 * twice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Presenters.Hints;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Bluetooth;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Api;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Measurement;

namespace SolsaVel.Core.ViewModels.BravodexDevice
{
    /// <summary>
    /// The platform BLE device arrives as Parameter; its Id and Name are used in logs, in analytics
    /// and in the registration call.
    /// </summary>
    public class ValidateBravodexDeviceViewModel : BaseViewModel<Plugin.BLE.Abstractions.Contracts.IDevice>
    {
        private readonly IBluetoothCharacteristicService _bluetoothCharacteristicService;
        private readonly IBluetoothService _bluetoothService;
        private readonly IConnectivityService _connectivityService;
        private readonly IDialogService _dialogService;
        private readonly ICalnoFen _deviceController;
        private readonly IEncryptionService _encryptionService;
        private readonly IAppStartupService _appStartupService;
        private readonly IMeasurementOnBoardingService _onboardingService;

        /// <summary>
        /// A new source is created by each VerifyAndRegister run. Register reads it directly, so
        /// Register must only run after VerifyAndRegister has set it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set by the first Bluetooth error that closes the screen, so later errors are logged but
        /// do nothing else. Nothing in this class sets it back to false.
        /// </summary>
        private bool _hasFailed = false;

        #region UI

        /// <summary>
        /// Returns true, so a restore after process death closes this screen instead of rebuilding
        /// it. The connection and the progress held in this class's fields would not survive such a
        /// restore.
        /// </summary>
        protected override bool CloseOnRestoreFromProcessDeath => true;

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _subTitle;
        public string Subtitle
        {
            get => _subTitle;
            set => SetProperty(ref _subTitle, value);
        }

        private string _bodyText;
        public string BodyText
        {
            get => _bodyText;
            set => SetProperty(ref _bodyText, value);
        }

        /// <summary>
        /// Moves through the connecting, connected, verifying and registering texts, plus the
        /// failure texts. It is set from background tasks as well as from the UI thread.
        /// </summary>
        private string _statusText;
        public string StatusText
        {
            get => _statusText;
            set => SetProperty(ref _statusText, value);
        }

        #endregion

        public ValidateBravodexDeviceViewModel(IDialogService dialogService,
            ICalnoFen deviceController,
            IEncryptionService encryptionService,
            IConnectivityService connectivityService,
            IBluetoothService bluetoothService,
            IBluetoothCharacteristicService bluetoothCharacteristicService,
            IAppStartupService appStartupService,
            IMvxNavigationService navigationService,
            IMeasurementOnBoardingService onboardingService) : base(navigationService)
        {
            _dialogService = dialogService;
            _deviceController = deviceController;
            _encryptionService = encryptionService;
            _connectivityService = connectivityService;
            _bluetoothService = bluetoothService;
            _bluetoothCharacteristicService = bluetoothCharacteristicService;
            _appStartupService = appStartupService;
            _onboardingService = onboardingService;
        }

        /// <summary>
        /// StatusText starts at the connecting text because ViewAppearing starts the connection as
        /// soon as the view shows.
        /// </summary>
        public override Task Initialize()
        {
            Title = Localisation.Add_Bravodex_Device_Title;
            Subtitle = Localisation.Mod_Checking_Title;
            BodyText = Localisation.Mod_Checking_Explain;
            StatusText = Localisation.Verify_Bravodex_Device_Status_Connecting;

            return base.Initialize();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Cleared on each appearance, so connection failures after returning to this screen
            // are reported again.
            _didManuallyCancel = false;

            // The handlers are attached before Connect starts, so an early connection or error is
            // not missed. ViewDisappeared removes these same handlers.
            _bluetoothService.OnConnected += OnBluetootDeviceConnected;
            _bluetoothService.OnError += OnBluetoothError;

            // Connect runs on a thread-pool task and is not awaited, so ViewAppearing returns at
            // once. The result comes back only through the OnConnected and OnError handlers.
            Task.Run(async () =>
            {
                // Reconnects are turned off, while scans restart and retries follow Bluetooth
                // state changes. The device to connect to is the navigation Parameter.
                await _bluetoothService.Connect(new BLEConnectionSettings()
                {
                    RestartScan = true,
                    RetryOnBLEStateChange = true,
                    AllowReconnect = false,
                    NativeDevice = Parameter
                });
            });
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            // Once set, connection-type failures no longer show a dialog or close the screen.
            _didManuallyCancel = true;
            _bluetoothService.OnConnected -= OnBluetootDeviceConnected;
            _bluetoothService.OnError -= OnBluetoothError;
            // The connection is dropped at once unless Finish set _keepConnectionOnClose after a
            // successful registration. In that case DisconnectImmediately is false and the
            // PassiveDisconnectDuration value applies.
            _bluetoothService?.Cancel(new BLEDisconnectionSettings() { DisconnectImmediately = !_keepConnectionOnClose, PassiveDisconnectDuration = 180000 });
        }

        /// <summary>
        /// VerifyAndRegister runs on a background task without being awaited. A repeated connected
        /// event is absorbed by the _isRegistering check at the start of that method.
        /// </summary>
        private void OnBluetootDeviceConnected(object sender, EventArgs e)
        {
            StatusText = Localisation.Verify_Bravodex_Device_Status_Connected;
            Task.Run(VerifyAndRegister);
        }

        /// <summary>
        /// This is async void because it is an event handler, so no caller observes its exceptions.
        /// Only NoBluetooth and the four connection failures below act; any other reason is only
        /// logged.
        /// </summary>
        private async void OnBluetoothError(object sender, BLEFailEventArgs fail)
        {
            Logger.Singleton.Warn(nameof(ValidateBravodexDeviceViewModel), $"BluetoothService returns fail of type {fail?.Reason}");

            // Only the first handled failure closes the screen, but the warning above is still
            // logged for every error.
            if(_hasFailed)
                return;

            switch (fail.Reason)
            {
                // Unlike the connection failures below, Bluetooth being off is reported even after
                // the user has left the screen.
                case BLEFail.NoBluetooth:
                    {
                        _hasFailed = true;
                        AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent,
                            (AnalyticsConstants.Properties.ModuleIdProperty, Parameter.Id),
                            (AnalyticsConstants.Properties.ModuleNameProperty, Parameter.Name),
                            (AnalyticsConstants.Properties.FailureReasonProperty, "Bluetooth Off"));

                        StatusText = Localisation.Verify_Bravodex_Device_Status_No_Bluetooth;
                        await _dialogService.ShowOkAsync(Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Title, Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Body);
                        await Close();
                        // Releases the guard that VerifyAndRegister checks.
                        _isRegistering = false;
                    }
                    return;
                case BLEFail.ConnectionFailed:
                case BLEFail.ConnectionLost:
                case BLEFail.DeviceNotFound:
                case BLEFail.Timeout:
                    // Skipped once ViewDisappeared has set _didManuallyCancel, so leaving the
                    // screen does not produce a failure dialog.
                    if (_didManuallyCancel == false)
                    {
                        _hasFailed = true;
                        StatusText = Localisation.Verify_Bravodex_Device_Status_Disconnected;
                        await _dialogService.ShowOkAsync(Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title, Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Body);

                        await Close();
                        _isRegistering = false;
                    }
                    break;

            }
        }

        /// <summary>
        /// True between ViewDisappeared and the next ViewAppearing.
        /// </summary>
        private bool _didManuallyCancel = false;

        /// <summary>
        /// True from the start of VerifyAndRegister until an outcome is reached. It guards
        /// VerifyAndRegister, and together with _moduleBeingRegistered it also guards Register.
        /// </summary>
        bool _isRegistering = false;

        /// <summary>
        /// The steps run in a fixed order: read the serial, check internet, verify, then register.
        /// The token is checked between the slow steps, so a cancellation closes the screen instead
        /// of going on.
        /// </summary>
        private async Task VerifyAndRegister()
        {
            if (_isRegistering)
                return;

            _isRegistering = true;
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;

            // Stays empty if the characteristic cannot be obtained or the read is cancelled, and
            // the check below treats that as a failure.
            string serialNumber = string.Empty;

            // BluetoothTask.Run wraps the Bluetooth reads with the token and a label. The serial
            // is passed out through the captured local.
            await BluetoothTask.Run(cancellationToken, "ValidateBravodexDeviceViewModel.VerifyAndRegister", async () =>
            {
                // The handler is cast with as, so a characteristic of another type gives null and
                // the read is skipped.
                var serialCharacteristic = await _bluetoothCharacteristicService.GetBravodexCharacteristic(Parameter, BravodexCharacteristic.SerialNumber, cancellationToken) as Bluetooth.CharacteristicHandlers.SerialNumberCharacteristicHandler;
                if (serialCharacteristic == null || cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                serialNumber = await serialCharacteristic.ReadStringAsync(cancellationToken);
            });


            // An empty serial covers both a failed read and an early return inside the Bluetooth
            // task. No dialog is shown here; the screen simply closes.
            if (string.IsNullOrEmpty(serialNumber) || cancellationToken.IsCancellationRequested)
            {
                AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent,
                    (AnalyticsConstants.Properties.ModuleIdProperty, Parameter.Id),
                    (AnalyticsConstants.Properties.ModuleNameProperty, Parameter.Name),
                    (AnalyticsConstants.Properties.FailureReasonProperty, "No Serial Number"));
                await Close();
                _isRegistering = false;
                return;
            }

            // Internet access is checked before VerifyModule is called; without it the user sees
            // the no-data dialog and the screen closes.
            if (_connectivityService.IsConnected() == false)
            {
                AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent,
                    (AnalyticsConstants.Properties.ModuleIdProperty, Parameter.Id),
                    (AnalyticsConstants.Properties.ModuleNameProperty, Parameter.Name),
                    (AnalyticsConstants.Properties.FailureReasonProperty, "No Internet"));
                await _dialogService.ShowOkAsync(Localisation.Verify_Bravodex_Device_Dialog_No_Data_Title, Localisation.Verify_Bravodex_Device_Dialog_No_Data_Subtitle);
                await Close();
                _isRegistering = false;
                return;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                await Close();
                _isRegistering = false;
                return;
            }

            Logger.Singleton.Info(nameof(ValidateBravodexDeviceViewModel), $"Validating Bravodex '{Parameter.Name}' ({serialNumber}) ");
            StatusText = Localisation.Verify_Bravodex_Device_Status_Verifying;

            // The serial number is the only device data sent for verification, and the returned
            // status chooses the branch below.
            var verificationStatus = await _deviceController.VerifyModule(serialNumber, cancellationToken);

            if (cancellationToken.IsCancellationRequested)
            {
                await Close();
                _isRegistering = false;
                return;
            }

            Logger.Singleton.Info(nameof(ValidateBravodexDeviceViewModel), $"Validation Status: {verificationStatus}");

            // Only Valid continues to Register. Blocked has its own dialog, and any other status
            // goes to default, which tracks the status name as the failure reason.
            switch (verificationStatus)
            {
                case ModuleValidationStatus.Valid:
                    // _isRegistering is still true here, and Register clears it when it reaches an
                    // outcome.
                    await Register(serialNumber);
                    break;
                case ModuleValidationStatus.Blocked:
                    AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent,
                        (AnalyticsConstants.Properties.ModuleIdProperty, Parameter.Id),
                        (AnalyticsConstants.Properties.ModuleNameProperty, Parameter.Name),
                        (AnalyticsConstants.Properties.FailureReasonProperty, "Blocked Device"));
                    await _dialogService.ShowOkAsync(Localisation.Verify_Bravodex_Device_Dialog_Blocked_Title, Localisation.Verify_Bravodex_Device_Dialog_Blocked_Subtitle);
                    await Close();
                    _isRegistering = false;
                    break;
                default:
                    AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent,
                        (AnalyticsConstants.Properties.ModuleIdProperty, Parameter.Id),
                        (AnalyticsConstants.Properties.ModuleNameProperty, Parameter.Name),
                        (AnalyticsConstants.Properties.FailureReasonProperty, verificationStatus.ToString()));
                    await _dialogService.ShowOkAsync(Localisation.Verify_Bravodex_Device_Dialog_Failed_Title, Localisation.Verify_Bravodex_Device_Dialog_Failed_Subtitle);
                    await Close();
                    _isRegistering = false;
                    break;
            }
        }

        /// <summary>
        /// Overridden to null, replacing the base class's back command on this screen.
        /// </summary>
        public override MvxAsyncCommand BackCommand => null;

        /// <summary>
        /// The serial number of the registration in progress. Together with _isRegistering it stops
        /// a second Register call for the same serial.
        /// </summary>
        private string _moduleBeingRegistered = null;

        private async Task Register(string serialNumber)
        {
            // The first call from VerifyAndRegister passes because _moduleBeingRegistered is still
            // null. A second call for the same serial while _isRegistering is true returns at
            // once.
            if (_isRegistering && _moduleBeingRegistered == serialNumber)
                return;

            _moduleBeingRegistered = serialNumber;
            // A new random pincode is made for each attempt and passed to RegisterModule as the
            // password.
            var password = _encryptionService.GenerateRandomPincode(6);

            if (_connectivityService.IsConnected() == false)
            {
                await _dialogService.ShowOkAsync(Localisation.Verify_Bravodex_Device_Dialog_No_Data_Title, Localisation.Verify_Bravodex_Device_Dialog_No_Data_Subtitle);
                await Close();
                _isRegistering = false;
                return;
            }

            // This uses the source created by VerifyAndRegister, which must already have run.
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                await Close();
                _isRegistering = false;
                return;
            }

            Logger.Singleton.Info(nameof(ValidateBravodexDeviceViewModel), $"Registering Bravodex '{Parameter.Name}' ({serialNumber})");
            StatusText = Localisation.Verify_Bravodex_Device_Status_Registering;

            var registration = await _deviceController.RegisterModule(Parameter.Id, serialNumber, password, Parameter.Name, _cancellationTokenSource.Token);

            // Unlike the earlier checks, a cancellation here leaves the screen open and only
            // clears _isRegistering.
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                _isRegistering = false;
                return;
            }

            Logger.Singleton.Info(nameof(ValidateBravodexDeviceViewModel), $"Registration Status: {registration.Status}");

            // On Success, both guards are cleared after Finish has navigated. AlreadyRegistered
            // and the other statuses show a dialog and close the screen first.
            switch (registration.Status)
            {
                case ModuleRegistrationStatus.Success:
                    // Tracked with the module returned by RegisterModule rather than with the
                    // Bluetooth device's Id and Name, along with the current onboarding choice.
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.RegisteredModuleEvent,
                        (AnalyticsConstants.Properties.ModuleNameProperty, registration?.Module?.Name),
                        (AnalyticsConstants.Properties.ModuleIdProperty, registration?.Module?.ID),
                        (AnalyticsConstants.Properties.OnBoardingChoiceProperty, OnBoardingSettings.OnBoardingChoice.ToString()),
                        (AnalyticsConstants.Properties.ContextProperty, AnalyticsConstants.UserEvents.SettingsContextEvent));
                    await Finish(registration.Module);
                    _isRegistering = false;
                    _moduleBeingRegistered = null;
                    break;
                case ModuleRegistrationStatus.AlreadyRegistered:
                    AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent,
                        (AnalyticsConstants.Properties.ModuleIdProperty, Parameter.Id),
                        (AnalyticsConstants.Properties.ModuleNameProperty, Parameter.Name),
                        (AnalyticsConstants.Properties.FailureReasonProperty, "Device Already Registered"));
                    await _dialogService.ShowOkAsync(Localisation.Verify_Bravodex_Device_Dialog_Already_Registered_Title, Localisation.Verify_Bravodex_Device_Dialog_Already_Registered_Subtitle);
                    await Close();
                    _isRegistering = false;
                    _moduleBeingRegistered = null;
                    break;
                default:
                    AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent,
                        (AnalyticsConstants.Properties.ModuleIdProperty, Parameter.Id),
                        (AnalyticsConstants.Properties.ModuleNameProperty, Parameter.Name),
                        (AnalyticsConstants.Properties.FailureReasonProperty, registration.Status.ToString()));
                    await _dialogService.ShowOkAsync(Localisation.Verify_Bravodex_Device_Dialog_Registration_Fail_Title, Localisation.Verify_Bravodex_Device_Dialog_Registration_Fail_Subtitle);
                    await Close();
                    _isRegistering = false;
                    _moduleBeingRegistered = null;
                    break;

            }
        }

        /// <summary>
        /// Set only by Finish, so after a successful registration the Bluetooth link is kept when
        /// the view disappears.
        /// </summary>
        private bool _keepConnectionOnClose = false;
        /// <summary>
        /// Runs on the main thread and picks one of three destinations. It returns to the
        /// measurement screen when onboarding is in measurement, shows the device-added screen when
        /// app startup is complete, and otherwise moves to the next startup stage.
        /// </summary>
        private async Task Finish(BravodexModule module)
        {
            // Set before navigating, so the ViewDisappeared that the navigation triggers does not
            // disconnect immediately.
            _keepConnectionOnClose = true;
            await InvokeOnMainThreadAsync(async () =>
            {
                if (_onboardingService.InMeasurement)
                    await NavigationService.ChangePresentation(new MvxPopPresentationHint(typeof(MeasurementModeViewModel), stack: true));
                else if (_appStartupService.Complete)
                    await NavigationService.Navigate<BravodexDeviceAddedViewModel, BravodexModule>(module);
                else
                    await _appStartupService.GoToNextStage();
            }, forceInvoke: true);
        }
    }
}
