/*
 * Deletes, lists, saves and updates setting-out models asynchronously, with each write returning
 * an int.
 */
using SolsaVel.Core.Models;

namespace SolsaVel.Core.Services;

public interface ISettingOutService
{
    Task<int> DeleteSettingOutModelAsync(SettingOutModel model);

    Task<List<SettingOutModel>> GetSettingOutModelsAsync();

    Task<int> SaveSettingOutModelAsync(SettingOutModel model);

    Task<int> UpdateSettingOutModelAsync(SettingOutModel model);
}
