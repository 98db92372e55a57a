/*
 * POST body with the same three keys as PostAuthenticateBorrowedModuleRequest, sent to
 * change_module_password instead.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "change_module_password")]
    public class PostChangeModulePasswordRequest
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("serial_no")]
        public string SerialNumber { get; set; }

        [JsonProperty("password")]
        public string ModulePassword { get; set; }
    }
}
