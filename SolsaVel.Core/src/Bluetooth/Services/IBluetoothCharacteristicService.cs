/*
 * Contract that resolves a BaseCharacteristicHandler for one BravodexCharacteristic type on a
 * Plugin.BLE IDevice. The cancellation token defaults to none.
 */
using System.Threading;
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothCharacteristicService
    {
        Task<BaseCharacteristicHandler> GetBravodexCharacteristic(IDevice device, BravodexCharacteristic type, CancellationToken cancellationToken = default);
    }
}
