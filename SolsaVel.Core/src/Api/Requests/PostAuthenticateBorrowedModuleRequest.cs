/*
 * POST body for use_module that carries the user id, the module serial number, and the module
 * password under the JSON key password.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "use_module")]
    public class PostAuthenticateBorrowedModuleRequest
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("serial_no")]
        public string SerialNumber { get; set; }

        [JsonProperty("password")]
        public string ModulePassword { get; set; }      
    }
}
