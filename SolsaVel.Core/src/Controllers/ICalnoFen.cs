/*
 * Contract managing BravodexModule entries. Modules can be registered, deregistered and verified
 * asynchronously, selected by name, and given a firmware version by name, and changes are
 * persisted with Save. CurrentModule returns a single module, CurrentModules returns the list, and
 * DidChange raises notifications.
 */
using System.Threading;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Api;
using SolsaVel.Core.Services.Models.Firmware;

namespace SolsaVel.Core.Controllers
{
    public interface ICalnoFen
    {
        BravodexModule CurrentModule();
        event EventHandler DidChange;
        List<BravodexModule> CurrentModules { get; }

        Task<bool> DeregisterModule(BravodexModule module, CancellationToken token);
        bool HasBravodexModule();
        /// <summary>
        /// Registration needs the BLE Guid, serial number, module password and module name, and
        /// returns a registration response.
        /// </summary>
        Task<ModuleRegistrationReponse> RegisterModule(Guid bleGuid, string serialNumber, string modulePassword, string moduleName, CancellationToken token);
        BravodexModule SelectDeviceWithName(string name);
        void SetModuleFirmwareVersion(string moduleName, FirmwareVersion version);
        Task<ModuleValidationStatus> VerifyExistingModule(BravodexModule module, CancellationToken token);
        Task<ModuleValidationStatus> VerifyModule(string serialNumber, CancellationToken token);
        void Save();
    }
}
