/*
 * Maps a login reply's JSON keys user, modules and moasure_features onto three properties through
 * Newtonsoft JsonProperty attributes.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Models
{
    public class LoginResponseModel
    {
        [JsonProperty("user")]
        public UserModel User { get; set; }

        [JsonProperty("modules")]
        public IEnumerable<MoasureModule> Modules { get; set; }

        [JsonProperty("moasure_features")]
        public IEnumerable<MoasureFeature> Features { get; set; }
    }
}
