// The app API other apps call by intent: DevList answers the account's devices; Measure runs a measurement through the core's
// deep-link measurement handler (the intent's extras are the options of the deep link it makes active, its mode the auto-start) and answers its result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using MvvmCross;
using Newtonsoft.Json.Linq;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.DeepLink;
using SolsaVel.Core.DeepLink.Handlers;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.AppApi;

namespace SolsaVel.Droid.Services
{
    public class AppApiService : IAppApiService
    {
        readonly ICalnoFen _deviceController;
        readonly IUserAccountController _userAccountController;
        readonly IDeepLinkCommandParser _commandParser;
        readonly IDeepLinkService _deepLinkService;

        public AppApiService(ICalnoFen deviceController, IUserAccountController userAccountController, IDeepLinkCommandParser commandParser, IDeepLinkService deepLinkService)
        {
            _deepLinkService = deepLinkService;
            _deviceController = deviceController;
            _userAccountController = userAccountController;
            _commandParser = commandParser;
        }

        public bool IsActive { get; private set; }
        public string SelectedDevice { get; private set; }
        public TaskCompletionSource<MeasurementResult> OnMeasurementComplete { get; private set; } = new();

        public JObject GetErrorResponse(ApiErrorCode code) => new() { { "Status", code.ToString() }, { "ErrorCode", (int)code } };

        public JObject GetDevicesResponse() => _userAccountController.CurrentUser == null || !(_deviceController.CurrentModules?.Count > 0)
            ? GetErrorResponse(ApiErrorCode.NoDevices)
            : new JObject { { "Status", "OK" }, { "Devices", new JArray(_deviceController.CurrentModules.Select(m => m.Name)) } };

        public Task<JObject> GetMeasurementResponse(Dictionary<string, string> commandParameters) => GetMeasurementResponse(null, commandParameters);

        public async Task<JObject> GetMeasurementResponse(string returnLink, Dictionary<string, string> commandParameters)
        {
            if (!commandParameters.TryGetValue("mode", out var mode) || string.IsNullOrEmpty(mode))
                return GetErrorResponse(ApiErrorCode.MissingMode);
            commandParameters.TryGetValue("device", out var device);
            (IsActive, SelectedDevice, OnMeasurementComplete) = (true, device, new());
            try
            {
                var options = commandParameters.Where(p => p.Value != null).Select(p => $"&{(p.Key == "mode" ? "autostart" : p.Key)}={Uri.EscapeDataString(p.Value)}");
                var query = _commandParser.Parse("solsavel://?cmd=measure" + string.Concat(options) + (returnLink == null ? "" : "&return_link=" + Uri.EscapeDataString(returnLink)));
                using var handler = Mvx.IoCProvider.IoCConstruct<DeepLinkMeasurementHandler>();
                _deepLinkService.ActiveQuery = query; // the measurement reads the request's options from the active deep link
                return await handler.HandleAsync(query) ?? GetErrorResponse(ApiErrorCode.UnknownError);
            }
            catch (DeepLinkException e)
            {
                return GetErrorResponse(e switch
                {
                    DeepLinkInvalidCommand => ApiErrorCode.UnknownCommand,
                    DeepLinkInvalidValue => ApiErrorCode.InvalidOption,
                    _ => e.Code switch { DeepLinkErrorCode.NoAccount or DeepLinkErrorCode.NoDevices => ApiErrorCode.NoDevices, DeepLinkErrorCode.UnsupportedDevice => ApiErrorCode.UnsupportedDevice, _ => ApiErrorCode.UnknownError }
                });
            }
            finally
            {
                IsActive = false;
                _deepLinkService.ActiveQuery = null;
            }
        }

        public Dictionary<string, string> ParseApiCommandUrl(string parameters)
        {
            var query = HttpUtility.ParseQueryString(parameters ?? "");
            return query.AllKeys.Where(k => k != null).ToDictionary(k => k, k => query[k]);
        }
    }
}
