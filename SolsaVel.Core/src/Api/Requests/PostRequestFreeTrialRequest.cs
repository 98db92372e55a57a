/*
 * POST body for user_had_free_subscription that names a user id, a module id and a feature name.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "user_had_free_subscription")]
    public class PostRequestFreeTrialRequest
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("module_id")]
        public int ModuleID { get; set; }

        [JsonProperty("feature_name")]
        public string Feature { get; set; }
    }
}
