namespace SolsaVel.Core.Services.Models.Firmware
{
    /// <summary>
    /// An update from the firmware on the module to a newer one.
    /// </summary>
    public class FirmwareUpdate
    {
        public FirmwareVersion PreviousFirmwareVersion { get; }
        public FirmwareVersion LatestFirmwareVersion { get; }

        public FirmwareUpdate(FirmwareVersion previousFirmwareVersion, FirmwareVersion latestFirmwareVersion)
        {
            PreviousFirmwareVersion = previousFirmwareVersion;
            LatestFirmwareVersion = latestFirmwareVersion;
        }
    }
}
