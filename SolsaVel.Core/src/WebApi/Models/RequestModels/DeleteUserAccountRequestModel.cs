/*
 * Credentials body for account deletion, serialized under the keys username and password.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.WebApi.Models.RequestModels
{
    public class DeleteUserAccountRequestModel
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
