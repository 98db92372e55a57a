/*
 * POST request body for "get_features_for_module", sent as JSON with a single module_id field.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "get_features_for_module")]
    public class PostGetFeaturesForModule
    {
        [JsonProperty("module_id")]
        public int ModuleID { get; set; }
    }
}
