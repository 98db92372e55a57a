/*
 * Contract that reports module firmware: current and latest versions, Pro and high-rate flags and
 * a module string. It also offers cancellable async queries for firmware status, the current
 * version and the DoubleTapLevel.
 */
using System.Threading;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Firmware;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothFirmwareStatusService
    {
        FirmwareVersion CurrentVersion { get; }
        FirmwareVersion LatestVersion { get; }

        bool IsPro { get; }
        bool IsHighRate { get; }
        string Module { get; }

        Task<ModuleFirmwareStatus> CheckModuleFirmwareStatusAsync(CancellationToken token);
        Task<FirmwareVersion> GetCurrentFirmwareVersionAsync(CancellationToken token);
        Task<DoubleTapLevel> GetCurrentDoubleTapLevelAsync(CancellationToken token);
    }
}
