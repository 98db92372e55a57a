/*
 * Contract for driving a laser unit. The laser can be turned on, turned off or shut down, single
 * or continuous readings arrive through OnLDMData, and OnLDMReady signals readiness as a bool.
 */
using System.Threading;
using SolsaVel.Core.Bluetooth.Models;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothLDMService
    {
        event EventHandler<LDMDataEventArgs> OnLDMData;
        event EventHandler<bool> OnLDMReady;

        bool IsActive { get; }

        Task TurnOnLaser(CancellationToken token);
        Task TurnOffLaser(CancellationToken token);
        Task ShutDownLaser(CancellationToken token);

        Task OneShot(CancellationToken token);
        /// <summary>
        /// Unlike OneShot, this returns the reading itself as LDMDataEventArgs.
        /// </summary>
        Task<LDMDataEventArgs> OneShotAndWait(CancellationToken token);

        Task StartContinuous(CancellationToken token);
        Task StopContinuous(CancellationToken token);
    }
}
