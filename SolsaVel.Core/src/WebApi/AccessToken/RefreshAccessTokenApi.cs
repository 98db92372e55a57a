/*
 * Exchanges a refresh token for a new token pair by sending a gzip-compressed JSON PUT to the
 * /UserSessions path of the authentication service. The client and device ids go in the body, and
 * the refresh token goes in a Bearer header. The response handler turns the reply into a
 * TokenModel on success and throws on a non-success status. Connection, web and status errors are
 * logged and become a null result, while a cancellation found between steps reaches the caller.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.WebApi.Exceptions;
using SolsaVel.Core.WebApi.Models;
using SolsaVel.Core.WebApi.Models.RequestModels;
using SolsaVel.Core.WebApi.Request;

namespace SolsaVel.Core.WebApi.AccessToken
{
    public class RefreshAccessTokenApi : IRefreshAccessTokenApi
    {
        private const string ApiPathGetAuthToken = "/UserSessions";

        private readonly IApiConfig _apiConfig;
        private readonly IHttpRequestBuilder _httpRequestBuilder;
        private readonly IHttpConnection _httpConnection;
        private readonly IHttpResponseMessageHandler _httpResponseMessageHandler;
        private readonly IDeviceInfoService _deviceInfoService;

        public RefreshAccessTokenApi(IApiConfig apiConfig, IHttpRequestBuilder httpRequestBuilder, IHttpConnection httpConnection, IHttpResponseMessageHandler httpResponseMessageHandler, IDeviceInfoService deviceInfoService)
        {
            _apiConfig = apiConfig;
            _httpRequestBuilder = httpRequestBuilder;
            _httpConnection = httpConnection;
            _httpResponseMessageHandler = httpResponseMessageHandler;
            _deviceInfoService = deviceInfoService;
        }

        /// <summary>
        /// Returns null instead of throwing for the three caught error types, so callers must check
        /// for null before using the tokens. accessToken must not be null, because its RefreshToken
        /// is read for the header.
        /// </summary>
        public async Task<TokenModel> RefreshAccessToken(TokenModel accessToken, CancellationToken cancellationToken)
        {
            TokenModel tokenResult = null;
            
            var apiUrl = _apiConfig.AuthenticationContext.BuildFullUri(ApiPathGetAuthToken);

            var tokenRefreshRequestModel = new TokenRefreshRequestModel
            {
                ClientId = _apiConfig.ClientId,
                DeviceId = _deviceInfoService.DeviceID
            };
            
            // The final true gzips the JSON body; the builder never adds Accept-Encoding for JSON
            // requests.
            var httpRequestMessage = _httpRequestBuilder.BuildRequestWithJson(HttpMethod.Put, apiUrl.ToString(), tokenRefreshRequestModel, true);
            // This runs after the message is built because the builder adds no auth header of its
            // own.
            SetAuthorizationHeaderOnRequest(httpRequestMessage, accessToken);
            
            HttpResponseMessage httpResponseMessage = null;

            try
            {
                Logger.Singleton.Info(nameof(RefreshAccessTokenApi), $"Refreshing access token");
                httpResponseMessage = await _httpConnection.ExecuteRequestAsync(httpRequestMessage, cancellationToken);
                
                // A non-success status is only logged here; the handler call below then throws
                // InvalidStatusCodeException, which the catch turns into a null result.
                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync();
                    Logger.Singleton.Error(nameof(RefreshAccessTokenApi), $"InvalidStatusCodeException refreshing token: {errorMessage}");
                }
                
                // The token is checked after each await, so a cancelled call throws
                // OperationCanceledException, which no catch below handles, instead of returning a
                // token.
                cancellationToken.ThrowIfCancellationRequested();

                tokenResult = await _httpResponseMessageHandler.ProcessResponseAsync<TokenModel>(httpResponseMessage);

                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (HttpConnectionException httpConnectionException)
            {
                Logger.Singleton.Error(nameof(RefreshAccessTokenApi), $"HttpConnectionException refreshing token", httpConnectionException);
            }
            catch (WebException webException)
            {
                Logger.Singleton.Error(nameof(RefreshAccessTokenApi), $"WebException refreshing token", webException);
            }
            catch (InvalidStatusCodeException e)
            {
                Logger.Singleton.Error(nameof(RefreshAccessTokenApi), $"InvalidStatusCodeException refreshing token", e);
            }
            finally
            {
                // The response is disposed on every path, including a thrown cancellation.
                httpResponseMessage?.Dispose();
            }

            return tokenResult;
        }

        private void SetAuthorizationHeaderOnRequest(HttpRequestMessage httpRequestMessage, TokenModel accessToken)
        {
            // Removing first means the refresh token replaces any Authorization value already on
            // the request.
            if (httpRequestMessage.Headers.Contains("Authorization"))
            {
                httpRequestMessage.Headers.Remove("Authorization");
            }

            // The refresh token, not the access token, is the Bearer credential for this call.
            httpRequestMessage.Headers.Add("Authorization", "Bearer " + accessToken.RefreshToken);
        }
    }
}
