/*
 * Runs the onboarding screen that scans for Bluetooth LE devices and lets the user pick one to
 * register. Initialize sets the texts and disconnects any current connection. ViewAppearing
 * subscribes to Bluetooth state and scan events and starts a scan, and ViewDisappeared undoes
 * both. The IsScanning and _closing flags gate StartScan so that overlapping start requests (view
 * appearing, scan timeout, Bluetooth turning on) do not start a second scan or start one after the
 * view has left. Discovered devices collect in Devices, one entry per device Id, and selecting one
 * either confirms an already-owned device or navigates to validation.
 */
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.BravodexDevice.Models;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Essentials;

namespace SolsaVel.Core.ViewModels.BravodexDevice
{
    public class RegisterBravodexDeviceViewModel_NewOnBoarding : BaseViewModel
    {
        private readonly IBluetoothStateService _bluetoothStateService;
        private readonly IBluetoothScanService _bluetoothScanService;
        private readonly IBluetoothConnectionService _bluetoothConnectionService;
        private readonly IPermissionsService _permissionsService;
        private readonly IDialogService _dialogService;
        private readonly IAccountService _accountService;
        private readonly IAppStartupService _appStartupService;
        private readonly IDeviceInfoService _deviceInfoService;

        private string _title;
        private string _subTitle;
        private string _bodyText;
        /// <summary>
        /// Also serves as the scan guard: StartScan sets it before its first await and returns
        /// early while it is true.
        /// </summary>
        private bool _isScanning;
        private string _scanningHintText;
        private IMvxCommand<BravodexBleDevice> _deviceSelectedCommand;
        private IMvxCommand _skipRegisterCommand;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Subtitle
        {
            get => _subTitle;
            set => SetProperty(ref _subTitle, value);
        }

        public string BodyText
        {
            get => _bodyText;
            set => SetProperty(ref _bodyText, value);
        }

        public bool IsScanning
        {
            get => _isScanning;
            set => SetProperty(ref _isScanning, value);
        }

        public string ScanningHintText
        {
            get => _scanningHintText;
            set => SetProperty(ref _scanningHintText, value);
        }

        public MvxObservableCollection<BravodexBleDevice> Devices
        {
            get => _devices;
            set => SetProperty(ref _devices, value);
        }

        /// <summary>
        /// False when the collection is null or empty. Only OnDeviceDiscovered raises a change for
        /// it; devices added by OnDeviceAdvertised do not notify bindings on their own.
        /// </summary>
        public bool HasFoundDevice => _devices?.Count > 0;

        public IMvxCommand<BravodexBleDevice> DeviceSelectedCommand =>
            _deviceSelectedCommand ??= new MvxAsyncCommand<BravodexBleDevice>(OnDeviceSelected);

        public IMvxCommand SkipRegisterCommand =>
            _skipRegisterCommand ??= new MvxAsyncCommand(OnSkipRegister);

        public string TutorialVideo => "Tut_M_WakeUp.mp4";

        /// <summary>
        /// Its Convert result on the selected IDevice picks the branch in OnDeviceSelected: true
        /// leads to the already-registered dialog, false to validation.
        /// </summary>
        private BluetoothDeviceOwnershipBoolValueConverter _ownershipConverter =
            new BluetoothDeviceOwnershipBoolValueConverter();
        /// <summary>
        /// Reset on ViewAppearing and set on ViewDisappeared. StartScan and OnBluetoothStateChanged
        /// check it so that work finishing after the view has gone does not start or report a scan.
        /// </summary>
        private bool _closing;

        public RegisterBravodexDeviceViewModel_NewOnBoarding(IDialogService dialogService,
            IAccountService accountService,
            IPermissionsService permissionsService,
            IBluetoothStateService bluetoothStateService,
            IBluetoothScanService bluetoothScanService,
            IBluetoothConnectionService bluetoothConnectionService,
            IAppStartupService appStartupService,
            IDeviceInfoService deviceInfoService,
            IMvxNavigationService navigationService) : base(navigationService)
        {
            _dialogService = dialogService;
            _accountService = accountService;
            _permissionsService = permissionsService;
            _bluetoothStateService = bluetoothStateService;
            _bluetoothScanService = bluetoothScanService;
            _bluetoothConnectionService = bluetoothConnectionService;
            _appStartupService = appStartupService;
            _deviceInfoService = deviceInfoService;
        }

        /// <summary>
        /// The disconnect is awaited before base initialization, so no earlier device connection
        /// stays open while this screen scans.
        /// </summary>
        public override async Task Initialize()
        {
            Title = Localisation.Add_Bravodex_Device_Title;
            Subtitle = Localisation.Pair_Title_OnBoarding;
            BodyText = Localisation.Pair_Instruction_OnBoarding;

            await _bluetoothConnectionService.Disconnect();
            await base.Initialize();
        }

