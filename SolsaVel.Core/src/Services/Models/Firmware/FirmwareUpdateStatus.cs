/*
 * Orders firmware update stages from Pending, value 0, through the firmware and calibration stages
 * to Complete at 11. The trailing comments give each member's implicit integer.
 */
namespace SolsaVel.Core.Services.Models.Firmware
{
    public enum FirmwareUpdateStatus
    {
        Pending,
        Unlocking,                      // 1
        RebootingToBootloader,          // 2
        ErasingFlash,                   // 3
        DownloadingFirmwareImage,       // 4
        Rebooting,                      // 5
        UpdatingFirmware,               // 6
        UnlockingCalibration,           // 7
        PreparingCalibration,           // 8
        DownloadingCalibration,         // 9
        FlashingCalibration,            // 10
        Complete,                       // 11
    }
}
