using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Api;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.WebApi.BravodexDevice;
using SolsaVel.Core.WebApi.Models.RequestModels;
using SolsaVel.Core.WebApi.Models.ResponseModels;
using SolsaVel.Core.WebApi.Models.Result;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// The signed-in user's devices, registered and checked through the web API and kept in the
    /// preferences. One of them is the selected device.
    /// </summary>
    public class UserDeviceService : IUserDeviceService
    {
        private const string ModulesKey = "user_device_modules";
        private static readonly TimeSpan VerifiedPeriod = TimeSpan.FromDays(3);

        private readonly IBravodexDeviceApi _deviceApi;
        private readonly IPreferencesService _preferencesService;
        private readonly IDateTimeService _dateTimeService;

        public List<BravodexModule> CurrentModules { get; }

        public event EventHandler DidChange;

        public UserDeviceService(IBravodexDeviceApi deviceApi, IPreferencesService preferencesService, IDateTimeService dateTimeService)
        {
            _deviceApi = deviceApi;
            _preferencesService = preferencesService;
            _dateTimeService = dateTimeService;
            CurrentModules = _preferencesService.Get<List<BravodexModule>>(ModulesKey, null) ?? new List<BravodexModule>();
        }

        /// <summary>
        /// The selected device; with none selected the first is selected.
        /// </summary>
        public BravodexModule CurrentModule()
        {
            var module = CurrentModules.FirstOrDefault(x => x.IsSelected);
            if (module == null && CurrentModules.Count > 0)
            {
                module = CurrentModules[0];
                module.IsSelected = true;
                Save();
            }
            return module;
        }

        public bool HasBravodexModule() => CurrentModules.Count > 0;

        public BravodexModule SelectDeviceWithName(string name)
        {
            var module = CurrentModules.FirstOrDefault(x => x.Name == name);
            if (module != null)
            {
                CurrentModules.ForEach(x => x.IsSelected = x == module);
                Save();
            }
            return module;
        }

        public void SetModuleFirmwareVersion(string moduleName, FirmwareVersion version)
        {
            var module = CurrentModules.FirstOrDefault(x => x.Name == moduleName);
            if (module == null) return;
            module.LastKnownFirmwareVersion = version;
            Save();
        }

        public async Task<ModuleRegistrationReponse> RegisterModule(Guid bleGuid, string serialNumber, string modulePassword, string moduleName, CancellationToken token)
        {
            var response = await _deviceApi.RegisterNewDevice(new RegisterBravodexDeviceRequestModel { Serial = serialNumber, DeviceName = moduleName, Password = modulePassword }, token);
            var result = new ModuleRegistrationReponse
            {
                Status = response.Status switch
                {
                    ApiResultStatus.Done when response.Result?.Blocked == true => ModuleRegistrationStatus.Blocked,
                    ApiResultStatus.Done => ModuleRegistrationStatus.Success,
                    ApiResultStatus.Forbidden => ModuleRegistrationStatus.AlreadyRegistered,
                    ApiResultStatus.NotFound => ModuleRegistrationStatus.InvalidModule,
                    _ => ModuleRegistrationStatus.Unknown
                }
            };
            Logger.Singleton.Info(nameof(UserDeviceService), $"Registering {serialNumber}: {result.Status}");
            if (result.Status != ModuleRegistrationStatus.Success)
                return result;

            result.Module = new BravodexModule
            {
                BleGuid = bleGuid,
                ID = response.Result.DeviceId,
                MacAddress = response.Result.MacAddress,
                SerialNumber = serialNumber,
                Name = moduleName,
                Password = modulePassword,
                ModelID = response.Result.ModelId,
                LastVerificationDate = _dateTimeService.UtcNow
            };
            CurrentModules.RemoveAll(x => x.SerialNumber == serialNumber);
            CurrentModules.ForEach(x => x.IsSelected = false);
            result.Module.IsSelected = true;
            CurrentModules.Add(result.Module);
            Save();
            return result;
        }

        /// <summary>
        /// A borrowed device is only forgotten here. One the server no longer knows counts as
        /// deregistered.
        /// </summary>
        public async Task<bool> DeregisterModule(BravodexModule module, CancellationToken token)
        {
            if (!module.IsBorrowed)
            {
                var response = await _deviceApi.DeleteDevice(module.SerialNumber, token);
                if (response.Status != ApiResultStatus.Done && response.Status != ApiResultStatus.NotFound)
                    return false;
            }
            CurrentModules.Remove(module);
            Save();
            return true;
        }

        /// <summary>
        /// A device checked in the last three days is taken as valid without asking again; so is one
        /// whose check gives no answer.
        /// </summary>
        public async Task<ModuleValidationStatus> VerifyExistingModule(BravodexModule module, CancellationToken token)
        {
            if (module == null)
                return ModuleValidationStatus.Unknown;
            var now = _dateTimeService.UtcNow;
            if (now - module.LastVerificationDate <= VerifiedPeriod)
                return ModuleValidationStatus.Valid;

            var (status, _) = await VerifyModule(module.SerialNumber, token);
            if (status == ModuleValidationStatus.Valid)
            {
                module.LastVerificationDate = now;
                Save();
            }
            return status == ModuleValidationStatus.Unknown ? ModuleValidationStatus.Valid : status;
        }

        /// <summary>
        /// Valid when the device is this user's or no one's yet (the server knows only registered
        /// devices); one registered to another account is locked to its password.
        /// </summary>
        public async Task<(ModuleValidationStatus Status, GetBravodexDeviceResponseModel Device)> VerifyModule(string serialNumber, CancellationToken token)
        {
            var response = await _deviceApi.GetDeviceBySerial(serialNumber, token);
            var status = response.Status switch
            {
                ApiResultStatus.Done when response.Result?.Blocked == true => ModuleValidationStatus.Blocked,
                ApiResultStatus.Done or ApiResultStatus.NotFound => ModuleValidationStatus.Valid,
                ApiResultStatus.Forbidden => ModuleValidationStatus.WrongPassword,
                ApiResultStatus.NetworkError or ApiResultStatus.Timeout => ModuleValidationStatus.NoDataConnection,
                _ => ModuleValidationStatus.Unknown
            };
            Logger.Singleton.Info(nameof(UserDeviceService), $"Verifying {serialNumber}: {response.Status} -> {status}");
            return (status, response.Result);
        }

        /// <summary>
        /// Replaces the list with the account's devices, keeping what only this phone knows (BLE id,
        /// password, selection, firmware) for devices it already had. Borrowed devices stay.
        /// </summary>
        public async Task RefreshModulesFromCloud(CancellationToken token)
        {
            var response = await _deviceApi.GetAllUserDevices(token);
            if (!response.WasSuccessful || response.Result == null)
                return;

            var modules = response.Result.Select(device =>
            {
                var module = CurrentModules.FirstOrDefault(x => x.SerialNumber == device.Serial) ?? new BravodexModule { LastVerificationDate = _dateTimeService.UtcNow };
                (module.ID, module.SerialNumber, module.Name, module.ModelID) = (device.DeviceId, device.Serial, device.DeviceName, device.ModelId);
                return module;
            }).Concat(CurrentModules.Where(x => x.IsBorrowed)).ToList();
            CurrentModules.Clear();
            CurrentModules.AddRange(modules);
            Save();
        }

        public void Cleardown()
        {
            CurrentModules.Clear();
            _preferencesService.Remove(ModulesKey);
            DidChange?.Invoke(this, EventArgs.Empty);
        }

        public void Save()
        {
            _preferencesService.Set(ModulesKey, CurrentModules);
            DidChange?.Invoke(this, EventArgs.Empty);
        }
    }
}
