/*
 * Runs the onboarding step in which the user picks a nearby Bluetooth device and registers it as a
 * module. On appearing, the view model subscribes to Bluetooth state, scan, connection and
 * connectivity events, and it scans only while internet is connected. On disappearing, it
 * unsubscribes, cancels and stops. Scan callbacks record each named device with a last-seen time
 * under a shared lock. A one-second timer drops entries older than three seconds and republishes
 * the rest as Devices. Picking a device either selects an existing module with the same name and
 * finishes, or connects to it. The connection event then reads the serial number, stores the
 * turn-on method and registers the module: success finishes the step, and failure rescans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Bluetooth;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Api;
using SolsaVel.Core.Settings;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.BravodexDevice;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    /// <summary>
    /// The base constructor receives the device controller, used here as _deviceController to find,
    /// select, save and register modules, and OnFinish ends the step.
    /// </summary>
    public class OnBoardingConnectDeviceViewModel:BaseOnBoardingViewModel
    {
        /// <summary>
        /// Static, so every instance of this view model shares it. It guards _rawDevices and the
        /// replacement of Devices between scan callbacks and the timer thread.
        /// </summary>
        private static readonly object Lock = new();

        private readonly IPermissionsService _permissionsService;
        private readonly IBluetoothCharacteristicService _bluetoothCharacteristicService;
        private readonly IBluetoothStateService _bluetoothStateService;
        private readonly IBluetoothFirmwareStatusService _bluetoothFirmwareStatusService;
        private readonly IBluetoothScanService _bluetoothScanService;
        private readonly IBluetoothNativeDeviceService _bluetoothNativeDeviceService;
        private readonly IDialogService _dialogService;
        private readonly IEncryptionService _encryptionService;
        private readonly IBluetoothService _bluetoothService;
        private readonly IConnectivityService _connectivityService;
        
        /// <summary>
        /// A new source is created by each StartScan that reaches the scanning call. Its token
        /// bounds the scan and is also passed to the serial read, firmware query and registration,
        /// so cancelling it aborts those as well.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set by StartDeviceListTimer and cleared to null by StopDeviceListTimer.
        /// </summary>
        private Timer _deviceListTimer;
        private readonly TimeSpan _deviceListRefreshRate = TimeSpan.FromSeconds(1);
        /// <summary>
        /// A device leaves Devices between three and about four seconds after it was last seen.
        /// Example: last seen at 10.0 s, a tick at 12.5 s uses cutoff 9.5 s and keeps it, while the
        /// tick at 13.0 s uses cutoff 10.0 s and, since the test is &lt;=, removes it.
        /// </summary>
        private readonly TimeSpan _deviceGoneDurationCheck = TimeSpan.FromSeconds(3);
        /// <summary>
        /// _isScanning is set before the main-thread work so a second StartScan returns early.
        /// ViewDisappeared sets _closing and ViewAppearing clears it, which blocks scans from
        /// starting after the page has left.
        /// </summary>
        private bool _isScanning = false;
        private bool _closing = false;
        /// <summary>
        /// Ids returned by SetupConstantMessage, kept so the matching RemoveConstantMessageAsync
        /// calls can take those messages down.
        /// </summary>
        private int bluetoothMessageId;
        private int connectingMessageId;
        
        
         /// <summary>
         /// Holds one entry per device Id, pairing the last-seen time with the device. Scan
         /// callbacks write it and the timer prunes it, both under Lock.
         /// </summary>
         private List<(DateTime, IDevice)> _rawDevices = new List<(DateTime, IDevice)>();
        /// <summary>
        /// The published list, rebuilt from _rawDevices on each timer tick rather than on each scan
        /// callback.
        /// </summary>
        private BravodexObservableCollection<IDevice> _devices = new BravodexObservableCollection<IDevice>();
         /// <summary>
         /// The device being connected. OnRegisterDevice sets it and the connection handler reads
         /// it; each outcome of that handler clears it.
         /// </summary>
         private IDevice _currentDevice;
        private IMvxCommand<IDevice> _registerDeviceCommand;
       

        
        protected override string AnalyticsPageClosedId =>nameof(OnBoardingConnectDeviceViewModel);
        
        public string LottieName
        {
            get
            {
                // Because ?? binds tighter than ?:, a null DarkModeService gives false and so the
                // light animation.
                return DarkModeService?.IsDarkMode??false ? "connect_device_dark" : "connect_device";
            }
        }

        public BravodexObservableCollection<IDevice> Devices
        {
            get => _devices;
            set => SetProperty(ref _devices, value);
        }
        
        /// <summary>
        /// False when the collection is null or empty. It raises no change on its own:
        /// RaiseActiveDevices and OnRegisterDevice raise it.
        /// </summary>
        public bool HasDevices => _devices?.Count > 0;

        /// <summary>
        /// Built on first access and reused afterwards.
        /// </summary>
        public IMvxCommand<IDevice> RegisterDeviceCommand => _registerDeviceCommand ??= new MvxAsyncCommand<IDevice>(OnRegisterDevice);
        
        public OnBoardingConnectDeviceViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, IMvxNavigationService navigationService, IPermissionsService permissionService, IBluetoothCharacteristicService bluetoothCharacteristicService, IBluetoothStateService bluetoothStateService, IBluetoothScanService bluetoothScanService, IBluetoothService bluetoothService, IBluetoothNativeDeviceService bluetoothNativeDeviceService, IDialogService dialogService, IEncryptionService encryptionService, IConnectivityService connectivityService, IBluetoothFirmwareStatusService bluetoothFirmwareStatusService) : base(deviceController, appStartupService, navigationService)
        {
            _permissionsService = permissionService;
            _bluetoothCharacteristicService = bluetoothCharacteristicService;
            _bluetoothStateService = bluetoothStateService;
            _bluetoothScanService = bluetoothScanService;
            _bluetoothService = bluetoothService;
            _bluetoothNativeDeviceService = bluetoothNativeDeviceService;
            _dialogService = dialogService;
            _encryptionService = encryptionService;
            _connectivityService = connectivityService;
           _bluetoothFirmwareStatusService = bluetoothFirmwareStatusService;
        }
        
        /// <summary>
        /// Event handlers are attached before the connectivity check, so a later connectivity or
        /// Bluetooth change can still start a scan. The constant message is set up with a condition
        /// that is true while Bluetooth permission is not granted.
        /// </summary>
        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            _closing = false;
            
            
            bluetoothMessageId = _dialogService.SetupConstantMessage(Localisation.On_Boarding_Bluetooth_Dialog_Title,
                Localisation.On_Boarding_Bluetooth_Dialog_Subtitle, DialogIcon.Bluetooth, async () => await _permissionsService.CheckBluetoothPermission() != PermissionState.Granted);
            
            Logger.Singleton.Info(this.GetType().Name, $"ViewModel ViewAppearing");
            _bluetoothStateService.BluetoothStateChanged+= OnBluetoothStateChanged;
            _bluetoothScanService.DeviceDiscovered += OnDeviceDiscovered;
            _bluetoothScanService.DeviceAdvertised += OnDeviceAdvertised;
            _bluetoothScanService.BluetoothScanTimedOut += OnScanTimeout;
            _bluetoothService.OnConnected += OnBluetootDeviceConnected;
            _connectivityService.OnConnectivityChanged += OnConnectivityChanged;
            
            // Without internet no scan starts here; OnConnectivityChanged starts one once the
            // connection returns.
            if(_connectivityService.IsConnected())
                await OnInternetAccessGranted();
            else
                await OnInternetAccessDenied();

        }
        
        /// <summary>
        /// _closing is set first so that StartScan calls already in flight fail their checks, then
        /// handlers are detached before the token is cancelled.
        /// </summary>
        public override async void ViewDisappeared()
        {
            base.ViewDisappeared();
            
            Logger.Singleton.Info(this.GetType().Name, $"ViewModel ViewDisappeared");
            _closing = true;
            
           
            _bluetoothStateService.BluetoothStateChanged-= OnBluetoothStateChanged;
            _bluetoothScanService.DeviceDiscovered -= OnDeviceDiscovered;
            _bluetoothScanService.DeviceAdvertised -= OnDeviceAdvertised;
            _bluetoothScanService.BluetoothScanTimedOut -= OnScanTimeout;
            _bluetoothService.OnConnected -= OnBluetootDeviceConnected;
            _connectivityService.OnConnectivityChanged -= OnConnectivityChanged;
            
            // Cancel is called only when a source exists and has not already been cancelled.
            if (_cancellationTokenSource?.IsCancellationRequested == false)
                _cancellationTokenSource?.Cancel();
            
            // StopScan stops the list timer, then returns at once when no scan is running.
            await StopScan();
            await _dialogService.RemoveConstantMessageAsync(bluetoothMessageId);
        }

        /// <summary>
        /// Re-checks IsConnected when the task runs instead of reading the event arguments, then
        /// starts or stops scanning to match.
        /// </summary>
        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            Task.Run(async () =>
            {
                if(_connectivityService.IsConnected())
                    await OnInternetAccessGranted();
                else
                    await OnInternetAccessDenied();
            });
        }

        private async Task OnInternetAccessGranted()
        {
            await StartScan();
        }
        
        /// <summary>
        /// The token is cancelled before the scan stops, so a connection or registration in
        /// progress is aborted and its catch block runs.
        /// </summary>
        private async Task OnInternetAccessDenied()
        {
            _cancellationTokenSource?.Cancel();
            await StopScan();
            await _dialogService.RemoveConstantMessageAsync(connectingMessageId);
        }
        
        /// <summary>
        /// Returns at once while a scan is marked running or the page is closing. The list timer
        /// starts before the flag is set.
        /// </summary>
        private async Task StartScan()
        {
            if(_isScanning || _closing) return;

            StartDeviceListTimer();
            _isScanning = true;
            
            await InvokeOnMainThreadAsync(async () =>
            {
                // StopScan or ViewDisappeared may run between scheduling and this delegate, so
                // both flags are checked again.
                if(!_isScanning || _closing) return;

                var bleState = await _bluetoothStateService.GetCurrentBluetoothStateAsync();
                
                // TurningOn counts as usable, so the scan is requested while the radio is still
                // coming up.
                if (bleState != BluetoothState.On && bleState != BluetoothState.TurningOn)
                {
                    AnalyticsService.Track(AnalyticsConstants.SystemEvents.ModuleRegistrationFailedEvent, (AnalyticsConstants.Properties.ModuleIdProperty, AnalyticsConstants.Values.NotApplicableValue), (AnalyticsConstants.Properties.ModuleNameProperty, AnalyticsConstants.Values.NotApplicableValue), (AnalyticsConstants.Properties.FailureReasonProperty, "Bluetooth Off"));
                    Logger.Singleton.Warn(nameof(OnBoardingConnectDeviceViewModel), $"No bluetooth active. Current state is {bleState}");
                    // The flag is cleared so that a later Bluetooth On event or a scan timeout can
                    // start the scan again.
                    _isScanning = false;
                    await _dialogService.ShowOkAsync(Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Title,
                        Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Body);
                    return;
                }

                // Checked again after the awaited state query, for the same reason as above.
                if(!_isScanning || _closing) return;
                
                _cancellationTokenSource = new CancellationTokenSource();
                Logger.Singleton.Info(nameof(OnBoardingConnectDeviceViewModel), "Starting scan");
                // Passes 30000 on Android and 1000 elsewhere as the scan duration argument. When
                // the scan times out, OnScanTimeout starts it again.
                _bluetoothScanService.StartScanning(ScanMode.LowLatency, DeviceInfo.Platform == DevicePlatform.Android ? 30000 : 1000, _cancellationTokenSource.Token);
            },true);
        }
        
        
        /// <summary>
        /// Stops the timer even when no scan is marked running, so the list stops refreshing in
        /// every case.
        /// </summary>
        private async Task StopScan()
        { 
            StopDeviceListTimer();
            
            if(!_isScanning) return;
            
            _isScanning = false;
            
            Logger.Singleton.Info(nameof(OnBoardingConnectDeviceViewModel), "Stopping scan");
            await _bluetoothScanService.StopScanningAsync();
        }

        /// <summary>
        /// A change to On restarts the scan, and StartScan's guards absorb duplicate starts. Any
        /// other state, while a scan runs and its token is live, cancels the scan and tells the
        /// user Bluetooth is unavailable.
        /// </summary>
        private async void OnBluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
        {
            // If Bluetooth is turned off after scanning started, show a dialog
            if (e.NewState== BluetoothState.On && !_closing)
            {
                Logger.Singleton.Info(nameof(OnBoardingConnectDeviceViewModel), "Bluetooth (re)connected, starting Scan");
                Task.Run(async () => await StartScan());                
            }

            else if (_isScanning && !_closing && _cancellationTokenSource?.IsCancellationRequested == false)
            {
                Logger.Singleton.Info(nameof(OnBoardingConnectDeviceViewModel), "Cancelling scan as Bluetooth gone");
                _isScanning = false;
                _cancellationTokenSource.Cancel();
                await _dialogService.ShowOkAsync(Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Title,
                    Localisation.Add_Bravodex_Device_No_Bluetooth_Dialog_Body);
            }
        }
        
        /// <summary>
        /// Discovery and advertisement both refresh the same last-seen entry.
        /// </summary>
        private void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            AddOrUpdateDevice(e.Device);
        }

        private void OnDeviceAdvertised(object sender, DeviceEventArgs e)
        {
            AddOrUpdateDevice(e.Device);
        }

        /// <summary>
        /// Devices whose native name is null or empty are ignored and never listed.
        /// </summary>
        private bool AssertDeviceNameNotNullOrEmpty(IDevice device)=> !string.IsNullOrEmpty(_bluetoothNativeDeviceService.GetDeviceName(device));
        
        /// <summary>
        /// Replacing the entry at its own index keeps first-seen order. Example: with A then B
        /// listed, a fresh sighting of A updates A's time and leaves the order as A, B.
        /// </summary>
        private void AddOrUpdateDevice(IDevice device)
        {
            if (!AssertDeviceNameNotNullOrEmpty(device)) return;
            
            lock (Lock)
            {
                var t = DateTime.Now;
                int idx = _rawDevices.FindIndex(x => x.Item2.Id == device.Id);
                if (idx != -1)
                {
                    _rawDevices.RemoveAt(idx);
                    _rawDevices.Insert(idx, (t, device));
                }
                else
                {
                    _rawDevices.Add((t, device));
                }
            
                // This logs the published Devices collection, not _rawDevices, and runs inside the
                // lock, as the timer replaces that collection under it.
                Logger.Singleton.Trace($"{nameof(OnBoardingConnectDeviceViewModel)}.{nameof(AddOrUpdateDevice)}", string.Join(", ",Devices?.Select(x=> string.Join(":",x?.Name,x?.Rssi))??Array.Empty<string>()));
            }
        }
        
        /// <summary>
        /// Runs on a timer thread about once per second, and holds Lock so no callback can add a
        /// device while the list is pruned and republished.
        /// </summary>
        private void RaiseActiveDevices(object sender, ElapsedEventArgs e)
        {
            lock (Lock)
            {
                // Get rid of all too old devices
                var cutoff = DateTime.Now - _deviceGoneDurationCheck;
                _rawDevices.RemoveAll(x => x.Item1 <= cutoff);
                
                // The whole collection is replaced in one call with a snapshot of the surviving
                // devices.
                Devices.ReplaceWith(_rawDevices.Select(x => x.Item2).ToList());
                RaisePropertyChanged(() => HasDevices);
                Logger.Singleton.Info(nameof(OnBoardingConnectDeviceViewModel), $"HAS FOUND DEVICE -> {HasDevices}");
            }
        }
        
        /// <summary>
        /// Any previous timer is stopped and disposed first, so repeated scan starts never leave
        /// two timers updating Devices.
        /// </summary>
        private void StartDeviceListTimer()
        {
            StopDeviceListTimer();
            _deviceListTimer = new Timer(_deviceListRefreshRate);
            _deviceListTimer.Elapsed += RaiseActiveDevices;
            _deviceListTimer.AutoReset = true;
            _deviceListTimer.Start();
        }
        private void StopDeviceListTimer()
        {
            if (_deviceListTimer == null) return;
            // The handler is detached before Stop so the disposed timer no longer calls
            // RaiseActiveDevices.
            _deviceListTimer.Elapsed -= RaiseActiveDevices;
            _deviceListTimer.Stop();
            _deviceListTimer.Dispose();
            _deviceListTimer = null;
        }

        /// <summary>
        /// Clears the flag so StartScan passes its guard. Scanning therefore repeats until the page
        /// closes, internet drops or Bluetooth is off.
        /// </summary>
        private void OnScanTimeout(object sender, EventArgs e)
        {
            _isScanning = false;
            Task.Run(async () => { await StartScan(); });
        }
        
        /// <summary>
        /// A null device, or one no longer in Devices because the timer pruned it, only refreshes
        /// HasDevices and does nothing else.
        /// </summary>
        private async Task OnRegisterDevice(IDevice device)
        {
            if(device == null)
            {
                await RaisePropertyChanged(() => HasDevices);
                return;
            }

            if (!Devices.Contains(device))
            {
                await RaisePropertyChanged(() => HasDevices);
                return;
            }
            
            // Modules are matched by name. Example: if the account already has modules named A and
            // B and the user picks A, A becomes the only selected one, the list is saved and the
            // step finishes with no Bluetooth connection.
            BravodexModule currentModule = _deviceController.CurrentModules.FirstOrDefault(m => m.Name == device.Name);
            if (currentModule != null)
            {
                foreach (var module in _deviceController.CurrentModules)
                {
                    module.IsSelected = currentModule == module;
                }

                _deviceController.Save();
                await OnFinish();
                return;
            }
          
            _currentDevice = device;
            
            // The connecting message's condition returns true; the message is removed on each
            // outcome of the connection handler or in Cleanup.
            connectingMessageId = _dialogService.SetupConstantMessage(Localisation.On_Boarding_Connect_Device_Connecting,
                Localisation.On_Boarding_Connect_Device_Connecting_Wait, DialogIcon.None, () => Task.FromResult(true));
            
            // Connect has restart, retry and reconnect turned off. The step continues in
            // OnBluetootDeviceConnected when the service raises OnConnected.
            await _bluetoothService.Connect( new BLEConnectionSettings()
            {
                RestartScan = false,
                RetryOnBLEStateChange = false,
                AllowReconnect = false,
                NativeDevice=device
            });
        }

        /// <summary>
        /// Runs the post-connection work on a background task and reads _currentDevice as set by
        /// OnRegisterDevice.
        /// </summary>
        private void OnBluetootDeviceConnected(object sender, EventArgs e)
        {
            Task.Run(async () =>
            {
                // Stays empty when the serial handler is missing or is not a
                // SerialNumberCharacteristicHandler, because the as cast then yields null.
                var serialNumber = string.Empty;
                try
                {
                    // measure service should've just been discovered for the current device itself, do not use the current method property, instead specify the current device
                    // other devices might have a different discovery timing
                    await BluetoothTask.Run(_cancellationTokenSource.Token,
                        nameof(OnBoardingConnectDeviceViewModel)+$".{nameof(OnRegisterDevice)}",
                         async () =>
                         {
                             SerialNumberCharacteristicHandler serialCharacteristic =
                             await _bluetoothCharacteristicService.GetBravodexCharacteristic(_currentDevice, BravodexCharacteristic.SerialNumber, _cancellationTokenSource.Token) as SerialNumberCharacteristicHandler;

                             // A null handler yields a completed task holding an empty string
                             // instead of calling ReadStringAsync on null.
                             serialNumber = await (serialCharacteristic?.ReadStringAsync(_cancellationTokenSource.Token) ?? Task.FromResult(String.Empty));
                         }
                    );
                    
                    // An empty serial is treated as a failed connection: the user is told, the
                    // scan restarts and the connecting message is removed.
                    if (serialNumber == string.Empty)
                    {
                        _currentDevice = null;
                        await _dialogService.ShowOkAsync(Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title,
                                Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Body);
                        
                        await StartScan();
                        await _dialogService.RemoveConstantMessageAsync(connectingMessageId);
                        return;
                    }
                    
                    DoubleTapLevel doubleTapLevel =
                        await _bluetoothFirmwareStatusService.GetCurrentDoubleTapLevelAsync(_cancellationTokenSource.Token);
                    // Rotate maps to Rotate; every other level maps to DoubleTap.
                    AppDeviceSettings.LastConnectedTurnOnMethod =
                        doubleTapLevel == DoubleTapLevel.Rotate
                            ? TurnOnMethod.Rotate
                            : TurnOnMethod.DoubleTap;
                    
                    // The Bluetooth service's Cancel is called after the serial and turn-on method
                    // are read and before the server registration call.
                    await _bluetoothService.Cancel();
                    
                    // Registers using the device Id, the serial read above, a newly generated
                    // pincode and the device name, under the same cancellation token.
                    var result = await _deviceController.RegisterModule(_currentDevice.Id, serialNumber, _encryptionService.GenerateRandomPincode(),  _currentDevice.Name,_cancellationTokenSource.Token);
                    Logger.Singleton.Info(nameof(OnBoardingConnectDeviceViewModel), $"Registration Status: {result.Status}");
                    // Only Success runs Cleanup. AlreadyRegistered (the device is on another
                    // account) and every other status leave it off the account: the user is told,
                    // and the list and scan, stopped with the link above, start again.
                    switch (result.Status)
                    {
                        case ModuleRegistrationStatus.Success:
                            AnalyticsService.Track(AnalyticsConstants.UserEvents.RegisteredModuleEvent, (AnalyticsConstants.Properties.ModuleIdProperty, result?.Module?.ID.ToString()??""), (AnalyticsConstants.Properties.ModuleNameProperty, result?.Module?.Name), (AnalyticsConstants.Properties.OnBoardingChoiceProperty, OnBoardingSettings.OnBoardingChoice.ToString()), (AnalyticsConstants.Properties.ContextProperty, AnalyticsConstants.UserEvents.OnboardingContextEvent));
                            await Cleanup();
                            break;
                        case ModuleRegistrationStatus.AlreadyRegistered:
                        default:
                            _currentDevice = null;
                            await _dialogService.ShowOkAsync(Localisation.Verify_Bravodex_Device_Dialog_Registration_Fail_Title,
                                Localisation.Verify_Bravodex_Device_Dialog_Registration_Fail_Subtitle);
                            await StopScan();
                            await StartScan();
                            await _dialogService.RemoveConstantMessageAsync(connectingMessageId);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including cancellation from leaving the page or losing
                    // internet, is logged and shows the connection-lost dialog. As on the other
                    // failure paths the device is cleared, the connecting message removed and the
                    // scan started again, unless the page has left or internet is gone.
                    Logger.Singleton.LogException(ex);
                    _currentDevice = null;
                    await _dialogService.ShowOkAsync(Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Failed_Title,
                        Localisation.Take_Measurement_Dialog_Bluetooth_Connection_Lost_Body);
                    await StopScan();
                    if (_connectivityService.IsConnected())
                        await StartScan();
                    await _dialogService.RemoveConstantMessageAsync(connectingMessageId);
                }
                        
            });
        }
        
        /// <summary>
        /// The success path: it clears the current device, removes the connecting message and then
        /// finishes the onboarding step.
        /// </summary>
        private async Task Cleanup()
        {
            _currentDevice = null;
            await _dialogService.RemoveConstantMessageAsync(connectingMessageId);
            await OnFinish();
        }
    }
}
