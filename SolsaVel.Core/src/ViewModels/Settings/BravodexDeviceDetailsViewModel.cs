/*
 * Drives the settings screen for one registered Bravodex module. It shows fixed rows for name,
 * serial number, MAC address, firmware and a remove button, and inserts turn-on-mode and
 * double-tap rows once the module's firmware has been read. When the view appears, it subscribes
 * to Bluetooth events and starts a connection. On connect it reads firmware status, transfer rate
 * and double-tap level, then decides which rows are visible and editable; on any Bluetooth error
 * it clears that state again. Picker screens return values through OnResultReturned, which writes
 * them to the module's command characteristic. Every command is disabled while IsBusy is set, and
 * each Bluetooth or delete operation replaces the single shared cancellation source, which is
 * cancelled when the view disappears.
 */
using System.Drawing;
using Microsoft.Extensions.Logging.Abstractions;

using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Bluetooth;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Common;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.BravodexDevice;
using SolsaVel.Core.ViewModels.OnBoarding;
using SolsaVel.Core.ViewModels.Settings.Items;
using SolsaVel.Core.Logging;

using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class BravodexDeviceDetailsViewModel : BaseSettingsViewModel<BravodexModule>
    {
        /// <summary>
        /// Shown in the firmware row while the firmware version is still Unknown.
        /// </summary>
        private const string Ellipsis = "...";

        private readonly ICalnoFen _deviceController;
        private readonly IUserAccountController _userAccountController;
        private readonly IDialogService _dialogService;
        private readonly IToastService _toastService;
        private readonly IShareService _shareService;
        private readonly IConnectivityService _connectivityService;
        private readonly IBluetoothService _bluetoothService;
        private readonly IBluetoothCharacteristicService _bluetoothCharacteristicService;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IBluetoothFirmwareStatusService _firmwareStatusService;
        private readonly IBluetoothFirmwareDialogService _firmwareDialogService;
        /// <summary>
        /// Each fetch, set or delete operation overwrites this reference with a new source, so
        /// ViewDisappearing can only cancel the most recently started operation.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;

        /// <summary>
        /// These rows are kept in fields so that UpdateOptionalSettings can find them in Settings
        /// by reference, and so that the property setters can reload their displayed values.
        /// </summary>
        private SettingsItemButton? _buttonSetting;
        private SettingsItemValueCommand? _turnOnMethodSetting;
        private SettingsItemValueCommand? _doubleTapSensitivitySetting;
        private SettingsItemValueCommand? _firmwareSetting;
        private SettingsItemValueCommand? _dataTransferRateSetting;

        private string? _name;
        private string? _serialNumber;
        private string? _macAddress;
        private string? _statusText;

        private IMvxAsyncCommand? _removeDeviceCommand;
        private IMvxAsyncCommand? _setTurnOnMethodCommand;
        private IMvxAsyncCommand? _setDoubleTapCommand;
        private IMvxAsyncCommand? _setTransferRateCommand;
        private IMvxAsyncCommand? _firmwareCommand;

        private readonly TurnOnModeToStringConverter _turnOnValueConverter = new();
        private readonly DoubleTapToStringConverter _doubleTapSensitivityConverter = new();
        private readonly DataTransferRateToStringConverter _dataTransferConverter = new();

        /// <summary>
        /// Guard against re-entry: FetchCharacteristicData returns at once while an earlier run is
        /// still in progress, for example when OnConnected fires again during a read.
        /// </summary>
        private bool _isFetchingCharacteristicData = false;

        /// <summary>
        /// Unknown means nothing has been read yet, or the value was cleared after a Bluetooth
        /// error. In that state the firmware row shows Ellipsis and FirmwareCommand shows the
        /// no-device dialog.
        /// </summary>
        private FirmwareVersion _firmware = FirmwareVersion.Unknown;
        private ModuleFirmwareStatus _firmwareStatus = ModuleFirmwareStatus.Unknown;
        private DoubleTapLevel _doubleTapSensitivity = DoubleTapLevel.Unknown;
        private DataTransferRate _dataTransferRateValue = DataTransferRate.Unknown;
        /// <summary>
        /// Backing field for TurnOnModeChangeable. That property's setter has side effects, so code
        /// that needs them must assign through the property.
        /// </summary>
        private bool _turnOnModeChangeable = false;

        public BravodexDeviceDetailsViewModel(
            IDeviceInfoService deviceInfoService,
            ICalnoFen deviceController,
            IUserAccountController userAccountController,
            IDialogService dialogService,
            IShareService shareService,
            IConnectivityService connectivityService,
            IToastService toastService,
            IBluetoothService bluetoothService,
            IBluetoothCharacteristicService bluetoothCharacteristicService,
            IMvxNavigationService navigationService,
            IBluetoothFirmwareStatusService firmwareStatusService,
            IBluetoothFirmwareDialogService firmwareDialogService) : base(navigationService)
        {
            _deviceController = deviceController;
            _userAccountController = userAccountController;
            _dialogService = dialogService;
            _shareService = shareService;
            _connectivityService = connectivityService;
            _toastService = toastService;
            _bluetoothService = bluetoothService;
            _bluetoothCharacteristicService = bluetoothCharacteristicService;
            _deviceInfoService = deviceInfoService;
            _firmwareStatusService = firmwareStatusService;
            _firmwareDialogService = firmwareDialogService;
        }

        public string? Name { get => _name; set => SetProperty(ref _name, value); }

        public string? SerialNumber { get => _serialNumber; set => SetProperty(ref _serialNumber, value); }

        public string? MacAddress { get => _macAddress; set => SetProperty(ref _macAddress, value); }

        public string? StatusText { get => _statusText; set => SetProperty(ref _statusText, value); }

        public ModuleFirmwareStatus FirmwareStatus { get => _firmwareStatus; set => SetProperty(ref _firmwareStatus, value); }

        /// <summary>
        /// The setter reloads both the double-tap row and the turn-on row, because both rows format
        /// their value from DoubleTapSensitivity.
        /// </summary>
        public DoubleTapLevel DoubleTapSensitivity
        {
            get => _doubleTapSensitivity;
            set
            {
                SetProperty(ref _doubleTapSensitivity, value);

                // The reload tasks are discarded and not awaited, so the setter returns before the
                // rows finish refreshing.
                _ = _doubleTapSensitivitySetting?.ReloadData(true);
                _ = _turnOnMethodSetting?.ReloadData(true);

                RaiseSettingsChangesForAndroid();
            }
        }

        /// <summary>
        /// Assigning through this property reloads the transfer-rate row. FetchCharacteristicData
        /// writes the backing field directly and reloads the row itself.
        /// </summary>
        public DataTransferRate DataTransferRateValue
        {
            get => _dataTransferRateValue;
            set
            {
                SetProperty(ref _dataTransferRateValue, value);
                _ = _dataTransferRateSetting?.ReloadData(true);
                RaiseSettingsChangesForAndroid();
            }
        }

        /// <summary>
        /// UpdateTurnOnMethodProperties sets these three flags together, and OnBluetoothError
        /// clears them. UpdateOptionalSettings reads TurnOnModeVisible and CanChangeDoubleTap to
        /// decide which optional rows exist.
        /// </summary>
        private bool TurnOnModeVisible { get; set; }

        private bool CanChangeDoubleTap { get; set; }

        private bool CanChangeDataTransferAndTimerRate { get; set; }

        /// <summary>
        /// The setter attaches SetTurnOnMethodCommand to the turn-on row only when the value is
        /// true. When it is false the row has no command, so tapping it does nothing;
        /// OnSetTurnOnMethod also checks this flag.
        /// </summary>
        private bool TurnOnModeChangeable
        {
            get => _turnOnModeChangeable;
            set
            {
                _turnOnModeChangeable = value;

                _ = _turnOnMethodSetting?.SetSelectedCommand(value ? SetTurnOnMethodCommand : null);

                RaiseSettingsChangesForAndroid();
            }
        }

        /// <summary>
        /// Each command is created once on first access. Its canExecute returns !IsBusy, and
        /// OnIsBusyUpdated re-evaluates it whenever IsBusy changes.
        /// </summary>
        public IMvxAsyncCommand RemoveDeviceCommand =>
            _removeDeviceCommand ??= new MvxAsyncCommand(OnRemoveDeviceCommand, () => !IsBusy);

        public IMvxAsyncCommand SetTurnOnMethodCommand =>
            _setTurnOnMethodCommand ??= new MvxAsyncCommand(OnSetTurnOnMethod, () => !IsBusy);

        public IMvxAsyncCommand SetDoubleTapCommand =>
            _setDoubleTapCommand ??= new MvxAsyncCommand(OnSetDoubleTapLevel, () => !IsBusy);

        public IMvxAsyncCommand SetTransferRateCommand =>
            _setTransferRateCommand ??= new MvxAsyncCommand(OnSetDataTransferRate, () => !IsBusy);

        public IMvxAsyncCommand FirmwareCommand =>
            _firmwareCommand ??= new MvxAsyncCommand(OnFirmwareCommand, () => !IsBusy);

        /// <summary>
        /// Copies the display fields from the navigation parameter. Parameter must already be set;
        /// a null Parameter throws a NullReferenceException here.
        /// </summary>
        public override Task Initialize()
        {
            Title = Localisation.Bravodex_Device_Details_Title;

            Name = Parameter!.DisplayName;
            SerialNumber = Parameter!.SerialNumber;
            MacAddress = Parameter!.MacAddress;

            return base.Initialize();
        }

        /// <summary>
        /// Raises CanExecuteChanged on all five commands so that bound controls enable or disable
        /// in step with IsBusy.
        /// </summary>
        protected override void OnIsBusyUpdated()
        {
            base.OnIsBusyUpdated();

            (RemoveDeviceCommand as IMvxCommand)?.RaiseCanExecuteChanged();
            (SetTurnOnMethodCommand as IMvxCommand)?.RaiseCanExecuteChanged();
            (SetDoubleTapCommand as IMvxCommand)?.RaiseCanExecuteChanged();
            (SetTransferRateCommand as IMvxCommand)?.RaiseCanExecuteChanged();
            (FirmwareCommand as IMvxCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Creates all the rows but returns only the fixed ones. The turn-on and double-tap rows
        /// stay in fields until UpdateOptionalSettings inserts them after the firmware has been
        /// read.
        /// </summary>
        protected override List<BaseSettingsItem> GenerateSettings()
        {
            _dataTransferRateSetting = new SettingsItemValueCommand(
                Localisation.Bravodex_Device_Details_Transfer_Rate_Title,
                () => _dataTransferConverter.Convert(DataTransferRateValue, default, default, default) as string,
                SetTransferRateCommand);           

            // The turn-on row formats DoubleTapSensitivity with the turn-on converter, so the
            // turn-on mode is expressed as a DoubleTapLevel value such as Rotate.
            _turnOnMethodSetting = new SettingsItemValueCommand(
                Localisation.Bravodex_Device_Details_Turn_On_Mode_Title,
                () => _turnOnValueConverter.Convert(DoubleTapSensitivity, default, default, default) as string,
                SetTurnOnMethodCommand);
           
            _doubleTapSensitivitySetting = new SettingsItemValueCommand(
                Localisation.Bravodex_Device_Details_Double_Tap_Level_Title,
                () => _doubleTapSensitivityConverter.Convert(DoubleTapSensitivity, default, default, default) as string,
                SetDoubleTapCommand);
            
            _buttonSetting = new SettingsItemButton(
                    () => Localisation.Module_RemoveThisDevice,
                    () => ButtonStyle.Negative,
                    RemoveDeviceCommand);

            // The row shows Ellipsis until a real version is stored in _firmware. The
            // null-conditional operator yields null if _firmware is null.
            _firmwareSetting = new SettingsItemValueCommand(
                    Localisation.Bravodex_Device_Details_Firmware_Title,
                    () => _firmware == FirmwareVersion.Unknown ? Ellipsis : _firmware?.DisplayName,
                    FirmwareCommand);

            // Order matters: UpdateOptionalSettings inserts optional rows directly before
            // _buttonSetting, so the remove button must stay the last item. With this list the
            // button is at index 5 before any insertion.
            return new List<BaseSettingsItem>
            {
                new SettingsItemSeparator(),
                new SettingsItemValueCommand(
                    Localisation.Bravodex_Device_Details_Device_Name,
                    () => Name),
                new SettingsItemValueCommand(
                    Localisation.Bravodex_Device_Details_Serial_Number_Title,
                    () => SerialNumber),
                new SettingsItemValueCommand(
                    Localisation.Bravodex_Device_Details_Mac_Address_Title,
                    () => MacAddress),
                _firmwareSetting,
                _buttonSetting
            };
        }

        /// <summary>
        /// Keeps the optional block, which sits between the firmware row and the remove button, in
        /// step with the flags. The turn-on row serves as the marker for the block. Example: with
        /// the base list the button is at index 5; if both flags are true, both rows are inserted
        /// at 5 and the button moves to 7. If only TurnOnModeVisible stays true later, the range of
        /// length 7−5=2 is replaced by one row. If both flags become false, RemoveRange(5, 2)
        /// removes the block.
        /// </summary>
        private void UpdateOptionalSettings()
        {
            List<BaseSettingsItem> additions = new();

            if (TurnOnModeVisible)
            {
                additions.Add(_turnOnMethodSetting!);
            }

            if (CanChangeDoubleTap)
            {
                additions.Add(_doubleTapSensitivitySetting!);
            }

            // IndexOf returns -1 when the turn-on row is not in the list. When it is found,
            // buttonItemIndex minus this index gives the length of the current block.
            int turOnModeItemIndex = Settings!.IndexOf(_turnOnMethodSetting);
            int buttonItemIndex = Settings!.IndexOf(_buttonSetting);

            // If the block is absent and there is nothing to add, none of the branches apply and
            // the list stays unchanged.
            if (turOnModeItemIndex == -1 && additions.Count > 0)
            {
                // Missing the items and we have items to add
                Settings!.InsertRange(buttonItemIndex, additions);
            }
            else if (turOnModeItemIndex != -1 && additions.Count == 0)
            {
                // Have items but none to add
                Settings!.RemoveRange(turOnModeItemIndex, buttonItemIndex - turOnModeItemIndex);
            }
            else if (turOnModeItemIndex != -1 && additions.Count > 0)
            {
                // Swaps the whole existing block for the new additions in a single call; the
                // counts may differ, for example 2 rows replaced by 1.
                Settings!.ReplaceRange(additions, turOnModeItemIndex, buttonItemIndex - turOnModeItemIndex);
            }

            RaiseSettingsChangesForAndroid();
        }

        /// <summary>
        /// Removing the handlers first means a repeated ViewAppeared never subscribes them twice.
        /// Removing a delegate that is not subscribed has no effect on a C# event.
        /// </summary>
        private void HookupEventHandlers()
        {
            RemoveEventHandlers();

            _bluetoothService.OnConnected += OnBluetoothConnected;
            _bluetoothService.OnError += OnBluetoothError;
        }

        private void RemoveEventHandlers()
        {
            _bluetoothService.OnConnected -= OnBluetoothConnected;
            _bluetoothService.OnError -= OnBluetoothError;
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            // Set here as well as in ViewAppeared, so the status already reads "connecting" before
            // the first appearance starts the connection.
            StatusText = Localisation.Verify_Bravodex_Device_Status_Connecting;
        }

        /// <summary>
        /// The handlers are subscribed before the connection starts, so the first OnConnected or
        /// OnError event reaches this view model. Connect runs on the thread pool and is not
        /// awaited; its outcome arrives only through those events.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            HookupEventHandlers();

            StatusText = Localisation.Verify_Bravodex_Device_Status_Connecting;

            _ = Task.Run(() => _bluetoothService.Connect(new()
            {
                RestartScan = false,
                RetryOnBLEStateChange = true,
                Device = Parameter!
            }));
        }

        /// <summary>
        /// The handlers are removed first, so events raised while the connection is being cancelled
        /// no longer update this screen. The Bluetooth cancel call is started on the thread pool
        /// and is not awaited.
        /// </summary>
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();

            RemoveEventHandlers();

            // If the source is null, the null-conditional expression yields null, which does not
            // equal false, so Cancel is skipped. An already cancelled source is also skipped.
            if (_cancellationTokenSource?.IsCancellationRequested == false)
            {
                _cancellationTokenSource?.Cancel();
            }

            _ = Task.Run(() => _bluetoothService.Cancel());
        }

        /// <summary>
        /// Routes picker results by the view model that sent them. Each branch stops listening
        /// before it acts, so one returned result is handled only once.
        /// </summary>
        protected override async Task OnResultReturned(ViewModelResultMessage message)
        {
            if (message?.IsFrom<DataDisconnectedViewModel>() ?? false)
            {
                StopListeningForReturnResults();

                // A true result goes straight to ProcessModuleDeleteRequest and bypasses the
                // connectivity check in DoModuleDelete.
                if (message?.GetResult<bool>() ?? false)
                {
                    await ProcessModuleDeleteRequest();
                }
            }

            if (message?.IsFrom<ChangeTurnOnMethodViewModel>() ?? false)
            {
                StopListeningForReturnResults();

                // An Unknown result leaves the turn-on state untouched. Any other level is applied
                // through UpdateTurnOnMethodProperties, which also recomputes the flags.
                DoubleTapLevel? doubleTapLevel = message?.GetResult<DoubleTapLevel>();
                if (doubleTapLevel != DoubleTapLevel.Unknown)
                {
                    UpdateTurnOnMethodProperties((DoubleTapLevel)doubleTapLevel!);
                }
            }

            if (message?.IsFrom<SettingsListViewModel>() ?? false)
            {
                // SettingsListViewModel serves both the transfer-rate picker and the double-tap
                // picker. The enum type stored in the returned parameters tells which setting the
                // result belongs to.
                ListParameters? result = message.GetParameters<ListParameters>();

                if (result?.ListItemEnumType == typeof(DoubleTapLevel))
                {
                    StopListeningForReturnResults();

                    // OnSetDoubleTapLevel set IsBusy before navigating. SetDoubleTapValue clears
                    // it on every path, including when the value is unchanged.
                    await SetDoubleTapValue(message.GetResult<DoubleTapLevel>());
                }

                if (result?.ListItemEnumType == typeof(DataTransferRate))
                {
                    StopListeningForReturnResults();

                    await SetDataTransferRate(message.GetResult<DataTransferRate>());
                }
            }
        }

        /// <summary>
        /// Example: a BravodexTwo on firmware at or above RotateSupportEnabled, with level Rotate,
        /// ends up with TurnOnModeVisible true but TurnOnModeChangeable and CanChangeDoubleTap
        /// false. The turn-on row is then shown without a command, and the double-tap row is left
        /// out.
        /// </summary>
        private void UpdateTurnOnMethodProperties(DoubleTapLevel level)
        {
            // Assigned first, because the flag calculations below read DoubleTapSensitivity.
            DoubleTapSensitivity = level;

            // The turn-on row is shown for any firmware that is neither Corrupt nor Unknown. It
            // can only be changed from RotateSupportEnabled onward, and never on a BravodexTwo
            // already in Rotate.
            TurnOnModeVisible = _firmware != FirmwareVersion.Corrupt && _firmware != FirmwareVersion.Unknown;
            TurnOnModeChangeable =
                _firmware >= FirmwareVersion.RotateSupportEnabled &&
                !(_firmware!.Sku == BluetoothConstants.BravodexSku.BravodexTwo &&
                    DoubleTapSensitivity == DoubleTapLevel.Rotate);
            // Needs firmware at or above DoubleTapSensitivityEnabled, compared with
            // FirmwareVersion's ordering operators, and is false whenever the level is Rotate,
            // whatever the model.
            CanChangeDoubleTap =
                _firmware >= FirmwareVersion.DoubleTapSensitivityEnabled &&
                !(DoubleTapSensitivity == DoubleTapLevel.Rotate);
            // This holds only for a BravodexTwo when the firmware status service reports IsPro.
            CanChangeDataTransferAndTimerRate =
                (_firmware!.Sku == BluetoothConstants.BravodexSku.BravodexTwo) &&
                _firmwareStatusService.IsPro;
            // Runs after all the flags are set, because it reads TurnOnModeVisible and
            // CanChangeDoubleTap.
            UpdateOptionalSettings();
        }

        /// <summary>
        /// Maps the failure reason to a status text and, for some reasons, a dialog. Whatever the
        /// reason, it then clears all characteristic-derived state. The handler is async void, so
        /// the event raiser does not wait for the dialog.
        /// </summary>
        private async void OnBluetoothError(object? sender, BLEFailEventArgs e)
        {
            Logger.Singleton.Warn(nameof(BravodexDeviceDetailsViewModel), $"BluetoothService returns fail of type {e?.Reason}");

            string dialogTitle = string.Empty;
            string dialogBody = string.Empty;

            // When e is null, no case matches: StatusText keeps its value and no dialog is shown,
            // but the state below is still cleared.
            switch (e?.Reason)
            {
                case BLEFail.PermissionDenied:
                    {
                        // On Android the permission texts refer to location, and elsewhere they
                        // refer to Bluetooth.
                        bool isAndroid = _deviceInfoService.IsAndroid();

                        dialogTitle = isAndroid
                            ? Localisation.Bravodex_Device_Details_Dialog_Location_Denied_Title
                            : Localisation.Bravodex_Device_Details_Dialog_Bluetooth_Denied_Title;
                        dialogBody = isAndroid
                            ? Localisation.Bravodex_Device_Details_Dialog_Location_Denied_Body
                            : Localisation.Bravodex_Device_Details_Dialog_Bluetooth_Denied_Body;

                        StatusText = isAndroid
                            ? Localisation.Verify_Bravodex_Device_Status_No_Location_Permission
                            : Localisation.Verify_Bravodex_Device_Status_No_Bluetooth_Permission;
                    }
                    break;
                case BLEFail.NoBluetooth:
                    dialogTitle = Localisation.Bravodex_Device_Details_Dialog_Bluetooth_Off_Title;
                    dialogBody = Localisation.Bravodex_Device_Details_Dialog_Bluetooth_Off_Body;

                    StatusText = Localisation.Verify_Bravodex_Device_Status_No_Bluetooth;
                    break;

                case BLEFail.ConnectionLost:
                    dialogTitle = Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Title;
                    dialogBody = Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Body;

                    StatusText = Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Title;
                    break;

                // These reasons only change the status text. The dialog title and body stay empty,
                // so no dialog is shown.
                case BLEFail.ConnectionFailed:
                case BLEFail.ConnectionCancelled:
                case BLEFail.Disconnected:
                case BLEFail.ScanTimeout:
                    StatusText = Localisation.Verify_Bravodex_Device_Status_Disconnected;
                    break;
            }

            // On error will just clear out character reads
            _firmware = FirmwareVersion.Unknown;
            // After this reload the firmware row shows Ellipsis again.
            _ = _firmwareSetting?.ReloadData(true);

            // Setting TurnOnModeChangeable to false also removes the command from the turn-on row.
            TurnOnModeVisible = false;
            TurnOnModeChangeable = false;
            CanChangeDoubleTap = false;
            CanChangeDataTransferAndTimerRate = false;

            // With both visibility flags false, this removes the optional block if it is present.
            UpdateOptionalSettings();

            // The dialog appears only for the reasons that set both strings: permission denied,
            // Bluetooth off and connection lost.
            if (!string.IsNullOrEmpty(dialogTitle) && !string.IsNullOrEmpty(dialogBody))
            {
                await _dialogService.ShowOkAsync(dialogTitle, dialogBody);
            }
        }

        private void OnBluetoothConnected(object? sender, EventArgs e)
        {
            StatusText = Localisation.Verify_Bravodex_Device_Status_Connected;

            // The reads run on the thread pool, so the event handler returns at once;
            // FetchCharacteristicData guards against overlapping runs itself.
            _ = Task.Run(FetchCharacteristicData);
        }

        /// <summary>
        /// Reads the firmware status first, then derives the transfer rate and firmware version and
        /// refreshes those rows. Next it reads the double-tap level and applies it. After each
        /// await it stops if the operation was cancelled or the device has gone, so a disconnect
        /// during a read leaves the rest untouched.
        /// </summary>
        private async Task FetchCharacteristicData()
        {
            if (_isFetchingCharacteristicData)
            {
                return;
            }

            if (_bluetoothService.Device == null)
            {
                return;
            }

            _isFetchingCharacteristicData = true;

            try
            {
                // Replaces the shared source, so a ViewDisappearing during these reads cancels
                // them.
                _cancellationTokenSource = new CancellationTokenSource();
               
                // Assigned through the property so that bindings see the new status;
                // OnFirmwareCommand later branches on it.
                FirmwareStatus = await _firmwareStatusService.CheckModuleFirmwareStatusAsync(_cancellationTokenSource.Token);

                if (_cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null)
                {
                    return;
                }

                // Written to the backing fields, bypassing the DataTransferRateValue setter; the
                // rows are reloaded explicitly just below.
                _dataTransferRateValue = _firmwareStatusService.IsHighRate ? DataTransferRate.HighRate : DataTransferRate.LowRate;
                _firmware = _firmwareStatusService.CurrentVersion;

                // Update settings with current firmware
                _ = _firmwareSetting?.ReloadData(true);
                _ = _dataTransferRateSetting?.ReloadData(true);
                RaiseSettingsChangesForAndroid();

                var doubleTapLevel = await _firmwareStatusService.GetCurrentDoubleTapLevelAsync(_cancellationTokenSource.Token);

                if (_cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null)
                {
                    return;
                }

                // This also fills in the optional rows through UpdateOptionalSettings.
                UpdateTurnOnMethodProperties(doubleTapLevel);
            }
            finally
            {
                // Runs on early returns and exceptions alike, so a later OnConnected event can
                // fetch again.
                _isFetchingCharacteristicData = false;
            }
        }

        /// <summary>
        /// Unlike the picker commands, this one does not set IsBusy. The chosen level returns
        /// through the ChangeTurnOnMethodViewModel branch of OnResultReturned.
        /// </summary>
        private Task OnSetTurnOnMethod()
        {
            if (!TurnOnModeChangeable)
            {
                return Task.CompletedTask;
            }

            StartListeningForReturnResults();

            ChangeTurnOnMethodParameter parameter = new ChangeTurnOnMethodParameter(Parameter!, Context.Settings, DoubleTapSensitivity);

            return NavigationService.Navigate<ChangeTurnOnMethodViewModel, ChangeTurnOnMethodParameter>(parameter);
        }

        /// <summary>
        /// Sets IsBusy before navigating. SetDataTransferRate clears it once the picker returns a
        /// result.
        /// </summary>
        private Task OnSetDataTransferRate()
        {
            if (IsBusy)
            {
                return Task.CompletedTask;
            }

            IsBusy = true;

            StartListeningForReturnResults();

            ListParameters listParameter = new(
                Localisation.Bravodex_Device_Details_Transfer_Rate_Options_Title,
                typeof(DataTransferRate));
            // Unknown is hidden, so the picker offers only real rates.
            listParameter.WithIsVisible(item => !Equals(item, DataTransferRate.Unknown));

            return NavigationService.Navigate<SettingsListViewModel, ListParameters>(listParameter);
        }

        private Task OnSetDoubleTapLevel()
        {
            if (IsBusy)
            {
                return Task.CompletedTask;
            }

            IsBusy = true;

            StartListeningForReturnResults();

            ListParameters listParameter = new ListParameters(
                Localisation.Bravodex_Device_Details_Double_Tap_Options_Title,
                typeof(DoubleTapLevel));
            // Hides Unknown and Rotate. Rotate is reached only through the turn-on method screen.
            listParameter.WithIsVisible(item => !Equals(item, DoubleTapLevel.Unknown) && !Equals(item, DoubleTapLevel.Rotate));

            return NavigationService.Navigate<SettingsListViewModel, ListParameters>(listParameter);
        }

        /// <summary>
        /// Example: if the current rate is HighRate and the picker returns HighRate, this returns
        /// at once with IsBusy cleared and sends nothing to the module.
        /// </summary>
        private async Task SetDataTransferRate(DataTransferRate value)
        {
            if (value == DataTransferRateValue || value == DataTransferRate.Unknown)
            {
                IsBusy = false;
                return;
            }

            _cancellationTokenSource = new CancellationTokenSource();

            // The work runs inside BluetoothTask.Run with the new token and a name for logging.
            // The finallyAction passed below clears IsBusy.
            await BluetoothTask.Run(_cancellationTokenSource.Token, nameof(BravodexDeviceDetailsViewModel) + $".{nameof(SetDataTransferRate)}", async () =>
            {
                Logger.Singleton.Info(nameof(BravodexDeviceDetailsViewModel), $"Requesting Data Transfer rate of {value}");

                if (_cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null)
                {
                    return;
                }

                // Aborts when the characteristic service yields anything other than a
                // CommandCharacteristicHandler, including null, or when cancellation or
                // disconnection happened during the lookup.
                if (await _bluetoothCharacteristicService.GetBravodexCharacteristic(
                    _bluetoothService.Device!,
                    BravodexCharacteristic.Command,
                    _cancellationTokenSource?.Token ?? CancellationToken.None) is not CommandCharacteristicHandler commandHandler ||
                    _cancellationTokenSource?.IsCancellationRequested == true ||
                    _bluetoothService.Device == null)
                {
                    return;
                }

                int resultCode = await commandHandler.SendTransferRate(value, _cancellationTokenSource?.Token ?? CancellationToken.None);

                // Only SUCCESS_CODE counts as success. Any other code leaves the stored rate
                // unchanged and shows the failure dialog.
                if (resultCode == BaseCharacteristicHandler.SUCCESS_CODE)
                {
                    Logger.Singleton.Info(nameof(BravodexDeviceDetailsViewModel), $"Setting Transfer Rate to {value} Succeeded");

                    string successMessage =
                        Localisation.Bravodex_Device_Details_Transfer_Rate_Success_Toast;

                    // The setter reloads the transfer-rate row and raises the Android list change.
                    DataTransferRateValue = value;

                    _toastService.Show(successMessage);
                }
                else
                {
                    Logger.Singleton.Warn(nameof(BravodexDeviceDetailsViewModel), $"Setting Data Transfer Rate to {value} Failed! Result Code [{resultCode}]");

                    await _dialogService.ShowOkAsync(
                        Localisation.Bravodex_Device_Details_Transfer_Rate_Failed_Dialog_Title,
                        Localisation.Bravodex_Device_Details_Transfer_Rate_Failed_Dialog_Body);
                }
            },
            finallyAction: (bool succeeded) =>
            {
                IsBusy = false;
            });
        }

        /// <summary>
        /// Follows the same pattern as SetDataTransferRate. An unchanged or Unknown value just
        /// clears IsBusy and returns.
        /// </summary>
        private async Task SetDoubleTapValue(DoubleTapLevel value)
        {
            if (value == DoubleTapSensitivity || value == DoubleTapLevel.Unknown)
            {
                IsBusy = false;
                return;
            }

            _cancellationTokenSource = new CancellationTokenSource();

            await BluetoothTask.Run(_cancellationTokenSource.Token, nameof(BravodexDeviceDetailsViewModel) + $".{nameof(SetDoubleTapValue)}", async () =>
            {
                Logger.Singleton.Info(nameof(BravodexDeviceDetailsViewModel), $"Requesting Double Tap Value to {value}");

                if (_cancellationTokenSource?.IsCancellationRequested == true || _bluetoothService.Device == null)
                {
                    return;
                }

                if (await _bluetoothCharacteristicService.GetBravodexCharacteristic(
                    _bluetoothService.Device!,
                    BravodexCharacteristic.Command,
                    _cancellationTokenSource?.Token ?? CancellationToken.None) is not CommandCharacteristicHandler commandHandler ||
                    _cancellationTokenSource?.IsCancellationRequested == true ||
                    _bluetoothService.Device == null)
                {
                    return;
                }

                int resultCode = await commandHandler.SendDoubleTapLevel(value, _cancellationTokenSource?.Token ?? CancellationToken.None);

                if (resultCode == BaseCharacteristicHandler.SUCCESS_CODE)
                {
                    Logger.Singleton.Info(nameof(BravodexDeviceDetailsViewModel), $"Setting Double Tap Value to {value} Succeeded");

                    string successMessage =
                        Localisation.Bravodex_Device_Details_Double_Tap_Success_Toast;

                    // The setter reloads the double-tap and turn-on rows. The visibility flags are
                    // not recomputed here.
                    DoubleTapSensitivity = value;

                    _toastService.Show(successMessage);
                }
                else
                {
                    Logger.Singleton.Warn(nameof(BravodexDeviceDetailsViewModel), $"Setting Double Tap Value to {value} Failed! Result Code [{resultCode}]");

                    await _dialogService.ShowOkAsync(
                        Localisation.Bravodex_Device_Details_Double_Tap_Failed_Dialog_Title,
                        Localisation.Bravodex_Device_Details_Double_Tap_Failed_Dialog_Body);
                }
            },
            finallyAction: (bool succeeded) =>
            {
                IsBusy = false;
            });
        }

        /// <summary>
        /// Asks for confirmation. Yes runs DoModuleDelete and Cancel clears IsBusy; this method
        /// itself never sets IsBusy.
        /// </summary>
        private Task OnRemoveDeviceCommand()
        {
            if (IsBusy)
            {
                return Task.CompletedTask;
            }

            return _dialogService.ShowConfirmationCancelAsync(
                Localisation.Select_Bravodex_Device_Remove_Dialog_Title,                
                Localisation.Select_Bravodex_Device_Remove_Dialog_Body,
                Localisation.Common_Yes,
                Localisation.Common_Cancel,
                DialogIcon.None,
                async () => await DoModuleDelete(),
                () =>
                {
                    IsBusy = false;
                    return Task.CompletedTask;
                },
                okButtonStyle: ButtonStyle.Positive);
        }

        /// <summary>
        /// When offline, CheckDataConnection opens the disconnected screen and returns false. A
        /// true result from that screen continues the delete through OnResultReturned.
        /// </summary>
        private async Task DoModuleDelete()
        {
            bool hasConnection = await CheckDataConnection();
            if (!hasConnection)
            {
                return;
            }

            await ProcessModuleDeleteRequest();
        }

        /// <summary>
        /// The deregister request is awaited together with a one-second delay, so the busy state
        /// lasts at least a second. For example, a request taking 200 ms still shows busy for about
        /// 1000 ms, while one taking 3 s ends after 3 s.
        /// </summary>
        private async Task ProcessModuleDeleteRequest()
        {
            try
            {
                IsBusy = true;

                _cancellationTokenSource = new CancellationTokenSource();

                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                var minWaitTask = Task.Delay(1000, _cancellationTokenSource.Token);
                var request = _deviceController.DeregisterModule(Parameter!, _cancellationTokenSource.Token);

                // If the delay is cancelled, an OperationCanceledException is thrown here and
                // swallowed by the empty catch below. If the request itself throws, the general
                // catch logs the exception.
                await Task.WhenAll(minWaitTask, request);

                // A cancellation during the wait stops the flow before the disconnect and the
                // screen close.
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // The request task has already completed by this point, so awaiting it again just
                // reads its result.
                if (await request)
                {
                    // Disconnects immediately before the screen closes.
                    await _bluetoothService.Cancel(new()
                    {
                        DisconnectImmediately = true
                    });

                    Logger.Singleton.Warn(nameof(BravodexDeviceDetailsViewModel), $"Deregistered module {Parameter?.SerialNumber}");

                    _toastService.Show(Localisation.Select_Bravodex_Device_Remove_Toast_Success);

                    await CloseCommand.ExecuteAsync();
                }
                else
                {
                    Logger.Singleton.Error(nameof(BravodexDeviceDetailsViewModel), $"Failed to deregister module with serial number {Parameter?.SerialNumber} for user {_userAccountController?.CurrentUser?.ID}");

                    await _dialogService.ShowOkAsync(Localisation.Common_Error, Localisation.Select_Bravodex_Device_Remove_Error_Dialog_Body);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.Singleton.LogException(ex);
            }
            finally
            {
                // Always clears busy and disposes the source. Setting the field to null makes
                // ViewDisappearing skip cancelling it.
                IsBusy = false;
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Checked in order: unknown firmware shows the no-device dialog, NeedsRepair goes to the
        /// firmware dialog service, UpdateAvailable shows a confirmation whose positive button
        /// shares desktop update instructions, and any other status shows the no-update dialog.
        /// </summary>
        private async Task OnFirmwareCommand()
        {
            if (_firmware == FirmwareVersion.Unknown)
            {
                await _dialogService.ShowOkAsync(Localisation.Bravodex_Device_Details_No_Device, Localisation.Bravodex_Device_Details_No_Device_Firmware_Description);
            }
            else if (FirmwareStatus == ModuleFirmwareStatus.NeedsRepair)
            {
                await _firmwareDialogService.ShowUpdateDialog(FirmwareStatus);
            }
            else if (FirmwareStatus == ModuleFirmwareStatus.UpdateAvailable)
            {
                // The update message formats LatestVersion from the firmware status service into
                // its text.
                await DialogService.ShowConfirmationCancelAsync(
                    Localisation.Firmware_Dialog_UpdateAvailable_Title,
                    string.Format(Localisation.Firmware_Dialog_UpdateAvailable_Message, _firmwareStatusService.LatestVersion),
                    Localisation.Firmware_Dialog_UpdateAvailable_Details,
                    Localisation.Cancel_key,
                    DialogIcon.Bluetooth,
                    async () =>
                    {
                        // Fills the share text with the Windows and Mac links taken from the
                        // localised strings.
                        string detailsText = string.Format(Localisation.Firmware_Share_Desktop_Text, Localisation.Firmware_Share_Desktop_Windows_Url, Localisation.Firmware_Share_Desktop_Mac_Url);
                        await _shareService.ShareText(Localisation.Firmware_Share_Desktop_Title, Localisation.Firmware_Share_Desktop_Body, detailsText, new Rectangle());
                    },
                    null,
                    Dialogs.Orientation.Vertical,
                    forceCancel: false,
                    okButtonStyle: ButtonStyle.Positive
                );
            }
            else
            {
                await _dialogService.ShowOkAsync(Localisation.Bravodex_Device_Details_Firmware_No_Update_Dialog_Title, Localisation.Bravodex_Device_Details_Firmware_No_Update_Dialog_Description);
            }
        }

        /// <summary>
        /// Returns true only when already connected. When offline it starts listening for the
        /// disconnected screen's result and returns false, leaving any continuation to
        /// OnResultReturned.
        /// </summary>
        private async Task<bool> CheckDataConnection()
        {
            if (_connectivityService.IsConnected())
            {
                return true;
            }

            StartListeningForReturnResults();

            await NavigationService.Navigate<DataDisconnectedViewModel>();

            return false;
        }

        /// <summary>
        /// Raises a change for the whole Settings list, and only on Android. Every row or list
        /// change in this class calls it after updating.
        /// </summary>
        private void RaiseSettingsChangesForAndroid()
        {
            if (OperatingSystem.IsAndroid())
            {
                RaisePropertyChanged(() => Settings);
            }
        }
    }
}
