using System;

namespace SolsaVel.Core.WebApi
{
    /// <summary>
    /// Where the web API lives. Paths starting with "/" resolve against the host root, so the
    /// SOLSAVEL_API_URL setting that ApiService reads also moves these calls.
    /// </summary>
    public class AuthenticationContext
    {
        private const string ProductionUrl = "https://app.vendor.example/";

        public Uri BuildFullUri(string path) => new Uri(new Uri(Environment.GetEnvironmentVariable("SOLSAVEL_API_URL") ?? ProductionUrl), path);
    }
}
