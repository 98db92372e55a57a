/*
 * Declares the Bluetooth operations for updating a module. The firmware steps are unlock, reboot
 * to bootloader, erase flash, transfer image and reboot. The calibration steps are unlock,
 * prepare, send packets and flash. These match the stages listed in FirmwareUpdateStatus. Every
 * method except stopping status listening takes a cancellation token.
 */
using SolsaVel.Core.Services.Models.Firmware;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothFirmwareUpdateService
    {
        /// <summary>
        /// Progress arrives as a plain int value.
        /// </summary>
        event EventHandler<int> OnProgressUpdated;

        Task RecoverFromBootloaderAsync(CancellationToken token);
        Task StartListeningForFirmwareStatusUpdatesAsync(CancellationToken token);
        Task StopListeningForFirmwareStatusUpdatesAsync();
        Task UnlockFirmwareUpdateProcessAsync(CancellationToken token);
        Task RebootModuleToBootloaderAsync(CancellationToken token);
        Task EraseFlashAsync(CancellationToken token);
        Task TransferFirmwareImageAsync(FirmwareVersion firmware, CancellationToken token);
        Task RebootFirmwareModuleAsync(CancellationToken token);

        Task UpdateBluetoothFirmwareAsync(CancellationToken token);

        Task UnlockCalibrationUpdateAsync(CancellationToken token);
        Task SendCalibrationPrepareCommandAsync(CancellationToken token);
        Task SendCalibrationDataPacketsAsync(double[][] data, CancellationToken token);
        Task SendCalibrationFlashCommandAsync(CancellationToken token);

    }
}
