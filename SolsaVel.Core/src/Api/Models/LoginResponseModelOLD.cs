using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Models
{
    public class LoginResponseModelOLD
    {
        [JsonProperty("user")]
        public UserModel User { get; set; }

        /// <summary>
        /// Stays null when the reply omits the key, so check it before enumerating.
        /// </summary>
        [JsonProperty("modules")]
        public IEnumerable<BravodexModule> Modules { get; set; }

        /// <summary>
        /// Same as Modules: null, not empty, when "bravodex_features" is absent.
        /// </summary>
        [JsonProperty("bravodex_features")]
        public IEnumerable<BravodexFeature> Features { get; set; }
    }
}
