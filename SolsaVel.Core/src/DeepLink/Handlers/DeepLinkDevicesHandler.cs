/*
 * Answers a deep-link request for the names of the connected devices. HandleAsync needs both a
 * signed-in user and a module list, and throws a DeepLinkException with NoAccount or NoDevices
 * when either is missing or the list is empty. Otherwise it returns Status OK together with the
 * names. The caller must always supply a return link.
 */
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Logging;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Handlers;

public class DeepLinkDevicesHandler : DeepLinkHandler
{
    private readonly IUserAccountController _userAccountController;
    private readonly ICalnoFen _deviceController;
    
    public DeepLinkDevicesHandler(IMvxNavigationService navigationService, IUserAccountController userAccountController, ICalnoFen deviceController) : base(navigationService)
    {
        _userAccountController = userAccountController;
        _deviceController = deviceController;
    }

    public override bool RequiredReturnLink => true;

    public override Task<JObject> HandleAsync(DeepLinkQuery query)
    {
        Logger.Singleton.Info(nameof(DeepLinkDevicesHandler), "Starting Get Device request");

        if (_userAccountController?.CurrentUser == null || _deviceController?.CurrentModules == null)
            throw new DeepLinkException(DeepLinkErrorCode.NoAccount);

        if (_deviceController.CurrentModules.Count == 0)
            throw new DeepLinkException(DeepLinkErrorCode.NoDevices);

        // Names keep the module order, and duplicates or null names pass through unchanged.
        var deviceNames = _deviceController.CurrentModules.Select(device => device.Name).ToList();

        // Devices holds the names serialised to a JSON string, for example the text ["A","B"],
        // rather than a nested JSON array.
        var responseJson = new JObject
        {
            { "Status", "OK" },
            { "Devices", JsonConvert.SerializeObject(deviceNames) }
        };

        Logger.Singleton.Info(nameof(DeepLinkDevicesHandler), $"Get Device response -> {responseJson}");

        return Task.FromResult(responseJson);
    }
}
