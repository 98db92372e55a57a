/*
 * Fetches the available firmware versions asynchronously and can be cancelled through the token.
 */
using SolsaVel.Core.Services.Models.Firmware;

namespace SolsaVel.Core.Repositories.Interfaces;

public interface IFirmwareVersionRepository
{
    Task<List<FirmwareVersion>> GetAvailableFirmwareVersionsAsync(CancellationToken token);
}
