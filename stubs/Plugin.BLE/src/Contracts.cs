// Stands in for Plugin.BLE's contracts: the Bluetooth stack, adapter, device, service and characteristic interfaces SolsaVel uses.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum BluetoothState { Unknown, Unavailable, Unauthorized, TurningOn, On, TurningOff, Off }

    public enum ScanMode { LowPower, LowLatency }

    public interface IBluetoothLE
    {
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
        BluetoothState State { get; }
        bool IsAvailable { get; }
        bool IsOn { get; }
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceAdvertised;
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionError;
        event EventHandler ScanTimeoutElapsed;

        bool IsScanning { get; }
        int ScanTimeout { get; set; }
        ScanMode ScanMode { get; set; }
        IReadOnlyList<IDevice> DiscoveredDevices { get; }

        Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, CancellationToken cancellationToken = default);
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
        Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        int Rssi { get; }
        DeviceState State { get; }
        IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }

        Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);
        Task<bool> UpdateRssiAsync();
        Task<int> RequestMtuAsync(int requestValue);
    }

    public interface IService
    {
        Guid Id { get; }
        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
    }

    public interface ICharacteristic
    {
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Guid Id { get; }
        byte[] Value { get; }

        Task<(byte[] data, int resultCode)> ReadAsync(CancellationToken cancellationToken = default);
        Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
        Task StartUpdatesAsync(CancellationToken cancellationToken = default);
        Task StopUpdatesAsync(CancellationToken cancellationToken = default);
    }
}
