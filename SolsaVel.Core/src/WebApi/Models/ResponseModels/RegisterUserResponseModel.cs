/*
 * The account as returned after sign-up: the request's fields without password, plus a numeric
 * userId and the verified flag.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.WebApi.Models.ResponseModels
{
    public class RegisterUserResponseModel
    {
        /// <summary>
        /// This is an int, while LoginResponseModel keeps userId as a string, so code comparing the
        /// two must convert one of them.
        /// </summary>
        [JsonProperty("userId")]
        public int UserId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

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

        [JsonProperty("verified")]
        public bool Verified { get; set; }
    }
}
