using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.WebApi.Exceptions;

namespace SolsaVel.Core.WebApi
{
    /// <summary>
    /// Sends requests on one shared client. A failure to reach the server becomes an
    /// HttpConnectionException; cancellation passes through.
    /// </summary>
    public class HttpConnection : IHttpConnection
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip });

        public async Task<HttpResponseMessage> ExecuteRequestAsync(HttpRequestMessage httpRequestMessage, CancellationToken cancellationToken)
        {
            try
            {
                return await Client.SendAsync(httpRequestMessage, cancellationToken);
            }
            catch (HttpRequestException ex)
            {
                throw new HttpConnectionException($"Could not reach {httpRequestMessage.RequestUri}", ex);
            }
        }
    }
}
