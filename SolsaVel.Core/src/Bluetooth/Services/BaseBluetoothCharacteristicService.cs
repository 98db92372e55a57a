/*
 * Base for services that follow the Bluetooth connection: it subscribes to the connection
 * service's connect, disconnect, connection-lost and connection-error events. Connect passes the
 * new device to Attach, and the other three events all call Detach, differing only in their log
 * lines. Subclasses supply Attach and Detach, and if a device is already connected at construction
 * time, Attach runs right away.
 */
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace SolsaVel.Core.Bluetooth.Services
{
    public abstract class BaseBluetoothCharacteristicService
    {
        private readonly IBluetoothCharacteristicService _bluetoothCharacteristicService;
        private readonly IBluetoothConnectionService _bluetoothConnectionService;

        protected IBluetoothCharacteristicService CharacteristicService => this._bluetoothCharacteristicService;
        protected IBluetoothConnectionService ConnectionService => this._bluetoothConnectionService;

        public BaseBluetoothCharacteristicService(IBluetoothCharacteristicService bluetoothCharacteristicService, IBluetoothConnectionService bluetoothConnectionService)
        {
            this._bluetoothConnectionService = bluetoothConnectionService;

            this._bluetoothCharacteristicService = bluetoothCharacteristicService;

            // Initialise runs from the base constructor, so an immediate Attach executes before
            // the derived class's constructor body has run.
            this.Initialise();
        }

        private void Initialise()
        {
            _bluetoothConnectionService.DeviceConnected += OnDeviceConnected;
            _bluetoothConnectionService.DeviceDisconnected += OnDeviceDisconnected;
            _bluetoothConnectionService.DeviceConnectionLost += OnDeviceConnectionLost;
            _bluetoothConnectionService.DeviceConnectionError += OnDeviceConnectionError;

            if (_bluetoothConnectionService.CurrentDevice != null)
            {
                Logging.Logger.Singleton.Info(GetType().Name, $"Attaching to current device ({_bluetoothConnectionService.CurrentDevice})");
                Attach(_bluetoothConnectionService.CurrentDevice);
            }
        }

        private void OnDeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            Logging.Logger.Singleton.Info(GetType().Name, "Detaching from device (ConnectionLost)");
            Detach();
        }

        private void OnDeviceConnectionError(object sender, DeviceErrorEventArgs e)
        {
            // Logged at Trace rather than Info, unlike the other detach paths.
            Logging.Logger.Singleton.Trace(GetType().Name, "Detaching from device (ConnectionError " + e.ErrorMessage + ")");
            Detach();
        }

        private void OnDeviceDisconnected(object sender, DeviceEventArgs e)
        {
            Logging.Logger.Singleton.Info(GetType().Name, "Detaching from device (Disconnect)");
            Detach();
        }

        private void OnDeviceConnected(object sender, DeviceEventArgs e)
        {
            Logging.Logger.Singleton.Info(GetType().Name, "Attaching to device [" + e?.Device?.Name + "]");
            // Attach can receive null if the event args or their device are null.
            Attach(e?.Device);
        }

        protected abstract void Attach(IDevice device);
        protected abstract void Detach();
    }
}
