/*
 * POST body for delete_end_user that identifies the account by email and password alone.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "delete_end_user")]
    public class PostDeleteRequest
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

    }
}
