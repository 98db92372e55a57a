using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.WebApi.Exceptions;
using SolsaVel.Core.WebApi.Models.Result;
using SolsaVel.Core.WebApi.Request;

namespace SolsaVel.Core.WebApi
{
    /// <summary>
    /// Shared request path of the web API clients: failures come back as a result status, never as
    /// exceptions. A refused token on an authenticated call asks the app to sign in again.
    /// </summary>
    public abstract class BaseWebApi
    {
        private readonly IApiConfig _apiConfig;
        private readonly IHttpRequestBuilder _httpRequestBuilder;
        private readonly IHttpConnection _httpConnection;
        private readonly IHttpResponseMessageHandler _httpResponseMessageHandler;
        private readonly IAuthenticatedApiRequestHandler _authenticatedApiRequestHandler;
        private readonly IMvxMessenger _eventMessenger;

        protected BaseWebApi(IApiConfig apiConfig, IHttpConnection httpConnection, IHttpRequestBuilder httpRequestBuilder, IHttpResponseMessageHandler httpResponseMessageHandler, IAuthenticatedApiRequestHandler authenticatedApiRequestHandler, IMvxMessenger eventMessenger)
        {
            _apiConfig = apiConfig;
            _httpRequestBuilder = httpRequestBuilder;
            _httpConnection = httpConnection;
            _httpResponseMessageHandler = httpResponseMessageHandler;
            _authenticatedApiRequestHandler = authenticatedApiRequestHandler;
            _eventMessenger = eventMessenger;
        }

        protected string FullUri(string path) => _apiConfig.AuthenticationContext.BuildFullUri(path).ToString();

        protected async Task<ApiResult> MakeRequestAsync(HttpMethod httpMethod, string path, CancellationToken cancellationToken, object content, bool authenticated) =>
            await MakeRequestAsync<string>(httpMethod, path, cancellationToken, content, authenticated);

        protected Task<GetApiResult<T>> MakeRequestAsync<T>(HttpMethod httpMethod, string path, CancellationToken cancellationToken, object content, bool authenticated) =>
            SendAsync<T>(_httpRequestBuilder.BuildRequestWithJson(httpMethod, FullUri(path), content, false), cancellationToken, authenticated);

        protected async Task<GetApiResult<T>> SendAsync<T>(HttpRequestMessage request, CancellationToken cancellationToken, bool authenticated)
        {
            var result = new GetApiResult<T>();
            HttpResponseMessage response = null;
            try
            {
                response = authenticated
                    ? await _authenticatedApiRequestHandler.ExecuteAuthenticatedApiRequest(request, cancellationToken)
                    : await _httpConnection.ExecuteRequestAsync(request, cancellationToken);
                result.Result = await _httpResponseMessageHandler.ProcessResponseAsync<T>(response);
                result.Status = ApiResultStatus.Done;
            }
            catch (InvalidStatusCodeException ex)
            {
                result.Exception = ex;
                result.Status = ex.HttpCode switch
                {
                    HttpStatusCode.Forbidden => ApiResultStatus.Forbidden,
                    HttpStatusCode.NotFound => ApiResultStatus.NotFound,
                    HttpStatusCode.RequestTimeout => ApiResultStatus.Timeout,
                    _ => ApiResultStatus.UnknownError
                };
                if (authenticated && ex.HttpCode == HttpStatusCode.Unauthorized)
                    _eventMessenger.Publish(new ReauthenticateMessage(this, ex.HttpErrorResponse?.Error, true));
            }
            catch (HttpConnectionException ex)
            {
                (result.Exception, result.Status) = (ex, ApiResultStatus.NetworkError);
            }
            catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
            {
                (result.Exception, result.Status) = (ex, ApiResultStatus.Timeout);
            }
            finally
            {
                response?.Dispose();
            }

            if (result.Status != ApiResultStatus.Done)
                Logger.Singleton.Warn(GetType().Name, $"{request.Method} {request.RequestUri} -> {result.Status}: {result.Exception?.Message}");
            return result;
        }
    }
}
