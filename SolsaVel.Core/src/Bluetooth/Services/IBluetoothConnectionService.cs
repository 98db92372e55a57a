/*
 * Contract for connecting to Plugin.BLE devices, exposing CurrentDevice and events for connection,
 * disconnection, lost connections and connection errors. Connect and reconnect report their
 * outcomes through optional callbacks. Disconnecting can be done directly, passively, or on
 * background.
 */
using System.Threading;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothConnectionService
    {
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionError;

        IDevice CurrentDevice { get; }

        /// <summary>
        /// Every callback defaults to null. onConnectionFailed receives the plugin's
        /// DeviceConnectionException, and continueWith receives a bool.
        /// </summary>
        Task ConnectAsync(IDevice device, Action<DeviceConnectionException> onConnectionFailed = null, Action<Exception> onCancelled = null, Action<Exception> onError = null, Action<bool> continueWith = null, CancellationToken cancellationToken = default);
        Task ReconnectAsync(Guid guid, Action<DeviceConnectionException> onConnectionFailed = null, Action<Exception> onCancelled = null, Action<Exception> onError = null, Action<bool> continueWith = null, CancellationToken cancellationToken = default);
        Task Disconnect();

        /// <summary>
        /// minTimeMS defaults to 0 milliseconds. CancelPassiveDisconnect is the matching call to
        /// withdraw it.
        /// </summary>
        void DisconnectPassively(int minTimeMS = 0);
        void CancelPassiveDisconnect();

        Task DisconnectOnBackground();
    }
}
