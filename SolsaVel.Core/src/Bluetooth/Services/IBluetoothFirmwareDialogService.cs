/*
 * Contract that shows a firmware update dialog for a ModuleFirmwareStatus and resets saved
 * settings.
 */
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Firmware;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothFirmwareDialogService
    {
        Task<bool> ShowUpdateDialog(ModuleFirmwareStatus status);
        void ResetSavedSettings();
    }
}
