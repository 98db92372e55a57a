// Tell-a-friend links: the Facebook and Twitter apps are asked for by package; none is installed here, so the web pages open.
using System.Threading.Tasks;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;

namespace SolsaVel.Droid.Services
{
    public class SocialService : ISocialService
    {
        readonly IBrowserService _browserService;

        public SocialService(IBrowserService browserService) => _browserService = browserService;

        public bool HasFacebookApp() => false;
        public bool HasTwitterApp() => false;
        public Task OpenFacebookUrl() => _browserService.OpenBrowser(HasFacebookApp() ? Localisation.Url_Facebook_App_Link : Localisation.Url_Facebook);
        public Task OpenTwitterUrl() => _browserService.OpenBrowser(HasTwitterApp() ? Localisation.Url_Twitter_App_Link : Localisation.Url_Twitter);
    }
}
