using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Components.Token;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services;
using SolsaVel.Core.WebApi.AccessToken;

namespace SolsaVel.Core.WebApi
{
    /// <summary>
    /// Sends a request with the signed-in user's access token, refreshing the token first once it
    /// is past two thirds of its life. Without a token the request goes out unauthenticated.
    /// </summary>
    public class AuthenticatedApiRequestHandler : IAuthenticatedApiRequestHandler
    {
        private readonly ITokenComponent _tokenComponent;
        private readonly IRefreshAccessTokenApi _refreshAccessTokenApi;
        private readonly IHttpConnection _httpConnection;
        private readonly IDateTimeService _dateTimeService;

        public AuthenticatedApiRequestHandler(ITokenComponent tokenComponent, IRefreshAccessTokenApi refreshAccessTokenApi, IHttpConnection httpConnection, IDateTimeService dateTimeService)
        {
            _tokenComponent = tokenComponent;
            _refreshAccessTokenApi = refreshAccessTokenApi;
            _httpConnection = httpConnection;
            _dateTimeService = dateTimeService;
        }

        public async Task<HttpResponseMessage> ExecuteAuthenticatedApiRequest(HttpRequestMessage httpRequestMessage, CancellationToken cancellationToken)
        {
            await _tokenComponent.SetupLastChance();
            if (_tokenComponent.AccessToken != null && _tokenComponent.JwtToken.IsAccessTokenExpiredOrNearingExpiry(_dateTimeService.UtcNow))
            {
                var refreshed = await _refreshAccessTokenApi.RefreshAccessToken(_tokenComponent.AccessToken, cancellationToken);
                if (refreshed != null)
                    await _tokenComponent.UpdateAccessToken(refreshed);
            }

            if (_tokenComponent.AccessToken != null)
                httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _tokenComponent.AccessToken.AccessToken);

            return await _httpConnection.ExecuteRequestAsync(httpRequestMessage, cancellationToken);
        }
    }
}
