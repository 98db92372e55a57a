/*
 * Exposes load, save, delete and update of setting-out models by passing each call straight to the
 * injected repository and returning its task unchanged. Results, integer return values and
 * exceptions are therefore whatever the repository produces. No caching or validation happens
 * here, and the service holds no state besides the repository reference.
 */
using SolsaVel.Core.Database.Repositories;
using SolsaVel.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolsaVel.Core.Services
{
    public class SettingOutService : ISettingOutService
    {
        private readonly ISettingOutRepository settingOutRepository;

        public SettingOutService(ISettingOutRepository _settingOutRepository)
        {
            settingOutRepository = _settingOutRepository;
        }

        public Task<List<SettingOutModel>> GetSettingOutModelsAsync()
        {
            return settingOutRepository.GetSettingOutModelsAsync();
        }
        public Task<int> SaveSettingOutModelAsync(SettingOutModel model)
        {
            return settingOutRepository.SaveSettingOutModelAsync(model);
        }
        public Task<int> DeleteSettingOutModelAsync(SettingOutModel model)
        {
            return settingOutRepository.DeleteSettingOutModelAsync(model);
        }
        public Task<int> UpdateSettingOutModelAsync(SettingOutModel model)
        {
            return settingOutRepository.UpdateSettingOutModelAsync(model);
        }
    }
}
