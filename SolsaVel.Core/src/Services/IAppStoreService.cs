/*
 * Opens the app's store page or review page asynchronously.
 */
namespace SolsaVel.Core.Services
{
    public interface IAppStoreService
    {
        Task GoToStorePage();
        Task GoToStoreReviewPage();
    }
}
