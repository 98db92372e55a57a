
/*
 * Holds the API client ID and authentication context, both settable.
 */
namespace SolsaVel.Core.WebApi;

public interface IApiConfig
{
    string ClientId { get; set; }
    
    AuthenticationContext AuthenticationContext { get; set; }
}
