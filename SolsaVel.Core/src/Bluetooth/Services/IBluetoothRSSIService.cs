/*
 * Contract for a pausable service that returns the current signal strength as an int.
 */
using System.Threading;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothRSSIService
    {
        void Pause();
        void Resume();

        Task<int> GetCurrentRSSI(CancellationToken token);
    }
}
