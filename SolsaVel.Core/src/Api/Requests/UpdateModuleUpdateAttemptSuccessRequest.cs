/*
 * GET that records an attempt's outcome by placing the attempt Id and an integer Success in the
 * path.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("GET", "module_update_attempt_update_success/{Id}/{Success}")]
    public class UpdateModuleUpdateAttemptSuccessRequest
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("success")]
        public int Success { get; set; }
    }
}