        /// <summary>
        /// The account is logged out only when startup is incomplete and the account has no
        /// Bravodex module. In every case the base close runs first, and onboarding is triggered
        /// afterwards.
        /// </summary>
        protected override async Task Close()
        {
            if (!_appStartupService.Complete && !_accountService.HasBravodexModule())
            {
                AnalyticsService.Track(AnalyticsConstants.On_Boarding,
                (AnalyticsConstants.On_Boarding_Closed, nameof(RegisterBravodexDeviceViewModel)));

                await _accountService.Logout();
            }

            await base.Close();
            await _appStartupService.TriggerNewOnBoarding();
        }

        /// <summary>
        /// An async void override, so exceptions from StartScan do not reach the caller. _closing
        /// is cleared before the handlers are attached and the scan is requested; otherwise
        /// StartScan would return at once.
        /// </summary>
        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            Logger.Singleton.Info(GetType().Name, "ViewModel ViewAppearing");

            _closing = false;
            _bluetoothStateService.BluetoothStateChanged += OnBluetoothStateChanged;
            _bluetoothScanService.DeviceDiscovered += OnDeviceDiscovered;
            _bluetoothScanService.DeviceAdvertised += OnDeviceAdvertised;
            _bluetoothScanService.BluetoothScanTimedOut += OnScanTimeout;

            await StartScan();
        }

        /// <summary>
        /// The handlers are detached before the token is cancelled, so late discovery events cannot
        /// change Devices. StopScan does nothing if a timeout or Bluetooth loss has already cleared
        /// IsScanning.
        /// </summary>
        public override async void ViewDisappeared()
        {
            base.ViewDisappeared();

            Logger.Singleton.Info(GetType().Name, "ViewModel ViewDisappeared");

            _closing = true;
            _bluetoothStateService.BluetoothStateChanged -= OnBluetoothStateChanged;
            _bluetoothScanService.DeviceDiscovered -= OnDeviceDiscovered;
            _bluetoothScanService.DeviceAdvertised -= OnDeviceAdvertised;
            _bluetoothScanService.BluetoothScanTimedOut -= OnScanTimeout;

            if (_cancellationTokenSource?.IsCancellationRequested == false)
            {
                _cancellationTokenSource?.Cancel();
            }

            await StopScan();
        }

        /// <summary>
        /// A new source is created for each scan in StartScan. It is cancelled when the view
        /// disappears or when Bluetooth goes off mid-scan.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private MvxObservableCollection<BravodexBleDevice> _devices = new MvxObservableCollection<BravodexBleDevice>();

        /// <summary>
        /// IsScanning must be cleared first, or StartScan's guard would return without rescanning.
        /// The restart runs on the thread pool, and StartScan marshals its work back to the main
        /// thread. Each timeout therefore starts the next scan until _closing is set.
        /// </summary>
        private void OnScanTimeout(object sender, System.EventArgs e)
        {
            IsScanning = false;
            Task.Run(async () => await StartScan());
        }

        /// <summary>
        /// Matching on Id keeps one entry per device: a repeat advertisement only replaces the
        /// stored IDevice.
        /// </summary>
        private void OnDeviceAdvertised(object sender, DeviceEventArgs e)
        {
            var item = Devices.FirstOrDefault(x => x.Id == e.Device.Id);
            if (item != null)
            {
                item.Device = e.Device;
                return;
            }

            Devices.Add(new BravodexBleDevice(e.Device));
        }

        /// <summary>
        /// This follows the same upsert-by-Id rule as OnDeviceDiscovered's advertised counterpart,
        /// then tells bindings that HasFoundDevice may have changed.
        /// </summary>
        private void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            var item = Devices.FirstOrDefault(x => x.Id == e.Device.Id);
            if (item != null)
            {
                item.Device = e.Device;
            }
            else
            {
                Devices.Add(new BravodexBleDevice(e.Device));
            }

