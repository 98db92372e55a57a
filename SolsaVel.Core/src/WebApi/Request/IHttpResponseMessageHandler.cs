/*
 * Reads an HttpResponseMessage into a value of the requested type T.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace SolsaVel.Core.WebApi.Request;

public interface IHttpResponseMessageHandler
{
    Task<T> ProcessResponseAsync<T>(HttpResponseMessage message);
}
