/*
 * Contract that persists SettingOutModel items: it lists them all and saves, updates or deletes
 * one, with each write returning an int.
 */
using SolsaVel.Core.Models;

namespace SolsaVel.Core.Database.Repositories
{
    public interface ISettingOutRepository
    {
        Task<int> DeleteSettingOutModelAsync(SettingOutModel model);
        Task<List<SettingOutModel>> GetSettingOutModelsAsync();
        Task<int> SaveSettingOutModelAsync(SettingOutModel model);
        Task<int> UpdateSettingOutModelAsync(SettingOutModel model);
    }
}
