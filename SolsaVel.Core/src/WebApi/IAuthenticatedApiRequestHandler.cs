/*
 * Sends an HttpRequestMessage as an authenticated request and returns the raw response; the call
 * is cancellable.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.WebApi;

public interface IAuthenticatedApiRequestHandler
{
    Task<HttpResponseMessage> ExecuteAuthenticatedApiRequest(HttpRequestMessage httpRequestMessage,
        CancellationToken cancellationToken);
}
