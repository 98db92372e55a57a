/*
 * Answers asynchronously whether the user can access a given FeatureKey.
 */
using SolsaVel.Core.Services.Models.UserFeatures;

namespace SolsaVel.Core.Services.Interfaces
{
    public interface IUserFeatureService
    {
        Task<bool> CheckUserFeatureAccessAsync(FeatureKey featureKey, CancellationToken token);
    }
}
