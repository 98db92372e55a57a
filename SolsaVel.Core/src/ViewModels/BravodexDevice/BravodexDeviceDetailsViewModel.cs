/*
 * Drives the details screen for one module, passed in as the navigation parameter. Initialize
 * fills labels and device fields, and creating the view subscribes to events and starts a
 * Bluetooth connection. When the connected event fires, FetchCharacteristicData runs under the
 * shared Bluetooth lock. It reads the firmware version, decides which panels show and, on firmware
 * new enough, puts the data characteristic into config mode and asks for the double tap level,
 * whose reply arrives in OnDataValueUpdated. Commands select, share or remove the module, change
 * its password and set the double tap level, and all but the firmware command are gated by IsBusy.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Api.Requests;
using SolsaVel.Core.Bluetooth;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.Utilities;
using SolsaVel.Core.ViewModels.Common;
using SolsaVel.Core.ViewModels.Dialogs;

namespace SolsaVel.Core.ViewModels.BravodexDevice
{
    /// <summary>
    /// Parameter is the module on show. Its DisplayName, SerialNumber, MacAddress, Password,
    /// IsSelected and IsBorrowed seed the bindable properties. Its Password stays the reference
    /// that the password input is compared against.
    /// </summary>
    public class BravodexDeviceDetailsViewModel : BaseViewModel<BravodexModule>
    {
        #region Services
        private readonly IAccountService _accountService;
        private readonly IExportService _exportService;
        private readonly IDateTimeService _dateTimeService;
        private readonly IDialogService _dialogService;
        private readonly IToastService _toastService;
        private readonly IConnectivityService _connectivityService;
        private readonly IBluetoothService _bluetoothService;
        private readonly IBluetoothCharacteristicService _bluetoothCharacteristicService;
        private readonly IBluetoothBatteryService _bluetoothBatteryService;
        private readonly IEncryptionService _encryptionService;
        private readonly IShareService _shareService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IPreferencesService _preferencesService;
        private readonly IMvxMessenger _messengerService;
        private readonly IFirmwareService _firmwareService;
        private readonly IUserFeatureService _userFeatureService;
        private readonly IBluetoothFirmwareStatusService _bluetoothFirmwareStatusService;
        #endregion

        #region Listeners
        /// <summary>
        /// Replaced by FetchCharacteristicData, OnSubmitPasswordCommand, OnSetDoubleTapLevel and
        /// DoModuleDelete each time they start, and ViewDestroy cancels whichever is current.
        /// DoModuleDelete disposes and nulls it in its finally block, so every read goes through
        /// null-conditional access.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set for the span of the locked fetch, so a second connected event arriving meanwhile
        /// returns at once instead of reading the characteristics twice.
        /// </summary>
        private bool _isFetchingCharacteristicData = false;
        /// <summary>
        /// Held only while a double tap config reply is awaited. OnDataValueUpdated unsubscribes
        /// from it, restores its mode and clears it.
        /// </summary>
        private DataCharacteristicHandler _dataCharacteristicHandler;
        /// <summary>
        /// The data characteristic's mode before it was switched to config, put back once the reply
        /// arrives.
        /// </summary>
        private DataReadMode _previousDataMode;
        /// <summary>
        /// Kept so that ViewCreated subscribes to battery messages only once and a finishing
        /// ViewDestroy can unsubscribe.
        /// </summary>
        private MvvmCross.Plugin.Messenger.MvxSubscriptionToken _batteryEventToken;
        /// <summary>
        /// Set when the firmware update screen is opened. While it is set, the connected handler
        /// skips its firmware status check. ViewAppeared clears it and refreshes the status without
        /// popups on return.
        /// </summary>
        private bool _suppressFirmwarePopups = false;

        #endregion

        #region Constructors
        /// <summary>
        /// Only stores the injected services, and the navigation service goes to the base class.
        /// Nothing is called on them until Initialize and the view lifecycle run.
        /// </summary>
        public BravodexDeviceDetailsViewModel(IDeviceInfoService deviceInfoService, IDateTimeService dateTimeService, IAccountService accountService, IExportService exportService, IDialogService dialogService, IConnectivityService connectivityService, IToastService toastService, IBluetoothService bluetoothService, IBluetoothCharacteristicService bluetoothCharacteristicService, IBluetoothBatteryService bluetoothBatteryService, IShareService shareService, IEncryptionService encryptionService, IMvxMessenger messengerService, IMvxNavigationService navigationService, IPreferencesService preferencesService, IFirmwareService firmwareService, IUserFeatureService userFeatureService, IBluetoothFirmwareStatusService bluetoothFirmwareStatusService) : base(navigationService)
        {
            _accountService = accountService;
            _exportService = exportService;
            _dateTimeService = dateTimeService;
            _dialogService = dialogService;
            _connectivityService = connectivityService;
            _toastService = toastService;
            _bluetoothService = bluetoothService;
            _bluetoothCharacteristicService = bluetoothCharacteristicService;
            _bluetoothBatteryService = bluetoothBatteryService;
            _encryptionService = encryptionService;
            _shareService = shareService;
            _deviceInfoService = deviceInfoService;
            _messengerService = messengerService;
            _preferencesService = preferencesService;
            _firmwareService = firmwareService;
            _userFeatureService = userFeatureService;
            _bluetoothFirmwareStatusService = bluetoothFirmwareStatusService;
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Copies the module's fields into bindable properties and sets the localised labels.
        /// IsSelectedDevice and IsBorrowed are assigned before the button titles because those
        /// titles read the enable flags derived from them.
        /// </summary>
        public override Task Initialize()
        {
            Name = Parameter.DisplayName;

            SerialNumberTitle = Localisation.Bravodex_Device_Details_Serial_Number_Title;
            SerialNumber = Parameter.SerialNumber;

            MacAddress = Parameter.MacAddress;
            MacAddressTitle = Localisation.Bravodex_Device_Details_Mac_Address_Title;

            PasswordInput = Parameter.Password;
            IsSelectedDevice = Parameter.IsSelected;
            IsBorrowed = Parameter.IsBorrowed;

            StatusTextTitle = Localisation.Bravodex_Device_Details_Status_Text_Title;

            FirmwareTitle = Localisation.Bravodex_Device_Details_Firmware_Title;
            FirmwareButtonTitle = Localisation.Bravodex_Device_Details_Firmware_Update_Button;

            BatteryTitle = Localisation.Bravodex_Device_Details_Battery_Title;

            TurnOnModeTitle = Localisation.Bravodex_Device_Details_Turn_On_Mode_Title;
            DoubleTapTitle = Localisation.Bravodex_Device_Details_Double_Tap_Title;

            PasswordTitle = Localisation.Bravodex_Device_Details_Password_Title;
            PasswordHint = Localisation.Bravodex_Device_Details_Password_Hint;

            ExportAvailableTitle = Localisation.Bravodex_Device_Details_Export_Available_Title;

            GeneratePasswordButtonTitle = Localisation.Bravodex_Device_Details_Generate_Password_Button_Title;
            SubmitPasswordButtonTitle = Localisation.Bravodex_Device_Details_Submit_Password_Button_Title;
            // IsBusy is still false here, so a selected module gets the already-selected title and
            // any other module gets the measure title. The title is not recomputed when the flags
            // change later.
            MeasureUsingButtonTitle = MeasureUsingEnabled ? Localisation.Module_MeasureUsingThisDevice : Localisation.Bravodex_Device_Details_Already_Selected_Button_Title;
            ShareButtonTitle = ShareDeviceEnabled ? Localisation.Module_ShareThisDevice : Localisation.Bravodex_Device_Details_Share_Borrowed_Device;
            RemoveButtonTitle = Localisation.Module_RemoveThisDevice;

            return base.Initialize();
        }

        /// <summary>
        /// Removing first means that calling this again, as when the view is recreated, leaves one
        /// subscription per event instead of stacking duplicates.
        /// </summary>
        private void HookupEventHandlers()
        {
            RemoveEventHandlers();
            _bluetoothService.OnConnected += OnBluetoothConnected; // OnBluetoothConnected non-awaited
            _bluetoothService.OnError += OnBluetoothError;
        }

        private void RemoveEventHandlers()
        {
            _bluetoothService.OnConnected -= OnBluetoothConnected; // OnBluetoothConnected non-awaited
            _bluetoothService.OnError -= OnBluetoothError;
        }

        /// <summary>
        /// The connection and error handlers are attached before Connect is called, so the
        /// connected event cannot fire unheard. The status reads connecting until one of those
        /// handlers replaces it.
        /// </summary>
        public override async void ViewCreated()
        {
            base.ViewCreated();

            HookupEventHandlers();

            // The token survives view recreation and only a finishing ViewDestroy clears it, so
            // this check prevents a second battery subscription.
            if (_batteryEventToken == null)
                _batteryEventToken = _messengerService.Subscribe<BluetoothBatteryEventMessage>(OnBatteryEvent);

            StatusText = Localisation.Verify_Bravodex_Device_Status_Connecting;

            // Not awaited. The export value starts as an ellipsis until the background task
            // replaces it.
            FetchExportAvailablity(); // Task.Run

            // bluetooth connect
            BLEConnectionSettings connectionSettings = new BLEConnectionSettings()
            {
                RestartScan = false,
                RetryOnBLEStateChange = true,
                AllowReconnect = false,
                Device = Parameter
            };

            await _bluetoothService.Connect(connectionSettings);
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            // Only a return from the firmware update screen takes this branch. On a first
            // appearance, firmware status is left to the connected handler.
            if (_suppressFirmwarePopups)
            {
                // Do not show or do any popups, we are creating new resources
                _suppressFirmwarePopups = false;
                // Shows the version the firmware status service last recorded, which may be null.
                FirmwareVersion = _bluetoothFirmwareStatusService.CurrentVersion?.Name ?? null;
                BravodexModule module = _accountService.CurrentModule();
                // Uses the Get status call, whereas the connected handler uses the Check call, and
                // both apply to the account's current module.
                ModuleFirmwareStatus status = await _firmwareService.GetModuleFirmwareStatusAsync(module);

                // An available update and a needed repair both enable the update button. Any other
                // status disables it.
                if (status == ModuleFirmwareStatus.UpdateAvailable || status == ModuleFirmwareStatus.NeedsRepair)
                {
                    FirmwareUpdateAvailable = true;
                }
                else
                {
                    FirmwareUpdateAvailable = false;
                }
            }
        }

        /// <summary>
        /// Only a finishing view tears down: it removes the Bluetooth handlers and the battery
        /// subscription, cancels the current operation's token and cancels the Bluetooth
        /// connection. A view that is only being recreated keeps everything, and ViewCreated's
        /// guards keep resubscription single.
        /// </summary>
        public override async void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
            {
                RemoveEventHandlers();
                if (_batteryEventToken != null)
                    _messengerService.Unsubscribe<BluetoothBatteryEventMessage>(_batteryEventToken);
                _batteryEventToken?.Dispose();
                _batteryEventToken = null;

                // Cancels only when a source exists and is not yet cancelled. A null source, such
                // as one already disposed and nulled by DoModuleDelete, makes the condition false.
                if (!_cancellationTokenSource?.IsCancellationRequested ?? false)
                    _cancellationTokenSource?.Cancel();

                await _bluetoothService.Cancel();
            }

            base.ViewDestroy(viewFinishing);
        }
        #endregion

        #region Properties

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _serialNumberTitle;
        public string SerialNumberTitle
        {
            get => _serialNumberTitle;
            set => SetProperty(ref _serialNumberTitle, value);
        }

        private string _serialNumber;
        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }

        private string _macAddressTitle;
        public string MacAddressTitle
        {
            get => _macAddressTitle;
            set => SetProperty(ref _macAddressTitle, value);
        }

        private string _macAddress;
        public string MacAddress
        {
            get => _macAddress;
            set => SetProperty(ref _macAddress, value);
        }

        private string _measureUsingButtonTitle;
        public string MeasureUsingButtonTitle
        {
            get => _measureUsingButtonTitle;
            set => SetProperty(ref _measureUsingButtonTitle, value);
        }

        private string _shareButtonTitle;
        public string ShareButtonTitle
        {
            get => _shareButtonTitle;
            set => SetProperty(ref _shareButtonTitle, value);
        }

        private string _removeButtonTitle;
        public string RemoveButtonTitle
        {
            get => _removeButtonTitle;
            set => SetProperty(ref _removeButtonTitle, value);
        }

        private string _generatePasswordButtonTitle;
        public string GeneratePasswordButtonTitle
        {
            get => _generatePasswordButtonTitle;
            set => SetProperty(ref _generatePasswordButtonTitle, value);
        }

        private string _submitPasswordButtonTitle;
        public string SubmitPasswordButtonTitle
        {
            get => _submitPasswordButtonTitle;
            set => SetProperty(ref _submitPasswordButtonTitle, value);
        }

        private string _passwordTitle;
        public string PasswordTitle
        {
            get => _passwordTitle;
            set => SetProperty(ref _passwordTitle, value);
        }

        private string _passwordHint;
        public string PasswordHint
        {
            get => _passwordHint;
            set => SetProperty(ref _passwordHint, value);
        }

        private string _passwordInput;
        public string PasswordInput
        {
            get => _passwordInput;
            set
            {
                // Also re-raises the two flags derived from the input, so the submit button
                // re-evaluates as the user types.
                SetProperty(ref _passwordInput, value);
                RaisePropertyChanged(() => NewValidPassword);
                RaisePropertyChanged(() => SubmitPasswordEnabled);
            }
        }

        /// <summary>
        /// True only for a non-empty input longer than four characters that differs, by ordinal
        /// comparison, from the module's stored password. With stored password 1234, the input
        /// 12345 qualifies, while 1234 (equal) and 123 (too short) do not.
        /// </summary>
        public bool NewValidPassword
        {
            get => !string.IsNullOrEmpty(_passwordInput) && !string.Equals(Parameter.Password, _passwordInput, StringComparison.Ordinal) && _passwordInput.Length > 4;
        }

        private bool _isBorrowed;
        public bool IsBorrowed
        {
            get => _isBorrowed;
            set
            {
                // A borrowed module can neither be shared nor have its password changed, so both
                // derived flags are re-raised.
                SetProperty(ref _isBorrowed, value);
                RaisePropertyChanged(() => ShareDeviceEnabled);
                RaisePropertyChanged(() => SubmitPasswordEnabled);
            }
        }

        private string _statusTextTitle;
        public string StatusTextTitle
        {
            get => _statusTextTitle;
            set => SetProperty(ref _statusTextTitle, value);
        }

        private string _statusText;
        public string StatusText
        {
            get => _statusText;
            set => SetProperty(ref _statusText, value);
        }

        /// <summary>
        /// Starts true, so the measure button stays disabled until Initialize copies in the real
        /// selection state.
        /// </summary>
        private bool _isSelectedDevice = true;
        public bool IsSelectedDevice
        {
            get => _isSelectedDevice;
            set
            {
                SetProperty(ref _isSelectedDevice, value);
                RaisePropertyChanged(() => MeasureUsingEnabled);
            }
        }


        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Three enable flags derive from IsBusy, so each one is re-raised. The command
                // CanExecute lambdas read the same flags.
                SetProperty(ref _isBusy, value);
                RaisePropertyChanged(() => SubmitPasswordEnabled);
                RaisePropertyChanged(() => MeasureUsingEnabled);
                RaisePropertyChanged(() => ShareDeviceEnabled);
            }
        }

        public bool MeasureUsingEnabled
        {
            // A module already selected for measuring cannot be selected again.
            get => !IsBusy && !IsSelectedDevice;
        }

        public bool ShareDeviceEnabled
        {
            get => !IsBusy && !IsBorrowed;
        }

        public bool SubmitPasswordEnabled
        {
            get => !IsBusy && NewValidPassword && !IsBorrowed;
        }

        private string _firmwareTitle;
        /// <summary>
        /// Title for the Firmware Panel
        /// </summary>
        public string FirmwareTitle
        {
            get => _firmwareTitle;
            set => SetProperty(ref _firmwareTitle, value);
        }

        /// <summary>
        /// Shows an ellipsis until FetchCharacteristicData or ViewAppeared sets a version.
        /// </summary>
        private string _firmwareVersion = "...";
        /// <summary>
        /// The currently used firmware version for the module
        /// </summary>
        public string FirmwareVersion
        {
            get => _firmwareVersion;
            set => SetProperty(ref _firmwareVersion, value);
        }

        private string _firmwareButtonTitle = "...";
        /// <summary>
        /// Title for the Firmware update button
        /// </summary>
        public string FirmwareButtonTitle
        {
            get => _firmwareButtonTitle;
            set => SetProperty(ref _firmwareButtonTitle, value);
        }

        private bool _firmwareUpdateAvailable;
        /// <summary>
        /// True IF a firmware update is available for the module
        /// </summary>
        public bool FirmwareUpdateAvailable
        {
            get => _firmwareUpdateAvailable;
            set => SetProperty(ref _firmwareUpdateAvailable, value);
        }

        private string _batteryTitle;
        /// <summary>
        /// Title for the battery gauge panel
        /// </summary>
        public string BatteryTitle
        {
            get => _batteryTitle;
            set => SetProperty(ref _batteryTitle, value);
        }

        private double _batteryVoltage;
        /// <summary>
        /// The current battery voltage of the module
        /// </summary>
        public double BatteryVoltage
        {
            get => _batteryVoltage;
            set => SetProperty(ref _batteryVoltage, value);
        }

        private string _turnOnModeTitle;
        /// <summary>
        /// Title for the Turn On Mode panel
        /// </summary>
        public string TurnOnModeTitle
        {
            get => _turnOnModeTitle;
            set => SetProperty(ref _turnOnModeTitle, value);
        }

        private string _doubleTapTitle;
        public string DoubleTapTitle
        {
            get => _doubleTapTitle;
            set => SetProperty(ref _doubleTapTitle, value);
        }

        private DoubleTapLevel _doubleTapSensitivity;
        public DoubleTapLevel DoubleTapSensitivity
        {
            get => _doubleTapSensitivity;
            set
            {
                // Every assignment goes through the preference save first, including the Medium
                // fallback and replies from the module. Only levels whose value is not above High
                // are actually stored.
                SaveDoubleTapSensitivityPreference(value);
                if (value == DoubleTapLevel.Rotate)
                    CanChangeDoubleTap = true;
                else
                    CanChangeDoubleTap = true;  // Now always true as we only send supported turn on methods.
                SetProperty(ref _doubleTapSensitivity, value);
            }
        }

        private bool _canChangeDoubleTap;
        public bool CanChangeDoubleTap
        {
            get => _canChangeDoubleTap;
            set => SetProperty(ref _canChangeDoubleTap, value);
        }

        private string _exportAvailableTitle;
        /// <summary>
        /// Title for the Export Available record type
        /// </summary>
        public string ExportAvailableTitle
        {
            get => _exportAvailableTitle;
            set => SetProperty(ref _exportAvailableTitle, value);
        }

        private string _exportAvailableValue = "...";
        /// <summary>
        /// Result of whether export is available on account or not.
        /// </summary>
        public string ExportAvailableValue
        {
            get => _exportAvailableValue;
            set => SetProperty(ref _exportAvailableValue, value);
        }

        /// <summary>
        /// Set by the view and passed to ShareText together with the shared text.
        /// </summary>
        private Rectangle _shareButtonSourceBounds;
        public Rectangle ShareButtonSourceBounds
        {
            get => _shareButtonSourceBounds;
            set => SetProperty(ref _shareButtonSourceBounds, value);
        }

        /// <summary>
        /// Set from the firmware version read in FetchCharacteristicData.
        /// </summary>
        private bool _turnOnModeVisible;
        public bool TurnOnModeVisible
        {
            get => _turnOnModeVisible;
            set => SetProperty(ref _turnOnModeVisible, value);
        }

        /// <summary>
        /// Hidden when the level is Rotate and shown otherwise. It is updated from the module's
        /// reply and after each attempt to set a level.
        /// </summary>
        private bool _doubleTapVisible;
        public bool DoubleTapVisible
        {
            get => _doubleTapVisible;
            set => SetProperty(ref _doubleTapVisible, value);
        }

        #endregion

        #region Commands

        private IMvxAsyncCommand _measureUsingCommand;
        /// <summary>
        /// Each command is created on first access and cached. Its CanExecute reads the same enable
        /// flags the view binds to.
        /// </summary>
        public IMvxAsyncCommand MeasureUsingCommand => _measureUsingCommand ?? (_measureUsingCommand = new MvxAsyncCommand(OnMeasureUsingCommand, () => MeasureUsingEnabled));

        private IMvxAsyncCommand _shareDeviceCommand;
        /// <summary>
        /// Shares the Module Name, Serial and Password
        /// </summary>
        public IMvxAsyncCommand ShareDeviceCommand => _shareDeviceCommand ?? (_shareDeviceCommand = new MvxAsyncCommand(OnShareDeviceCommand, () => ShareDeviceEnabled));

        private IMvxAsyncCommand _removeDeviceCommand;
        /// <summary>
        /// Removes the Module from the account
        /// </summary>
        public IMvxAsyncCommand RemoveDeviceCommand => _removeDeviceCommand ?? (_removeDeviceCommand = new MvxAsyncCommand(OnRemoveDeviceCommand, () => !IsBusy));

        private IMvxAsyncCommand _submitPasswordCommand;
        /// <summary>
        /// Set the Module Password to what is currently inputted
        /// </summary>
        public IMvxAsyncCommand SubmitPasswordCommand => _submitPasswordCommand ?? (_submitPasswordCommand = new MvxAsyncCommand(OnSubmitPasswordCommand, () => SubmitPasswordEnabled));

        private IMvxCommand _generatePasswordCommand;
        /// <summary>
        /// Replaces the current PasswordInput with a new pin
        /// </summary>
        public IMvxCommand GeneratePasswordCommand => _generatePasswordCommand ?? (_generatePasswordCommand = new MvxCommand((OnGeneratePasswordCommand), () => !IsBusy));

        private IMvxAsyncCommand<DoubleTapLevel> _setDoubleTapCommand;
        /// <summary>
        /// Sets the Double Tap Level for module
        /// </summary>
        public IMvxAsyncCommand<DoubleTapLevel> SetDoubleTapCommand => _setDoubleTapCommand ?? (_setDoubleTapCommand = new MvxAsyncCommand<DoubleTapLevel>(OnSetDoubleTapLevel, (e) => CanChangeDoubleTap && !IsBusy));

        private IMvxAsyncCommand _updateFirmwareCommand;

        /// <summary>
        /// Pops the UpdateFirmware Screen if avalibled
        /// </summary>
        public IMvxAsyncCommand UpdateFirmwareCommand => _updateFirmwareCommand ?? (_updateFirmwareCommand = new MvxAsyncCommand(OnUpdateFirmwareCommand));

        #endregion

        #region Events

        private void FetchExportAvailablity()
        {
            // Awaits an already completed task and then assigns the enabled label from a thread
            // pool thread.
            Task.Run(async () =>
            {
                await Task.FromResult(0);
                ExportAvailableValue = Localisation.Common_Enabled;
            });
        }

        /// <summary>
        /// Maps a Bluetooth failure to a status line. Permission and Bluetooth-off failures also
        /// show a dialog. Connection-type failures only update the status and block double tap
        /// changes. Other reasons leave both strings empty, so no dialog appears.
        /// </summary>
        private async void OnBluetoothError(object sender, BLEFailEventArgs e)
        {
            Logger.Singleton.Warn(nameof(BravodexDeviceDetailsViewModel), $"BluetoothService returns fail of type {e?.Reason}");
            string errorText = string.Empty, errorTitle = string.Empty;

            switch (e.Reason)
            {
                case BLEFail.PermissionDenied:
                    // On Android the permission wording concerns location, on other platforms
                    // Bluetooth, for both the dialog and the status line.
                    bool isAndroid = _deviceInfoService.IsAndroid();
                    errorText = isAndroid ? Localisation.Bravodex_Device_Details_Dialog_Location_Denied_Title : Localisation.Bravodex_Device_Details_Dialog_Bluetooth_Denied_Title;
                    errorTitle = isAndroid ? Localisation.Bravodex_Device_Details_Dialog_Location_Denied_Body : Localisation.Bravodex_Device_Details_Dialog_Bluetooth_Denied_Body;
                    StatusText = isAndroid ? Localisation.Verify_Bravodex_Device_Status_No_Location_Permission : Localisation.Verify_Bravodex_Device_Status_No_Bluetooth_Permission;
                    break;
                case BLEFail.NoBluetooth:
                    errorText = Localisation.Bravodex_Device_Details_Dialog_Bluetooth_Off_Title;
                    errorTitle = Localisation.Bravodex_Device_Details_Dialog_Bluetooth_Off_Body;
                    StatusText = Localisation.Verify_Bravodex_Device_Status_No_Bluetooth;
                    break;
                case BLEFail.ScanTimeout:
                case BLEFail.ConnectionLost:
                case BLEFail.Disconnected:
                case BLEFail.ConnectionCancelled:
                case BLEFail.ConnectionFailed:
                    StatusText = Localisation.Verify_Bravodex_Device_Status_Disconnected;
                    // Sending a level needs a live connection, so the double tap command stays
                    // disabled until OnDataValueUpdated sets this again.
                    CanChangeDoubleTap = false;
                    break;
            }


            // Only the permission and Bluetooth-off cases fill both strings.
            if (!string.IsNullOrEmpty(errorText) && !string.IsNullOrEmpty(errorTitle))
            {
                await _dialogService.ShowOkAsync(errorText, errorTitle);
            }
        }

        /// <summary>
        /// Reads the characteristics first and then, unless the firmware screen was opened, checks
        /// firmware status. The update button therefore changes only after the version and panels
        /// are set.
        /// </summary>
        private async void OnBluetoothConnected(object sender, EventArgs e)
        {
            StatusText = Localisation.Verify_Bravodex_Device_Status_Connected;

            await FetchCharacteristicData();

            if (!_suppressFirmwarePopups)
            {
                // The firmware check uses the account's current module, not Parameter.
                BravodexModule module = _accountService.CurrentModule();
                ModuleFirmwareStatus status = await _firmwareService.CheckModuleFirmwareStatusAsync(module, false); // false as we are called within bluetooth.lock

                if (status == ModuleFirmwareStatus.UpdateAvailable || status == ModuleFirmwareStatus.NeedsRepair)
                {
                    FirmwareUpdateAvailable = true;
                }
                else
                {
                    FirmwareUpdateAvailable = false;
                }
            }
        }

        /// <summary>
        /// Inside the named Bluetooth lock, reads the firmware version, sets the turn-on mode panel
        /// from it and, on firmware that supports sensitivity, subscribes to the data
        /// characteristic and sends a double tap level request. After each await it stops if the
        /// token was cancelled or the device is gone. FirmwareVersion and the battery voltage are
        /// set after the lock whether or not the reads completed.
        /// </summary>
        private async Task FetchCharacteristicData()
        {
            // Guard against multiple data fetches
            if (_isFetchingCharacteristicData)
                return;

            _isFetchingCharacteristicData = true;
            // A fresh source for each fetch. A finishing ViewDestroy cancels it and so ends an
            // in-flight read.
            _cancellationTokenSource = new CancellationTokenSource();

            // Declared outside the lambda so the version read under the lock is available to the
            // display step after it. It stays empty if the lock body returns before the read.
            string firmwareString = string.Empty;

            await BluetoothConstants.LockAwait($"{nameof(BravodexDeviceDetailsViewModel)}.{nameof(FetchCharacteristicData)}", async () =>
            {
                if ((_cancellationTokenSource?.IsCancellationRequested ?? false) || _bluetoothService.Device == null)
                    return;

                // Retrieve the firmware
                BaseCharacteristicHandler characteristic = await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.FirmwareVersion, cancellationToken: _cancellationTokenSource.Token);

                if (!(characteristic is FirmwareVersionCharacteristicHandler firmwareCharacteristic) || _cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null)
                    return;

                firmwareString = await firmwareCharacteristic.ReadAsync(cancellationToken: _cancellationTokenSource.Token);

                if (_cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null)
                    return;

                // A version that Versions.IsGreaterThanOrEqualTo ranks at 1.28 or above shows the
                // turn-on mode panel, and any lower version hides it.
                if (Versions.IsGreaterThanOrEqualTo(firmwareString, "1.28"))
                {
                    TurnOnModeVisible = true;
                }
                else
                {
                    TurnOnModeVisible = false;
                }

                bool doubleTapSupported = Versions.IsGreaterThanOrEqualTo(firmwareString, Services.Models.Firmware.FirmwareVersion.DoubleTapSensitivityEnabled.Name);

                // Older firmware cannot report a level, so Medium is assigned, and through the
                // setter Medium is also saved to preferences.
                if (!doubleTapSupported)
                {
                    DoubleTapSensitivity = DoubleTapLevel.Medium;
                }

                // Older firmware stops here, because the command and data characteristics are
                // needed only for the double tap request.
                if (!doubleTapSupported || _cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null)
                    return;

                characteristic = await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.Command, cancellationToken: _cancellationTokenSource.Token);

                CommandCharacteristicHandler commandHandler = characteristic as CommandCharacteristicHandler;

                if (commandHandler == null || _cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null)
                    return;

                DataCharacteristicHandler dataHandler = await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.Data, cancellationToken: _cancellationTokenSource.Token) as DataCharacteristicHandler;

                if (dataHandler == null || _cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null)
                    return;

                // Removing before adding keeps a single subscription if the same handler instance
                // comes back on a later fetch.
                _dataCharacteristicHandler = dataHandler;
                _dataCharacteristicHandler.OnValueUpdated -= OnDataValueUpdated;
                _dataCharacteristicHandler.OnValueUpdated += OnDataValueUpdated;

                // Request the double tap data
                _previousDataMode = _dataCharacteristicHandler.Mode;
                // The previous mode is saved first, so OnDataValueUpdated can restore it after the
                // config reply.
                _dataCharacteristicHandler.Mode = DataReadMode.Config;

                // Updates start before the request is sent, so the reply cannot arrive before
                // anything is listening.
                await _dataCharacteristicHandler?.StartUpdatesAsync();

                // Only whether the send succeeded is known here. The level itself arrives later
                // through OnDataValueUpdated.
                bool status = await commandHandler.RequestDoubleTapLevel(_cancellationTokenSource.Token) == BaseCharacteristicHandler.SUCCESS_CODE;

                Logger.Singleton.Trace(nameof(BravodexDeviceDetailsViewModel), $"Sent request for Double Tap state. Status {status}");
            });

            // Cleared once the lock body has finished, so a later connect can fetch again.
            _isFetchingCharacteristicData = false;

            // A stored progress of 100, or below 1, means no update is partway through, so a real
            // version is shown. For example, progress 40 shows N/A. The version read from the
            // module wins, and the status service's current version is the fallback.
            int updateProgress = AppDeviceSettings.GetFirmwareUpdateProgress(Parameter.ID);
            if (updateProgress == 100 || updateProgress < 1)
            {
                if (!string.IsNullOrWhiteSpace(firmwareString))
                {
                    FirmwareVersion = firmwareString;
                }
                else
                {
                    FirmwareVersion = _bluetoothFirmwareStatusService.CurrentVersion?.Name ?? null;
                }
            }
            else
            {
                FirmwareVersion = "N/A";
            }

            // Seeds the gauge from the last known battery reading, or 0 when there is none. Later
            // readings arrive through OnBatteryEvent.
            BatteryVoltage = BluetoothConstants.CurrentBattery?.Voltage ?? 0;

            Logger.Singleton.Info(nameof(BravodexDeviceDetailsViewModel), $"Device {_bluetoothService.Device?.Name} has Firmware Version: {FirmwareVersion}");
        }

        /// <summary>
        /// Treats the first data update after the config request as the reply. Under the lock it
        /// stops updates. On completion it unsubscribes, restores the previous mode and drops the
        /// handler, so later updates do not reach this method. Only a valid config packet changes
        /// the level.
        /// </summary>
        private async void OnDataValueUpdated(object sender, DataCommandEventArgs e)
        {
            await BluetoothConstants.LockAwait($"{nameof(BravodexDeviceDetailsViewModel)}.{nameof(OnDataValueUpdated)}", () =>
            {
                return _dataCharacteristicHandler?.StopUpdatesAsync();
            }, onCompleted: () =>
            {
                // An update that raced in behind another may find the handler already cleared.
                if (_dataCharacteristicHandler == null)
                    return;
                _dataCharacteristicHandler.OnValueUpdated -= OnDataValueUpdated;
                _dataCharacteristicHandler.Mode = _previousDataMode;
                _dataCharacteristicHandler = null;

            });

            if (e.Data is ConfigDataPacket configData && configData.Valid)
            {
                // Assigning through the setter also saves the level to preferences when it is not
                // above High.
                DoubleTapSensitivity = configData.DoubleTapSensitivity;
                CanChangeDoubleTap = true;
                // Rotate hides the double tap row, and any other level shows it.
                if (DoubleTapSensitivity == DoubleTapLevel.Rotate)
                    DoubleTapVisible = false;
                else
                    DoubleTapVisible = true;

                Logger.Singleton.Trace(nameof(BravodexDeviceDetailsViewModel), $"Recieved Double Tap level of {DoubleTapSensitivity}");
            }
        }

        private void OnBatteryEvent(BluetoothBatteryEventMessage message)
        {
            BatteryVoltage = message.Battery.Voltage;
        }

        /// <summary>
        /// Selects the module on the account by Parameter.Name and closes this screen.
        /// </summary>
        private Task OnMeasureUsingCommand()
        {
            _accountService.SelectDeviceWithName(Parameter.Name);

            return CloseCommand.ExecuteAsync();
        }

        private async Task OnShareDeviceCommand()
        {
            // Repeats the enable check so that a direct call still respects it.
            if (!ShareDeviceEnabled)
                return;

            if (NewValidPassword)
            {
                // A password is inputted but not committed, commit to that password automatically on share.
                await OnSubmitPasswordCommand();
                // After the submit, sharing continues only if the input no longer counts as a new
                // password. Otherwise it returns without sharing.
                if (NewValidPassword)
                    return;
            }

            // A module with no stored password is not shared, and a dialog explains why.
            if (string.IsNullOrEmpty(Parameter.Password))
            {
                await _dialogService.ShowOkAsync(Localisation.Bravodex_Device_Details_Dialog_Share_No_Password_Title, Localisation.Bravodex_Device_Details_Dialog_Share_No_Password_Body);
                return;
            }

            // The share body is formatted with the name, serial number and password in that order.
            await _shareService.ShareText(Localisation.Bravodex_Device_Details_Share_Title, Localisation.Module_DeviceShared, string.Format(Localisation.Bravodex_Device_Details_Share_Body, Parameter.Name, Parameter.SerialNumber, Parameter.Password), ShareButtonSourceBounds);
        }

        /// <summary>
        /// Needs a data connection. If there is none and the disconnected screen does not override,
        /// it shows a dialog and clears IsBusy. On failure, the error dialog is skipped when the
        /// token was cancelled, as happens when the view finishes mid-request.
        /// </summary>
        private async Task OnSubmitPasswordCommand()
        {
            if (!SubmitPasswordEnabled || IsBusy)
                return;

            IsBusy = true;

            if (!await CheckDataConnection())
            {
                await _dialogService.ShowOkAsync(Localisation.Bravodex_Device_Details_Dialog_Submit_Password_No_Internet_Title, Localisation.Bravodex_Device_Details_Dialog_Submit_Password_No_Internet_Body);
                IsBusy = false;
                return;
            }

            // Replaces any earlier source, so a finishing ViewDestroy cancels this request.
            _cancellationTokenSource = new CancellationTokenSource();

            if (await _accountService.ChangeModulePassword(Parameter.SerialNumber, PasswordInput, _cancellationTokenSource.Token))
            {
                Logger.Singleton.Info(nameof(BravodexDeviceDetailsViewModel), $"Changed module password for '{Parameter.SerialNumber}'");
                _toastService.Show(Localisation.Bravodex_Device_Details_Submit_Password_Success_Toast, ToastDuration.Short);
            }
            else
            {
                if (!_cancellationTokenSource.IsCancellationRequested)
                {
                    Logger.Singleton.Error(nameof(BravodexDeviceDetailsViewModel), $"Failed to set module password for module {Parameter.SerialNumber}");
                    await _dialogService.ShowOkAsync(Localisation.Bravodex_Device_Details_Dialog_Submit_Password_Failed_Title, Localisation.Bravodex_Device_Details_Dialog_Submit_Password_Failed_Body);
                }
            }

            // Reached after both success and failure, re-enabling the commands.
            IsBusy = false;

        }

        private void OnGeneratePasswordCommand()
        {
            // Assigning through PasswordInput refreshes NewValidPassword and the submit button for
            // the generated pin.
            PasswordInput = _encryptionService.GenerateRandomPincode(6);
        }

        /// <summary>
        /// Skips while busy or when the requested level already matches. Under the Bluetooth lock
        /// it sends the level. On success it picks a toast by whether the change moves to Rotate,
        /// away from Rotate, or between sensitivities, tracks boot method changes, and stores the
        /// new level. On completion it clears IsBusy and sets the row visibility from the requested
        /// level, even if the send failed.
        /// </summary>
        private async Task OnSetDoubleTapLevel(DoubleTapLevel doubleTapLevel)
        {
            if (IsBusy || doubleTapLevel == DoubleTapSensitivity)
            {
                return;
            }

            if (doubleTapLevel == DoubleTapLevel.NotSet)
            {
                // NotSet resolves to the saved preference, which falls back to Medium.
                doubleTapLevel = GetDoubleTapSensitivityPreference();
            }

            IsBusy = true;
            _cancellationTokenSource = new CancellationTokenSource();

            await BluetoothConstants.LockAwait($"{nameof(BravodexDeviceDetailsViewModel)}.{nameof(FetchCharacteristicData)}", async () =>
            {
                Logger.Singleton.Trace(nameof(BravodexDeviceDetailsViewModel), $"Requesting Double Tap Value to {doubleTapLevel}");

                if (_cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null)
                    return;

                CommandCharacteristicHandler commandHandler = await _bluetoothCharacteristicService.GetBravodexCharacteristic(_bluetoothService.Device, BravodexCharacteristic.Command, cancellationToken: _cancellationTokenSource.Token) as CommandCharacteristicHandler;

                if (commandHandler == null || _cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null)
                    return;

                bool status = await commandHandler.SendDoubleTapLevel(doubleTapLevel, _cancellationTokenSource.Token) == BaseCharacteristicHandler.SUCCESS_CODE;

                if (status)
                {
                    Logger.Singleton.Trace(nameof(BravodexDeviceDetailsViewModel), $"Setting Double Tap Value to {doubleTapLevel} Suceeded");
                    string toastBody;
                    if (doubleTapLevel == DoubleTapLevel.Rotate)
                    {
                        toastBody = Localisation.Bravodex_Device_Details_Rotate_Success_Toast;
                        AnalyticsService.Track(AnalyticsConstants.UserEvents.ChangedModuleBootMethodEvent, (AnalyticsConstants.Properties.BootMethodProperty, AnalyticsConstants.Values.RotateValue));
                    }
                    else if (DoubleTapSensitivity == DoubleTapLevel.Rotate)
                    {
                        toastBody = Localisation.Bravodex_Device_Details_Double_Tap_Activation_Success_Toast;
                        AnalyticsService.Track(AnalyticsConstants.UserEvents.ChangedModuleBootMethodEvent, (AnalyticsConstants.Properties.BootMethodProperty, AnalyticsConstants.Values.DoubleTapValue));

                    }
                    else
                    {
                        toastBody = Localisation.Bravodex_Device_Details_Double_Tap_Success_Toast;
                    }

                    // Stored only after a successful send, and through the setter, so the
                    // preference is updated too.
                    DoubleTapSensitivity = doubleTapLevel;
                    _toastService.Show(toastBody, ToastDuration.Short);
                }
                else
                {
                    Logger.Singleton.Warn(nameof(BravodexDeviceDetailsViewModel), $"Setting Double Tap Value to {doubleTapLevel} Failed!");
                    await _dialogService.ShowOkAsync(Localisation.Bravodex_Device_Details_Double_Tap_Failed_Dialog_Title, Localisation.Bravodex_Device_Details_Double_Tap_Failed_Dialog_Body);
                }
            }, onCompleted: () =>
            {
                IsBusy = false;
                if (doubleTapLevel == DoubleTapLevel.Rotate)
                    DoubleTapVisible = false;
                else
                    DoubleTapVisible = true;
            });
        }

        private void SaveDoubleTapSensitivityPreference(DoubleTapLevel doubleTapLevel)
        {
            // Levels whose value is above High are not saved, so the preference keeps the last
            // level at or below High.
            if (doubleTapLevel <= DoubleTapLevel.High)
            {
                _preferencesService.Set("DoubleTapSensitivity", (int)doubleTapLevel);
            }
        }

        private DoubleTapLevel GetDoubleTapSensitivityPreference()
        {
            // Reads the stored int, defaulting to NotSet. Any value above High, or equal to 0,
            // falls back to Medium. A stored High, for example, returns High.
            int doubleTapLevel = _preferencesService.Get("DoubleTapSensitivity", (int)DoubleTapLevel.NotSet);

            if ((int)DoubleTapLevel.High < doubleTapLevel || doubleTapLevel == 0)
            {
                return DoubleTapLevel.Medium;
            }

            return (DoubleTapLevel)doubleTapLevel;
        }

        /// <summary>
        /// Asks for confirmation first. Confirming runs DoModuleDelete, and cancelling clears
        /// IsBusy, which is not set before the dialog opens.
        /// </summary>
        private Task OnRemoveDeviceCommand()
        {
            if (IsBusy)
                return Task.CompletedTask;
            return _dialogService.ShowConfirmationCancelAsync(Localisation.Select_Bravodex_Device_Remove_Dialog_Title, Localisation.Select_Bravodex_Device_Remove_Dialog_Body, Localisation.Common_Yes, Localisation.Common_Cancel, confirmationAction: async () =>
            {
                await DoModuleDelete();
            }, cancelAction: () =>
            {
                IsBusy = false;
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Deregisters the module, keeping the screen busy for at least one second by awaiting a
        /// delay alongside the request. A non-null response with Status 1 leads to an immediate
        /// Bluetooth disconnect, a toast and closing the screen. Any other response shows an error
        /// dialog. Cancellation ends quietly, other exceptions are logged, and the finally block
        /// clears IsBusy and disposes the source.
        /// </summary>
        private async Task DoModuleDelete()
        {
            IsBusy = true;
            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Check for data connection
                if (!await CheckDataConnection())
                    return;

                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // Awaited together with the request so the wait lasts at least a second. If the
                // token is cancelled, WhenAll throws and the cancellation catch handles it.
                Task delay = Task.Delay(1000, _cancellationTokenSource.Token);

                Task<BaseBravodexResponse<PostDeregisterModuleResponse>> request = _accountService.DeregisterModule(Parameter, _cancellationTokenSource.Token);

                await Task.WhenAll(delay, request);

                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // The request has already finished, so this await only unwraps its result.
                BaseBravodexResponse<PostDeregisterModuleResponse> response = await request;

                if (response != null && response.Status == 1)
                {
                    await _bluetoothService.Cancel(new BLEDisconnectionSettings() { DisconnectImmediately = true });

                    Logger.Singleton.Trace(nameof(BravodexDeviceDetailsViewModel), $"Deregistered module {this.Parameter?.SerialNumber}");
                    _toastService.Show(Localisation.Select_Bravodex_Device_Remove_Toast_Success, ToastDuration.Short);
                    await CloseCommand.ExecuteAsync();
                }
                else
                {
                    Logger.Singleton.Error(nameof(BravodexDeviceDetailsViewModel), $"Failed to deregister module with serial number {this.Parameter?.SerialNumber} for user {this._accountService?.CurrentUser?.ID}. Response was {response?.Status} with message \"{response?.Warning}\"");

                    await _dialogService.ShowOkAsync(Localisation.Common_Error, Localisation.Select_Bravodex_Device_Remove_Error_Dialog_Body);
                }
                // Returning from inside the try block still runs the finally block.
                return;
            }
            catch (OperationCanceledException)
            {
                // Do nothing, just cancel
            }
            catch (Exception ex)
            {
                Logger.Singleton.LogException(ex);
            }
            finally
            {
                IsBusy = false;

                // Nulled after disposal, so ViewDestroy's null-conditional cancel skips it.
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }
            }
        }

        /// <summary>
        /// The flag is set before navigating, so reconnect events skip the firmware check while the
        /// update screen is in use and ViewAppeared refreshes the status on return.
        /// </summary>
        private async Task OnUpdateFirmwareCommand()
        {
            _suppressFirmwarePopups = true;
            await NavigationService.Navigate<UpdateFirmwareViewModel, BravodexModule>(Parameter);
        }
        #endregion

        #region Utility
        /// <summary>
        /// Returns true when connectivity is up. Otherwise it shows the data disconnected screen
        /// and uses the bool that screen returns, treating a null result as not connected.
        /// </summary>
        protected async Task<bool> CheckDataConnection()
        {
            bool isConnected = _connectivityService.IsConnected();

            if (!isConnected)
            {
                BoolReference overriden = await NavigationService.Navigate<DataDisconnectedViewModel, BoolReference>();
                isConnected = overriden?.Value ?? false;
            }

            return isConnected;
        }
        #endregion
    }
}
