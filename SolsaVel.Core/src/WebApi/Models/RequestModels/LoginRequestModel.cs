/*
 * Login body with camelCase keys. It carries clientId and deviceId, like the token refresh body,
 * plus a grant type and credentials.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.WebApi.Models.RequestModels
{
    public class LoginRequestModel
    {
        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("grantType")]
        public string GrantType { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
