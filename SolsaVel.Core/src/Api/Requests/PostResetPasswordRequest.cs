/*
 * POST body for reset_user_password in which the email alone identifies the account.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "reset_user_password")]
    public class PostResetPasswordRequest
    {
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
