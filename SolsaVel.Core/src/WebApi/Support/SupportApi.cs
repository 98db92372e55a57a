using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using SolsaVel.Core.WebApi.Models.RequestModels;
using SolsaVel.Core.WebApi.Models.Result;
using SolsaVel.Core.WebApi.Request;

namespace SolsaVel.Core.WebApi.Support
{
    /// <summary>
    /// Posts a ticket to /SupportTickets as a multipart form: the RequestText field and one part
    /// per attachment.
    /// </summary>
    public class SupportApi : BaseWebApi, ISupportApi
    {
        private const string ApiPathSupportTickets = "/SupportTickets";
        private readonly IHttpRequestBuilder _httpRequestBuilder;

        public SupportApi(IApiConfig apiConfig, IHttpConnection httpConnection, IHttpRequestBuilder httpRequestBuilder, IHttpResponseMessageHandler httpResponseMessageHandler, IAuthenticatedApiRequestHandler authenticatedApiRequestHandler, IMvxMessenger eventMessenger)
            : base(apiConfig, httpConnection, httpRequestBuilder, httpResponseMessageHandler, authenticatedApiRequestHandler, eventMessenger)
        {
            _httpRequestBuilder = httpRequestBuilder;
        }

        public async Task<ApiResult> RaiseSupportTicket(RaiseSupportRequestModel raiseSupportRequestModel, CancellationToken cancellationToken)
        {
            var request = _httpRequestBuilder.BuildRequestWithMultipartFormData(FullUri(ApiPathSupportTickets), HttpMethod.Post,
                new List<KeyValuePair<string, string>> { new("RequestText", raiseSupportRequestModel.RequestText) },
                raiseSupportRequestModel.Attachments ?? new List<FileRequestModel>());
            return await SendAsync<string>(request, cancellationToken, true);
        }
    }
}
