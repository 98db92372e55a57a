// Written from IUserFeatureService and its callers (BluetoothFirmwareService, BravodexDeviceDetailsViewModel): asks the web API whether the signed-in user may use a feature.
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Api.Requests;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.UserFeatures;

namespace SolsaVel.Core.Services
{
    public class UserFeatureService : IUserFeatureService
    {
        private readonly IApiService _apiService;
        private readonly IAccountService _accountService;
        private readonly ILocaleService _localeService;

        public UserFeatureService(IApiService apiService, IAccountService accountService, ILocaleService localeService)
        {
            _apiService = apiService;
            _accountService = accountService;
            _localeService = localeService;
        }

        public async Task<bool> CheckUserFeatureAccessAsync(FeatureKey featureKey, CancellationToken token)
        {
            var user = _accountService.CurrentUser;
            if (user == null)
                return false;
            var response = await _apiService.MakeRequestAsync<UserFeatureRequest, UserFeatureResponseModel>(
                new UserFeatureRequest { UserId = user.ID, Email = user.Email, Locale = _localeService.GetLocale(), Feature = featureKey.ToString() }, token);
            return response is { Success: true, Data.Status: 1 } && response.Data.Result?.Result == true;
        }
    }
}
