using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Api;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.WebApi.Models.ResponseModels;

namespace SolsaVel.Core.Services
{
    public interface IUserDeviceService
    {
        /// <summary>
        /// Get-only, but it returns a List, so callers can still change its contents directly.
        /// </summary>
        List<BravodexModule> CurrentModules { get; }

        BravodexModule CurrentModule();

        event EventHandler DidChange;

        /// <summary>
        /// Attempts to deregister the <see cref="BravodexModule"/> with the API.
        /// </summary>
        /// <param name="module">The module to deregister.</param>
        /// <returns>Success of the action.</returns>
        Task<bool> DeregisterModule(BravodexModule module, System.Threading.CancellationToken token);

        bool HasBravodexModule();

        /// <summary>
        /// Registeres a serial number against the current account.
        /// </summary>
        /// <param name="serialNumber">Nine digit serial number.</param>
        /// <param name="bleGuid">Device GUID.</param>
        /// <returns>Registration status of the device/account pairing.</returns>
        Task<ModuleRegistrationReponse> RegisterModule(Guid bleGuid, string serialNumber, string modulePassword, string moduleName, System.Threading.CancellationToken token);

        /// <summary>
        /// Modules are looked up by name here, and SetModuleFirmwareVersion also identifies them by
        /// name.
        /// </summary>
        BravodexModule SelectDeviceWithName(string name);

        void SetModuleFirmwareVersion(string moduleName, FirmwareVersion version);

        Task<ModuleValidationStatus> VerifyExistingModule(BravodexModule module, System.Threading.CancellationToken token);

        /// <summary>
        /// Returns the API device response with the status, so callers get both from a single
        /// request.
        /// </summary>
        Task<(ModuleValidationStatus Status, GetBravodexDeviceResponseModel Device)> VerifyModule(string serialNumber, System.Threading.CancellationToken token);

        Task RefreshModulesFromCloud(System.Threading.CancellationToken token);

        void Cleardown();

        /// <summary>
        /// Save is synchronous and separate from the other members. Changes made through them may
        /// need an explicit Save.
        /// </summary>
        void Save();
    }
}