            RaisePropertyChanged(() => HasFoundDevice);
        }

        /// <summary>
        /// Any state other than On counts as Bluetooth loss, but only while a scan is running. The
        /// check on the not-yet-cancelled token, together with clearing IsScanning, limits the user
        /// to one dialog per running scan. A transition to On requests a scan, and StartScan
        /// ignores the request if one is already running.
        /// </summary>
        private async void OnBluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
        {
            if (e.NewState == BluetoothState.On && !_closing)
            {
                Logger.Singleton.Trace(nameof(RegisterBravodexDeviceViewModel), $"Bluetooth (re)connected, starting Scan");
                Task.Run(() => StartScan());
            }
            else if (IsScanning && !_closing)
            {
                if (_cancellationTokenSource?.IsCancellationRequested == false)
                {
                    Logger.Singleton.Trace(nameof(RegisterBravodexDeviceViewModel), $"Cancelling scan as Bluetooth gone");

                    IsScanning = false;
                    ScanningHintText = Localisation.Add_Landetec_Device_Scanning_No_Bluetooth;
                    _cancellationTokenSource.Cancel();
                    await _dialogService.ShowOkAsync(Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Title,
                        Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Body, DialogIcon.None);
                }
            }
        }

        private async Task StartScan()
        {
            if (IsScanning || _closing)
            {
                return;
            }

            // The flag is claimed before any await, so callers that arrive concurrently from a
            // timeout, a state change or ViewAppearing stop at the guard above.
            IsScanning = true;

            // The permission request, the dialogs and the scan start all run on the main thread.
            await InvokeOnMainThreadAsync(async () =>
            {
                if (!await _permissionsService.CheckAndRequestBluetoothPermission())
                {
                    // On Android the failure is reported as a missing location permission, and
                    // elsewhere as a missing BLE permission, in analytics, logs, the hint and the
                    // dialog.
                    var isAndroid = _deviceInfoService.IsAndroid();

                    AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent,
                    (AnalyticsConstants.Properties.FailureReasonProperty,
                    isAndroid ? "Location Permission Denied" : "BLE Permission Denied"));

                    Logger.Singleton.Warn(nameof(RegisterBravodexDeviceViewModel),
                        isAndroid ? "No location permission." : "No ble permission.");

                    IsScanning = false;
                    ScanningHintText = isAndroid
                        ? Localisation.Add_Bravodex_Device_Scanning_No_Location_Permission
                        : Localisation.Add_Bravodex_Device_Scanning_No_Bluetooth_Permission;

                    var title = isAndroid ? Localisation.Add_Bravodex_Device_No_Location_Permission_Dialog_Title
                        : Localisation.Add_Bravodex_Device_No_Bluetooth_Permission_Dialog_Title;
                    var body = isAndroid ? Localisation.Add_Bravodex_Device_No_Location_Permission_Dialog_Body
                        : Localisation.Add_Bravodex_Device_No_Bluetooth_Permission_Dialog_Body;
                    await _dialogService.ShowOkAsync(title, body, DialogIcon.None);

                    return;
                }

                // These are rechecked after the await because the view may have disappeared, or
                // the Bluetooth-loss handler may have cleared IsScanning, while the permission
                // prompt was open.
                if (_closing || !IsScanning)
                {
                    return;
                }

                var currentState = await _bluetoothStateService.GetCurrentBluetoothStateAsync();
                // TurningOn is accepted as usable. Every other state, for example Off or
                // Unavailable, aborts with a dialog.
                if (currentState != BluetoothState.On && currentState != BluetoothState.TurningOn)
                {
                    AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent,
                    (AnalyticsConstants.Properties.FailureReasonProperty,
                    "Bluetooth Off"));

                    Logger.Singleton.Warn(nameof(RegisterBravodexDeviceViewModel), $"No bluetooth active. Current state is {currentState.ToString()}");

                    IsScanning = false;
                    ScanningHintText = Localisation.Add_Landetec_Device_Scanning_No_Bluetooth;

                    await _dialogService.ShowOkAsync(Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Title,
                        Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Body, DialogIcon.None);

                    return;
                }

                if (_closing || !IsScanning)
                {
                    return;
                }

                ScanningHintText = Localisation.Add_Bravodex_Device_Scanning_Hint;

                _cancellationTokenSource = new CancellationTokenSource();
                Logger.Singleton.Trace(nameof(RegisterBravodexDeviceViewModel), $"Starting scan");
                // The timeout argument is 30000 on Android and 1000 on other platforms.
                _bluetoothScanService.StartScanning(Plugin.BLE.Abstractions.Contracts.ScanMode.LowLatency,
                    DeviceInfo.Platform == DevicePlatform.Android ? 30000 : 1000, _cancellationTokenSource.Token);
            });
        }

        /// <summary>
        /// Returns early when no scan is flagged as running. The flag is cleared before awaiting
        /// the stop, so a StartScan that arrives meanwhile is not blocked by the guard.
        /// </summary>
        private async Task StopScan()
        {
            if (IsScanning == false)
            {
                return;
            }

            IsScanning = false;

            Logger.Singleton.Trace(nameof(RegisterBravodexDeviceViewModel), $"Stopping scan");
            await _bluetoothScanService.StopScanningAsync();
        }

        /// <summary>
        /// A device that the converter reports as owned gets a Yes/Cancel dialog. Choosing Yes
        /// selects the account's device by name and runs the Close override, which may log out.
        /// Cancel does nothing. Any other device is passed as its IDevice to the validation view
        /// model.
        /// </summary>
        private async Task OnDeviceSelected(BravodexBleDevice device)
        {
            Logger.Singleton.Trace(nameof(RegisterBravodexDeviceViewModel), $"Selected Device {device.Name}");

            if (_ownershipConverter.Convert(device.Device))
            {
                await _dialogService.ShowConfirmationCancelAsync(Localisation.Add_Bravodex_Device_Already_Registered_Dialog_Title,
                    Localisation.Add_Bravodex_Device_Already_Registered_Dialog_Body,
                    Localisation.Common_Yes,
                    Localisation.Common_Cancel,
                    DialogIcon.None,
                    () =>
                    {
                        _accountService.SelectDeviceWithName(device?.Name);
                        return Close();
                    },
                    null);
            }
            else
            {
                await NavigationService.Navigate<ValidateBravodexDeviceViewModel, IDevice>(device.Device);
            }
        }

        /// <summary>
        /// Triggers onboarding directly without going through Close, so neither the
        /// onboarding-closed analytics event nor the logout runs.
        /// </summary>
        private async Task OnSkipRegister()
        {
            await _appStartupService.TriggerNewOnBoarding();
        }
    }
}
