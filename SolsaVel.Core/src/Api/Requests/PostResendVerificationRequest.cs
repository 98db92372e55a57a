/*
 * POST body that carries only an email address to resend_verification.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "resend_verification")]
    public class PostResendVerificationRequest
    {
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
