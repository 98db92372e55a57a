// Stands in for Plugin.BLE's Bluetooth stack and adapter: scans for, connects to and disconnects from the one simulated device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    public class BluetoothLE : IBluetoothLE
    {
        private BluetoothState _state = BluetoothState.On;

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public BluetoothState State
        {
            get => _state;
            set
            {
                var old = _state;
                _state = value;
                // Switching the radio off ends the link without a disconnect from the app.
                if (value != BluetoothState.On) SimulatedDevice.Current.Drop(null);
                if (old != value) StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, value));
            }
        }

        public bool IsAvailable => State != BluetoothState.Unavailable;
        public bool IsOn => State == BluetoothState.On;
        public IAdapter Adapter { get; } = new AdapterBase();
    }
}

namespace Plugin.BLE.Abstractions
{
    public class AdapterBase : IAdapter
    {
        private readonly List<IDevice> _discovered = new();
        private CancellationTokenSource _scan;

        public event EventHandler<DeviceEventArgs> DeviceAdvertised;
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionError;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning => _scan != null;
        public int ScanTimeout { get; set; } = 10000;
        public ScanMode ScanMode { get; set; } = ScanMode.LowPower;

        public IReadOnlyList<IDevice> DiscoveredDevices
        {
            get { lock (_discovered) return _discovered.ToList(); }
        }

        public AdapterBase()
        {
            SimulatedDevice.Current.ConnectionLost += message =>
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = SimulatedDevice.Current, ErrorMessage = message });
        }

        /// <summary>
        /// Listens until ScanTimeout, reporting every advertisement heard; a device is "discovered" once per scan.
        /// </summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, CancellationToken cancellationToken = default)
        {
            if (IsScanning) return;
            var scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _scan = scan;
            lock (_discovered) _discovered.Clear();
            Trace.Message("Adapter: Starting a scan for devices.");
            var end = DateTime.UtcNow.AddMilliseconds(ScanTimeout);
            try
            {
                while (DateTime.UtcNow < end)
                {
                    await Task.Delay(ScanMode == ScanMode.LowLatency ? 250 : 1000, scan.Token);
                    var device = SimulatedDevice.Current;
                    if (!CrossBluetoothLE.Current.IsOn || !device.Advertising) continue;
                    if (serviceUuids?.Length > 0 && !serviceUuids.Contains(device.ServiceId)) continue;
                    device.Rssi = -62 + Random.Shared.Next(-4, 5);
                    bool isNew;
                    lock (_discovered)
                    {
                        isNew = !_discovered.Contains(device);
                        if (isNew) _discovered.Add(device);
                    }
                    DeviceAdvertised?.Invoke(this, new DeviceEventArgs { Device = device });
                    if (isNew) DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                }
                _scan = null;
                Trace.Message("Adapter: Scan timeout has elapsed.");
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                Trace.Message("Adapter: Scan was cancelled.");
            }
            finally
            {
                if (_scan == scan) _scan = null;
                scan.Dispose();
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            var scan = _scan;
            _scan = null;
            scan?.Cancel();
            return Task.CompletedTask;
        }

        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (device is SimulatedDevice { State: DeviceState.Connected }) return;
            Trace.Message("Adapter: Connecting to {0}.", device?.Name);
            await Task.Delay(300, cancellationToken);
            // Only a device in range and advertising accepts a connection.
            if (device is not SimulatedDevice simulated || !CrossBluetoothLE.Current.IsOn || !simulated.Advertising)
            {
                var message = $"Connect to {device?.Name} failed: GattCallback error: 133";
                DeviceConnectionError?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = message });
                throw new DeviceConnectionException(device?.Id ?? Guid.Empty, device?.Name, message);
            }
            simulated.State = DeviceState.Connected;
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = simulated });
        }

        public Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default) =>
            ConnectToKnownDeviceNativeAsync(deviceGuid, connectParameters, cancellationToken);

        public async Task<IDevice> ConnectToKnownDeviceNativeAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (deviceGuid != SimulatedDevice.Current.Id)
                throw new DeviceConnectionException(deviceGuid, null, $"Device {deviceGuid} not found.");
            await ConnectToDeviceAsync(SimulatedDevice.Current, connectParameters, cancellationToken);
            return SimulatedDevice.Current;
        }

        public async Task DisconnectDeviceAsync(IDevice device)
        {
            if (device is not SimulatedDevice { State: DeviceState.Connected } simulated) return;
            Trace.Message("Adapter: Disconnecting {0}.", device.Name);
            await Task.Delay(50);
            simulated.Drop(null);
            DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = simulated });
        }
    }
}
