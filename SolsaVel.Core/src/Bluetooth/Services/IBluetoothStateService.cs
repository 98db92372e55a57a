/*
 * Contract exposing Bluetooth adapter state through Available and IsOn flags, a
 * CurrentBluetoothState property, an async query and a change event.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothStateService
    {
        event EventHandler<BluetoothStateChangedArgs> BluetoothStateChanged;
        bool Available { get; }
        bool IsOn { get; }
        BluetoothState CurrentBluetoothState { get; }
        Task<BluetoothState> GetCurrentBluetoothStateAsync();
    }
}
