/*
 * Checks whether the Facebook and Twitter apps exist and opens their URLs.
 */
namespace SolsaVel.Core.Services
{
    public interface ISocialService
    {
        bool HasFacebookApp();

        bool HasTwitterApp();

        Task OpenFacebookUrl();

        Task OpenTwitterUrl();
    }
}
