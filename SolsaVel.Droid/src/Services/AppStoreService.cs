// Opens the app's store page (Play Store) through the browser service; the package id is the one the head's intent actions carry.
using System.Threading.Tasks;
using SolsaVel.Core.Services;

namespace SolsaVel.Droid.Services
{
    public class AppStoreService : IAppStoreService
    {
        const string StorePage = "market://details?id=com.bravodex.solsavel";
        readonly IBrowserService _browserService;

        public AppStoreService(IBrowserService browserService) => _browserService = browserService;

        public Task GoToStorePage() => _browserService.OpenBrowser(StorePage);
        public Task GoToStoreReviewPage() => _browserService.OpenBrowser(StorePage);
    }
}
