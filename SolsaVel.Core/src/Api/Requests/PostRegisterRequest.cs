/*
 * POST body for register_user with the account's email, name, address, mobile, country, language,
 * platform and password. Every field is a string, and Newtonsoft writes an unset one as JSON null
 * unless the serializer settings drop nulls.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "register_user")]
    public class PostRegisterRequest
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }
    }
}
