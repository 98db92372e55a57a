/*
 * Disconnects Bluetooth through IBluetoothConnectionService when the app goes to the background,
 * but only while IsActive is true. IsActive defaults to true, and Enable and Disable switch it.
 */
using System.Threading.Tasks;
using SolsaVel.Core.Bluetooth.Services;

namespace SolsaVel.Core.Services.Interfaces
{
    public class BackgroundDisconnectService : IBackgroundDisconnectService
    {
        private readonly IBluetoothConnectionService _bluetoothConnectionService;

        public bool IsActive { get; set; } = true;

        public BackgroundDisconnectService(IBluetoothConnectionService connectionService)
        {
            _bluetoothConnectionService = connectionService;
        }

        public void DisconnectOnBackground()
        {
            // The disconnect runs on a thread-pool task that is not awaited, so this returns at
            // once and its exceptions never reach the caller.
            if(IsActive) Task.Run(async () =>
            {
                await _bluetoothConnectionService.DisconnectOnBackground();
            });
        }

        public void Enable()
            => IsActive = true;

        public void Disable()
            => IsActive = false;
    }
}
