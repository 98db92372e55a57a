/*
 * POST body that names a user id and a module serial number for the de-registration route.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "de_register_module_for_user")]
    public class PostDeregisterModuleRequest
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("serial_no")]
        public string SerialNumber { get; set; }
    }
}
