/*
 * Scans for nearby Bluetooth LE devices while the view is on screen and lets the user pick one to
 * register. ViewAppearing subscribes to adapter-state and scan events and calls StartScan.
 * StartScan checks permission and adapter state on the main thread, starts a one-second list timer
 * and begins the scan. Scan callbacks record each named device with a timestamp in _rawDevices
 * under a shared lock. Each timer tick drops entries older than three seconds and publishes the
 * rest to Devices. ViewDisappeared unsubscribes, cancels the token and stops the timer and scan,
 * and selecting a device either offers an already-owned device or navigates to validation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Timers;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.AppStartup;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Microsoft.Maui.Devices;
using Orientation = SolsaVel.Core.ViewModels.Dialogs.Orientation;
using Timer = System.Timers.Timer;

namespace SolsaVel.Core.ViewModels.BravodexDevice;

[SuppressMessage("ReSharper", "PropertyCanBeMadeInitOnly.Global")]
public class RegisterBravodexDeviceViewModel : BaseViewModel
{
    private readonly IBluetoothStateService _bluetoothStateService;
    private readonly IBluetoothScanService _bluetoothScanService;
    private readonly IBluetoothConnectionService _bluetoothConnectionService;
    private readonly IBluetoothNativeDeviceService _bluetoothNativeDeviceService;
    private readonly IPermissionsService _permissionsService;
    private readonly IDialogService _dialogService;
    private readonly ILoginController _loginController;
    private readonly ICalnoFen _deviceController;
    private readonly IAppStartupService _appStartupService;
    private readonly IDeviceInfoService _deviceInfoService;

    /// <summary>
    /// A new source is created for each scan that passes StartScan's checks. It is cancelled by
    /// ViewDisappeared or by Bluetooth leaving the On state, and it stays null until the first scan
    /// starts.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private readonly TimeSpan _deviceListRefreshRate = TimeSpan.FromSeconds(1);
    /// <summary>
    /// A device not reported for this long is dropped. With the one-second refresh, a device
    /// disappears from Devices between three and four seconds after its last report.
    /// </summary>
    private readonly TimeSpan _deviceGoneDurationCheck = TimeSpan.FromSeconds(3);
    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread, so RaiseActiveDevices runs
    /// concurrently with the scan callbacks; that is why both take the lock.
    /// </summary>
    private Timer _deviceListTimer;

    private string _title;
    private string _subTitle;
    private string _bodyText;
    private bool _isScanning;
    private string _scanningHintText;

    private BravodexObservableCollection<IDevice> _devices = new();

    private BluetoothDeviceOwnershipBoolValueConverter _ownershipConverter = new();
    /// <summary>
    /// Set true on ViewDisappeared and false on ViewAppearing. StartScan and the Bluetooth state
    /// handler check it so no scan begins after the view has gone.
    /// </summary>
    private bool _closing = false;

    public RegisterBravodexDeviceViewModel(
        IDialogService dialogService,
        ILoginController loginController,
        ICalnoFen deviceController,
        IPermissionsService permissionsService, 
        IBluetoothStateService bluetoothStateService,
        IBluetoothScanService bluetoothScanService,
        IBluetoothConnectionService bluetoothConnectionService,
        IBluetoothNativeDeviceService bluetoothNativeDeviceService,
        IAppStartupService appStartupService,
        IDeviceInfoService deviceInfoService,
        IMvxNavigationService navigationService) : base(navigationService)

    {
        _dialogService = dialogService;
        _loginController = loginController;
        _deviceController = deviceController;
        _permissionsService = permissionsService;
        _bluetoothStateService = bluetoothStateService;
        _bluetoothScanService = bluetoothScanService;
        _bluetoothConnectionService = bluetoothConnectionService;
        _bluetoothNativeDeviceService = bluetoothNativeDeviceService;
        _appStartupService = appStartupService;
        _deviceInfoService = deviceInfoService;
    }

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

    public BravodexObservableCollection<IDevice> Devices
    {
        get => _devices;
        set => SetProperty(ref _devices, value);
    }

    /// <summary>
    /// The collection's own changes do not notify this property, so RaiseActiveDevices raises it
    /// after every refresh. A null collection compares as false.
    /// </summary>
    public bool HasFoundDevice => _devices?.Count > 0;

    private IMvxCommand<IDevice> _deviceSelectedCommand;

    public IMvxCommand<IDevice> DeviceSelectedCommand =>
        _deviceSelectedCommand ??= new MvxAsyncCommand<IDevice>(OnDeviceSelected);

    /// <summary>
    /// The ?? binds before ?:, so a missing DarkModeService falls back to the light animation name.
    /// </summary>
    public string LottieName => DarkModeService?.IsDarkMode ?? false ? "connect_device_dark" : "connect_device";

    public override async Task Initialize()
    {
        Title = Localisation.Add_Bravodex_Device_Title;
        Subtitle = Localisation.Pair_Title;
        BodyText = Localisation.On_Boarding_Connect_Device_Subtitle;
        // Drops any existing connection before the page starts scanning for a device to pair.
        await _bluetoothConnectionService.Disconnect();
        await base.Initialize();
    }

    protected override async Task Close()
    {
        // Leaving during first-run setup without a module logs the user out and returns to the
        // welcome screen. When setup is complete or a module exists, the page just closes.
        if (!_appStartupService.Complete && !_deviceController.HasBravodexModule())
        {   // if we've exited before get module
            await _loginController.Logout(false);
            await NavigationService.Navigate<WelcomeViewModel>();
        }
        
        await base.Close();
    }

    public override async void ViewAppearing()
    {
        base.ViewAppearing();
        Logger.Singleton.Info(GetType().Name, "ViewModel ViewAppearing");
        // Cleared before StartScan so its _closing guard lets a scan begin on every reappearance.
        _closing = false;
        _bluetoothStateService.BluetoothStateChanged += OnBluetoothStateChanged;
        _bluetoothScanService.DeviceDiscovered += OnDeviceDiscovered;
        _bluetoothScanService.DeviceAdvertised += OnDeviceAdvertised;
        _bluetoothScanService.BluetoothScanTimedOut += OnScanTimeout;
        await StartScan();
    }

    public override async void ViewDisappeared()
    {
        base.ViewDisappeared();
        Logger.Singleton.Info(GetType().Name, "ViewModel ViewDisappeared");
        _closing = true;
        _bluetoothStateService.BluetoothStateChanged -= OnBluetoothStateChanged;
        _bluetoothScanService.DeviceDiscovered -= OnDeviceDiscovered;
        _bluetoothScanService.DeviceAdvertised -= OnDeviceAdvertised;
        _bluetoothScanService.BluetoothScanTimedOut -= OnScanTimeout;
        // Cancels only a token that exists and is still live; it stays null if no scan ever got
        // past its checks.
        if (_cancellationTokenSource?.IsCancellationRequested == false) _cancellationTokenSource?.Cancel();
        await StopScan();
    }

    /// <summary>
    /// IsScanning is cleared first so StartScan's guard lets the restart through. The restart also
    /// recreates the list timer, and the Task.Run is not awaited.
    /// </summary>
    private void OnScanTimeout(object sender, EventArgs e)
    {
        IsScanning = false;
        Task.Run(async () => await StartScan());
    }

    private void OnDeviceAdvertised(object sender, DeviceEventArgs e)
    {
        AddOrUpdateDevice(e.Device);
    }

    private void OnDeviceDiscovered(object sender, DeviceEventArgs e)
    {
        AddOrUpdateDevice(e.Device);
    }

    /// <summary>
    /// Devices whose native name is null or empty are never tracked, whatever their signal.
    /// </summary>
    private bool AssertDeviceNameNotNullOrEmpty(IDevice device) =>
        !string.IsNullOrEmpty(_bluetoothNativeDeviceService.GetDeviceName(device));


    /// <summary>
    /// Static, so the lock is shared by every instance of this view model. It guards _rawDevices
    /// between scan callbacks and timer ticks.
    /// </summary>
    private static readonly object Lock = new();

    /// <summary>
    /// Holds the last time each device was reported, in first-seen order. Devices is rebuilt from
    /// it on each tick.
    /// </summary>
    private List<(DateTime time, IDevice device)> _rawDevices = new();


    private void AddOrUpdateDevice(IDevice device)
    {
        if (!AssertDeviceNameNotNullOrEmpty(device)) return;
        lock (Lock)
        {
            var timestamp = DateTime.Now;
            // Matching is by Id. A repeat report replaces the entry in place, so the device keeps
            // its position. Example: with [A, B], a new report from A yields [A', B] with A's
            // fresh timestamp.
            int idx = _rawDevices.FindIndex(x => x.device.Id == device.Id);

            if (idx != -1)
            {
                _rawDevices.RemoveAt(idx);
                _rawDevices.Insert(idx, (timestamp, device));
            }
            else
            {
                _rawDevices.Add((timestamp, device));
            }
            // Logs the last published Devices list, not _rawDevices, so newly added devices appear
            // only after the next tick.
            Logger.Singleton.Trace("RegisterBravodexDeviceViewModel.AddOrUpdateDevice",
                string.Join(", ", Devices?.Select(x => string.Join(":", x?.Name, x?.Rssi)) ?? Array.Empty<string>()));
        }
    }

    private void RaiseActiveDevices(object sender, ElapsedEventArgs e)
    {

        
        lock (Lock)
        {
            // Example: at 10:00:05 the cutoff is 10:00:02. An entry last seen at 10:00:02 is
            // removed because the test is <=, while one seen at 10:00:03 is kept.
            var cutoff = DateTime.Now - _deviceGoneDurationCheck;
            _rawDevices.RemoveAll(x => x.time <= cutoff);
            // Replaced from a fresh list, so Devices never shares storage with _rawDevices. Order
            // follows first sighting.
            Devices.ReplaceWith(_rawDevices.Select(x => x.device).ToList());
            RaisePropertyChanged(() => HasFoundDevice);
            Logger.Singleton.Info("RegisterBravodexDeviceViewModel", $"HAS FOUND DEVICE -> {HasFoundDevice}");
        }
    }


    private async void OnBluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
    {
        // On, while the view is open, restarts scanning. If a scan is already running, StartScan's
        // guard makes this a no-op.
        if (e.NewState == BluetoothState.On && !_closing)
        {
            Logger.Singleton.Info("RegisterBravodexDeviceViewModel",
                $"Bluetooth (re)connected, starting Scan");
            Task.Run(async () => await StartScan());
        }
        else if (IsScanning && !_closing && _cancellationTokenSource?.IsCancellationRequested == false)
        {
            Logger.Singleton.Info("RegisterBravodexDeviceViewModel", "Cancelling scan as Bluetooth gone");
            IsScanning = false;
            ScanningHintText = Localisation.Add_Landetec_Device_Scanning_No_Bluetooth;
            _cancellationTokenSource.Cancel();
            await _dialogService.ShowOkAsync(Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Title,
                Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Body);
        }
    }

    
    private void StartDeviceListTimer()
    {
        // Stopping first ensures a single timer exists and RaiseActiveDevices is never attached
        // twice.
        StopDeviceListTimer();
        _deviceListTimer = new Timer(_deviceListRefreshRate);
        _deviceListTimer.Elapsed += RaiseActiveDevices;
        _deviceListTimer.AutoReset = true;
        _deviceListTimer.Start();
    }


    private void StopDeviceListTimer()
    {
        if (_deviceListTimer == null) return;
        _deviceListTimer.Elapsed -= RaiseActiveDevices;
        _deviceListTimer.Stop();
        _deviceListTimer.Dispose();
        _deviceListTimer = null;
    }
    
    
    private async Task StartScan()
    {
        // IsScanning is set before the awaited checks, so a second call made during the permission
        // prompt returns here. The list timer keeps running if a later check fails, until
        // StopScan.
        if (IsScanning || _closing) return;
        
        StartDeviceListTimer();

        IsScanning = true;
        await InvokeOnMainThreadAsync(async () =>
        {
            // The permission prompt runs inside the main-thread callback.
            var blePermission = await _permissionsService.CheckAndRequestBluetoothPermission();
            if (!blePermission)
            {
                var isAndroid = _deviceInfoService.IsAndroid();
                AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent, (AnalyticsConstants.Properties.ModuleIdProperty, AnalyticsConstants.Values.NotApplicableValue), (AnalyticsConstants.Properties.ModuleNameProperty, AnalyticsConstants.Values.NotApplicableValue),
                    (AnalyticsConstants.Properties.FailureReasonProperty, isAndroid ? "Location and/or BLE Permission Denied" : "BLE Permission Denied"));
                Logger.Singleton.Warn("RegisterBravodexDeviceViewModel",
                    isAndroid ? "No location and/or BLE permission." : "No ble permission.");
                IsScanning = false;
                ScanningHintText = isAndroid ? Localisation.Add_Bravodex_Device_Scanning_No_Location_Permission : Localisation.Add_Bravodex_Device_Scanning_No_Bluetooth_Permission;
                var title = isAndroid
                    ? Localisation.Add_Bravodex_Device_No_Location_Permission_Dialog_Title
                    : Localisation.Add_Bravodex_Device_No_Bluetooth_Permission_Dialog_Title;
                var body = isAndroid
                    ? Localisation.Add_Bravodex_Device_No_Location_Permission_Dialog_Body
                    : Localisation.Add_Bravodex_Device_No_Bluetooth_Permission_Dialog_Body;
                await _dialogService.ShowOkAsync(title,
                    body );

                return;
            }

            // Rechecked after each await, because the view may have disappeared or the state
            // handler may have cleared IsScanning meanwhile.
            if (_closing || !IsScanning) return;
            var bleState = await _bluetoothStateService.GetCurrentBluetoothStateAsync();
            // TurningOn is accepted, so scanning may start while the adapter is still powering up.
            if (bleState != BluetoothState.On && bleState != BluetoothState.TurningOn)
            {
                AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent, (AnalyticsConstants.Properties.ModuleIdProperty, AnalyticsConstants.Values.NotApplicableValue), (AnalyticsConstants.Properties.ModuleNameProperty, AnalyticsConstants.Values.NotApplicableValue),
                    (AnalyticsConstants.Properties.FailureReasonProperty, "Bluetooth Off"));
                Logger.Singleton.Warn("RegisterBravodexDeviceViewModel",
                    $"No bluetooth active. Current state is {bleState}");
                IsScanning = false;
                ScanningHintText = Localisation.Add_Landetec_Device_Scanning_No_Bluetooth;
                await _dialogService.ShowOkAsync(Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Title,
                    Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Body );
                return;
            }

            if (_closing || !IsScanning) return;
            ScanningHintText = Localisation.Add_Bravodex_Device_Scanning_Hint;
            _cancellationTokenSource = new CancellationTokenSource();
            
            Logger.Singleton.Info("RegisterBravodexDeviceViewModel", "Starting scan");

            // The second argument is 30 * 1000 on Android and 1000 elsewhere. When the service
            // raises BluetoothScanTimedOut, OnScanTimeout starts a new scan, so scanning continues
            // while the view is shown.
            _bluetoothScanService.StartScanning(ScanMode.LowLatency,
                DeviceInfo.Platform == DevicePlatform.Android ? 30 * 1000 : 1000,
                _cancellationTokenSource.Token);
        });
    }


    private async Task StopScan()
    {
        // Only the list timer is stopped when no scan is running.
        StopDeviceListTimer();
        if (!IsScanning) return;
        // Cleared before the await, so StartScan's guard no longer sees a running scan.
        IsScanning = false;
        Logger.Singleton.Info("RegisterBravodexDeviceViewModel", "Stopping scan");
        await _bluetoothScanService.StopScanningAsync();
    }

    private async Task OnDeviceSelected(IDevice device)
    {
        Logger.Singleton.Info("RegisterBravodexDeviceViewModel", $"Selected Device '{device.Name}'");
        // A true result takes the already-registered path. There, confirming selects the device by
        // name on the controller and closes the page, while cancelling leaves the user on the
        // list.
        var registered = _ownershipConverter.Convert(device);
        if (registered)
        {
            await _dialogService.ShowConfirmationCancelAsync(Localisation.Add_Bravodex_Device_Already_Registered_Dialog_Title, Localisation.Add_Bravodex_Device_Already_Registered_Dialog_Body, Localisation.Common_Yes, Localisation.Common_Cancel, DialogIcon.None,
                    confirmationAction: () =>
                {
                    _deviceController.SelectDeviceWithName(device?.Name);
                    return Close();
                });
        }
        else
        {
            // Unregistered devices go to the validation page, which receives the selected IDevice
            // as its parameter.
            await NavigationService.Navigate<ValidateBravodexDeviceViewModel, IDevice>(device);
        }
    }
}
