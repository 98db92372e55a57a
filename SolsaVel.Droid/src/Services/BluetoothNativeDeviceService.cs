// The platform's own name for a device (Android: the Bluetooth device's name), used when its advertisement names none.
using Plugin.BLE.Abstractions.Contracts;
using SolsaVel.Core.Bluetooth.Services;

namespace SolsaVel.Droid.Services
{
    public class BluetoothNativeDeviceService : BluetoothDeviceNameService
    {
        public override string NativeName(IDevice device) => device?.Name;
    }
}
