/*
 * POST body for register_module_for_user. It matches the borrowed-module and password-change
 * bodies but adds module_name, so a name goes with the registration.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "register_module_for_user")]
    public class PostRegisterModuleRequest
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("serial_no")]
        public string SerialNumber { get; set; }

        [JsonProperty("password")]
        public string ModulePassword { get; set; }
        
        [JsonProperty("module_name")]
        public string ModuleName { get; set; }
    }
}
