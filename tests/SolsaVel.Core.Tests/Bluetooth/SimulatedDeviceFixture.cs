using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Services;
using Xunit;

namespace SolsaVel.Core.Tests.Bluetooth
{
    // Tests that talk to the one simulated device run one after another.
    [CollectionDefinition("SimulatedDevice")]
    public class SimulatedDeviceCollection { }

    static class SimulatedDeviceHelpers
    {
        public static async Task<ICharacteristic> Characteristic(Guid[] ids)
        {
            await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(SimulatedDevice.Current);
            var service = (await SimulatedDevice.Current.GetServicesAsync())[0];
            return (await service.GetCharacteristicsAsync()).First(c => ids.Contains(c.Id));
        }
    }

    // A characteristic that answers reads with fixed bytes.
    class FixedCharacteristic(Guid id, params byte[] value) : ICharacteristic
    {
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        public Guid Id => id;
        public byte[] Value => value;
        public Task<(byte[] data, int resultCode)> ReadAsync(CancellationToken cancellationToken = default) => Task.FromResult((value, 0));
        public Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default) => Task.FromResult(0);
        public Task StartUpdatesAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task StopUpdatesAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    }

    // Raises the connection events the Bluetooth services attach on; the link itself is made on the adapter.
    class TestConnectionService : IBluetoothConnectionService
    {
        public event EventHandler<DeviceEventArgs> DeviceConnected, DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost, DeviceConnectionError;
        public IDevice CurrentDevice { get; private set; }

        public void Connected(IDevice device)
        {
            CurrentDevice = device;
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
        }

        public Task ConnectAsync(IDevice device, Action<DeviceConnectionException> onConnectionFailed = null, Action<Exception> onCancelled = null, Action<Exception> onError = null, Action<bool> continueWith = null, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task ReconnectAsync(Guid guid, Action<DeviceConnectionException> onConnectionFailed = null, Action<Exception> onCancelled = null, Action<Exception> onError = null, Action<bool> continueWith = null, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task Disconnect() => Task.CompletedTask;
        public void DisconnectPassively(int minTimeMS = 0) { }
        public void CancelPassiveDisconnect() { }
        public Task DisconnectOnBackground() => Task.CompletedTask;
    }

    // What BluetoothTask resolves: the main thread runs work inline, keep-alive and battery polling stay idle.
    class InlineMainThread : IMainThreadService, IBluetoothKeepAliveService, IBluetoothBatteryService
    {
        public event EventHandler<DateTime> OnKeepAliveSent;
        public Task InvokeOnMainThreadAsync(Func<Task> task) => task();
        public Task InvokeOnMainThreadAsync(Action task) { task(); return Task.CompletedTask; }
        public void BeginInvokeOnMainThread(Action task) => task();
        public void Pause() { }
        public void Resume() { }
        public Task<IBluetoothBatteryEvent> GetCurrentBatteryLevelAsync(CancellationToken token) => Task.FromResult<IBluetoothBatteryEvent>(null);
    }
}
