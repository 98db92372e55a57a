/*
 * Contract for a battery service that can be paused and resumed, and that returns the current
 * level as an IBluetoothBatteryEvent through a cancellable async query.
 */
using System.Threading;
using SolsaVel.Core.Bluetooth.Models;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothBatteryService
    {
        void Pause();
        void Resume();
        Task<IBluetoothBatteryEvent> GetCurrentBatteryLevelAsync(CancellationToken token);
    }
}
