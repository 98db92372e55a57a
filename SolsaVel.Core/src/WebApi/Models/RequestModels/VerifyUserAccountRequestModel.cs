/*
 * Body with two string keys, token and email.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.WebApi.Models.RequestModels
{
    public class VerifyUserAccountRequestModel
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
