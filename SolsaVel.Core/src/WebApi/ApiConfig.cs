/*
 * Default IApiConfig with a fixed client id string and a new AuthenticationContext, both
 * replaceable through their setters.
 */
namespace SolsaVel.Core.WebApi
{
    public class ApiConfig : IApiConfig
    {
        public string ClientId { get; set; } =  "YOUR_CLIENT_ID";
        public AuthenticationContext AuthenticationContext { get; set; } = new AuthenticationContext();
    }
}
