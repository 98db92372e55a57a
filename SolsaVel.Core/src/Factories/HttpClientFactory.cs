using System.Net.Http;

namespace SolsaVel.Core.Factories
{
    /// <summary>
    /// Hands out one shared client, so repeated API calls reuse its connections.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        private static readonly HttpClient Client = new HttpClient();

        public HttpClient Create() => Client;
    }
}
