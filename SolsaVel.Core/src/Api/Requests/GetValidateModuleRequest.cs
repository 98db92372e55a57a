/*
 * GET query that checks a module by serial number for a user id, with both values named in the
 * route.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("GET", "check_module?serial_no={SerialNumber}&user_id={UserId}")]
    public class GetValidateModuleRequest
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("serial_no")]
        public string SerialNumber { get; set; }
    }
}
