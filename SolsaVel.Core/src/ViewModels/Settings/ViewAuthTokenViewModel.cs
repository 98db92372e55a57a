/*
 * Backs a debug screen for the current JWT: computed properties read its validity dates and string
 * form from the token component each time they are read. They raise no change notifications, so
 * the view shows the values current when it binds. A command revokes the access token through the
 * revoke API and then shows a toast saying that reauthentication should follow on the next API
 * call.
 */
using SolsaVel.Core.Components.Token;
using SolsaVel.Core.Services;
using SolsaVel.Core.WebApi.AccessToken;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class ViewAuthTokenViewModel : BaseViewModel
    {
        public string Title => $"Auth Token Debug Viewer";

        /// <summary>
        /// When there is no token, the conditional access yields null and the text ends after the
        /// label with no date.
        /// </summary>
        public string AccessTokenFrom => $@"Token valid from: {_tokenComponent.JwtToken?.ValidFrom}";
                public string AccessTokenTo => $"Token valid to: {_tokenComponent.JwtToken?.ValidTo}";

        public string? AccessTokenDebugData => _tokenComponent.JwtToken?.ToString();

        public string RevokeAccessTokenButtonText => $"Revoke Access Token (Trigger Reauth)";

        private IMvxAsyncCommand? _revokeAccessTokenCommand;
        public IMvxAsyncCommand RevokeAccessTokenCommand => _revokeAccessTokenCommand ?? (_revokeAccessTokenCommand = new MvxAsyncCommand(RevokeAccessToken));

        private readonly ITokenComponent _tokenComponent;
        private readonly IRevokeAccessTokenApi _revokeAccessTokenApi;
        private readonly IToastService _toastService;

        public ViewAuthTokenViewModel(ITokenComponent tokenComponent,
                                      IRevokeAccessTokenApi revokeAccessTokenApi,
                                      IToastService toastService,
                                      IMvxNavigationService navigationService) : base(navigationService)
        {
            _tokenComponent = tokenComponent;
            _revokeAccessTokenApi = revokeAccessTokenApi;
            _toastService = toastService;
        }

        public async Task RevokeAccessToken()
        {
            // The token comes from a new source that nothing keeps or cancels, so this request
            // cannot be cancelled from the screen.
            var cancellationToken = new CancellationTokenSource().Token;

            var revoked = await _revokeAccessTokenApi.RevokeAccessToken(cancellationToken);
            // The toast is shown whatever the API returned, because the result is not checked.
            _toastService.Show("Token Revoked - reauth should display on next api call");
        }
    }
}
