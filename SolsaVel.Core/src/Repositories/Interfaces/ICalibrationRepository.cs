/*
 * Fetches a module's calibration by serial number and MAC address asynchronously, with an optional
 * cancellation token.
 */
using SolsaVel.Core.Services.Models.Firmware;

namespace SolsaVel.Core.Repositories.Interfaces
{
    public interface ICalibrationRepository
    {
        Task<Services.Models.Firmware.Calibration> GetCalibrationAsync(string serialNumber, string macAddress, CancellationToken token = default);
    }
}
