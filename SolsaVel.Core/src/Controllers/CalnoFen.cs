/*
 * Exposes module registration, verification, selection and firmware-version updates by delegating
 * each call to the user device service. DidChange subscriptions are forwarded to that service's
 * event, so handlers are attached to the service itself rather than stored here. VerifyModule
 * differs from the other methods by returning only the status from the service's result.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Api;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.WebApi.Models.ResponseModels;

namespace SolsaVel.Core.Controllers;

public class CalnoFen : ICalnoFen
{
    private readonly IUserDeviceService _userDeviceService;

    /// <summary>
    /// Serialises adds and removes made through this object; it does not guard direct subscriptions
    /// on the service.
    /// </summary>
    private object didChangeLock = new object();
    public event EventHandler DidChange
    {
        add
        {
            lock (didChangeLock)
            {
                _userDeviceService.DidChange += value;
            }
        }

        remove
        {
            lock (didChangeLock)
            {
                _userDeviceService.DidChange -= value;
            }
        }
    }


    public CalnoFen(IUserDeviceService userDeviceService)
    {
        _userDeviceService = userDeviceService;
    }

    public bool HasBravodexModule() => _userDeviceService.HasBravodexModule();
    public BravodexModule CurrentModule() => _userDeviceService.CurrentModule();

    /// <summary>
    /// Returns the service's list each time rather than a snapshot taken here.
    /// </summary>
    public List<BravodexModule> CurrentModules => _userDeviceService.CurrentModules;
    public BravodexModule SelectDeviceWithName(string name) => _userDeviceService.SelectDeviceWithName(name);

    public void SetModuleFirmwareVersion(string moduleName, FirmwareVersion version)
    {
        _userDeviceService.SetModuleFirmwareVersion(moduleName, version);
    }
 

    public Task<ModuleRegistrationReponse> RegisterModule(Guid bleGuid, string serialNumber, string modulePassword, string moduleName, CancellationToken token)
    {
        return _userDeviceService.RegisterModule(bleGuid, serialNumber, modulePassword, moduleName, token);
    }

    public async Task<bool> DeregisterModule(BravodexModule module, CancellationToken token)
    {
        return await _userDeviceService.DeregisterModule(module, token);
    }

    public Task<ModuleValidationStatus> VerifyExistingModule(BravodexModule module, CancellationToken token)
    {
        return _userDeviceService.VerifyExistingModule(module, token);
    }

    public async Task<ModuleValidationStatus> VerifyModule(string serialNumber, CancellationToken token)
    {
        // Only Status is passed on; the rest of the service's result is dropped.
        var result = await _userDeviceService.VerifyModule(serialNumber, token);

        return result.Status;
    }

    public void Save()
    {
        _userDeviceService.Save();
    }
}
