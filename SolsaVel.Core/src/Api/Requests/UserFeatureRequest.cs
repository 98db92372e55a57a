/*
 * POST body for can_user_have_feature that asks about a named feature for a user identified by id
 * and email, together with a locale string.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "can_user_have_feature")]
    public class UserFeatureRequest
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }
        
        [JsonProperty("feature")]
        public string Feature { get; set; }

    }
}
