/*
 * Sign-up body with camelCase keys, all strings. RegisterUserResponseModel has every key here
 * except password and adds userId and verified, so a field added here usually needs a matching
 * field there.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.WebApi.Models.RequestModels
{
    public class RegisterUserRequestModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("contactNumber")]
        public string ContactNumber { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }
    }
}
