/*
 * Base class for handlers that open files passed to the app. HandleAsync only prepares navigation
 * and returns null, because no reply or return link is needed.
 */
using System.Threading.Tasks;
using MvvmCross.Navigation;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Handlers.ExternalFile;

public abstract class ExternalAssetHandler : DeepLinkHandler
{
    protected ExternalAssetHandler(IMvxNavigationService navigationService) : base(navigationService)
    {
    }

    public override bool RequiredReturnLink => false;

    public override async Task<JObject> HandleAsync(Models.DeepLinkQuery query)
    {
        await PrepareAppForDeeplink(query);
        return null;
    }
}
