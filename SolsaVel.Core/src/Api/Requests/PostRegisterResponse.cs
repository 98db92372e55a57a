using SolsaVel.Core.Api.Models;

namespace SolsaVel.Core.Api.Requests
{
    /// <summary>
    /// Adds nothing, so it exposes exactly the fields of RegisterResponseModel under the
    /// request-response naming.
    /// </summary>
    public class PostRegisterResponse : RegisterResponseModel
    {
    }
}
