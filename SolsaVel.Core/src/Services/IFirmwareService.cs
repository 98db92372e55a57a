/*
 * Declares asynchronous firmware operations for a module. They cover initializing with a module,
 * connecting and disconnecting, reading the current and latest versions, fetching calibration,
 * running updates or recoveries under a cancellation token, and querying status, repair need and
 * update progress. Callers can assign the NotifyProgressUpdated Action<int> to receive integer
 * progress values.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Services.Models.Firmware;
using System.Threading;

namespace SolsaVel.Core.Services {
	public interface IFirmwareService
	{
		Action<int> NotifyProgressUpdated { get; set; }

		bool IsPluggedInViaUsb { get; }

		Task InitializeAsync(BravodexModule moasureModule);

		/// <summary>
		/// A null timeout leaves the wait length to the implementation.
		/// </summary>
		Task ConnectToModuleAsync(int? timeout = null);

		Task DisconnectFromModuleAsync();

		/// <summary>
		/// forceRecheck defaults to false, so a plain call lets the implementation decide whether
		/// to reuse a known version.
		/// </summary>
		Task<FirmwareVersion> GetCurrentFirmwareVersionAsync(bool forceRecheck = false);

		Task<FirmwareVersion> GetLatestFirmwareVersionAsync();

		Task RetrieveLatestCalibrationAsync();

        Task PerformFirmwareUpdateAsync(FirmwareUpdate firmwareUpdate, CancellationToken cancellationToken);

        Task PerformFirmwareRecoveryAsync(FirmwareUpdate firmwareUpdate, bool calibrationOnly, CancellationToken cancellationToken);

		Task<ModuleFirmwareStatus> CheckModuleFirmwareStatusAsync(BravodexModule moasureModule, bool measurementInProgress = false);

		Task<ModuleFirmwareStatus> GetModuleFirmwareStatusAsync(BravodexModule moasureModule);

		Task<bool> GetModuleNeedsRepairingAsync(int moduleId, FirmwareVersion currentFirmwareVersion);

		/// <summary>
		/// A null moduleId leaves the choice of module to the implementation.
		/// </summary>
		Task<int> GetModuleUpdateProgressAsync(int? moduleId = null);
	}
}
