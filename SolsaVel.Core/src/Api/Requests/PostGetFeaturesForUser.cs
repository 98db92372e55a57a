/*
 * POST request body for "get_features_for_user", sent as JSON with a single user_id field.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "get_features_for_user")]
    public class PostGetFeaturesForUser
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }
    }
}
