using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using SolsaVel.Core.WebApi.Models.Result;
using SolsaVel.Core.WebApi.Request;

namespace SolsaVel.Core.WebApi.Sync
{
    /// <summary>
    /// An authenticated GET on /KeepAlive, which refreshes the access token when it is due.
    /// </summary>
    public class KeepAliveApi : BaseWebApi, IKeepAliveApi
    {
        private const string ApiPathKeepAlive = "/KeepAlive";

        public KeepAliveApi(IApiConfig apiConfig, IHttpConnection httpConnection, IHttpRequestBuilder httpRequestBuilder, IHttpResponseMessageHandler httpResponseMessageHandler, IAuthenticatedApiRequestHandler authenticatedApiRequestHandler, IMvxMessenger eventMessenger)
            : base(apiConfig, httpConnection, httpRequestBuilder, httpResponseMessageHandler, authenticatedApiRequestHandler, eventMessenger)
        {
        }

        public Task<ApiResult> KeepAlive(CancellationToken cancellationToken) =>
            MakeRequestAsync(HttpMethod.Get, ApiPathKeepAlive, cancellationToken, null, true);
    }
}
