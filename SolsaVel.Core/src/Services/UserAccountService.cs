using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.WebApi.Models.RequestModels;
using SolsaVel.Core.WebApi.Sync;
using SolsaVel.Core.WebApi.UserAccount;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Account calls through the web API; each reports only whether the API accepted it.
    /// </summary>
    public class UserAccountService : IUserAccountService
    {
        private readonly IUserAccountApi _userAccountApi;
        private readonly IKeepAliveApi _keepAliveApi;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly ILocaleService _localeService;

        public UserAccountService(IUserAccountApi userAccountApi, IKeepAliveApi keepAliveApi, IDeviceInfoService deviceInfoService, ILocaleService localeService)
        {
            _userAccountApi = userAccountApi;
            _keepAliveApi = keepAliveApi;
            _deviceInfoService = deviceInfoService;
            _localeService = localeService;
        }

        public async Task<bool> DeleteAccount(string username, string password, CancellationToken token) =>
            (await _userAccountApi.DeleteUser(new DeleteUserAccountRequestModel { Username = username, Password = password }, token)).WasSuccessful;

        public async Task<bool> RegisterAccount(string email, string password, string name, CancellationToken token) =>
            (await _userAccountApi.RegisterNewUser(new RegisterUserRequestModel
            {
                Email = email,
                Password = password,
                Name = name,
                Country = _localeService.GetCountry(),
                Language = _localeService.GetLanguage(),
                Platform = _deviceInfoService.Platform
            }, token)).WasSuccessful;

        public async Task<bool> ResendVerificationEmail(string email, CancellationToken token) =>
            (await _userAccountApi.ResendVerificationEmail(new ResendUserAccountVerificationRequestModel { Email = email }, token)).WasSuccessful;

        public async Task<bool> ResetPassword(string email, CancellationToken token) =>
            (await _userAccountApi.ResetUserPassword(new ResetUserPasswordRequestModel { Email = email }, token)).WasSuccessful;

        public async Task<bool> KeepAlive(CancellationToken token) => (await _keepAliveApi.KeepAlive(token)).WasSuccessful;
    }
}
