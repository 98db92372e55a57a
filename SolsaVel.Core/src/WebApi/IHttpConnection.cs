/*
 * Sends an HttpRequestMessage and returns the raw HttpResponseMessage; the call is cancellable.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.WebApi;

public interface IHttpConnection
{
    Task<HttpResponseMessage> ExecuteRequestAsync(HttpRequestMessage httpRequestMessage, CancellationToken cancellationToken);
}
