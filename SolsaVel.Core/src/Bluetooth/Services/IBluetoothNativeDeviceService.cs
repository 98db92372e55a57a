/*
 * Contract returning two names for a Plugin.BLE device: GetDeviceName and NativeName.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothNativeDeviceService
    {
        string GetDeviceName(IDevice device);
        string NativeName(IDevice device);
    }
}
