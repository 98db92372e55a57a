/*
 * One-key body that carries only the email address.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.WebApi.Models.RequestModels
{
    public class ResetUserPasswordRequestModel
    {
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
