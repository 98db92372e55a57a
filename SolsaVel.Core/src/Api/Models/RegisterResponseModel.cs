/*
 * Holds the user record in a registration reply. It repeats PostRegisterRequest's contact fields
 * without the plain password and adds the id, timestamps, verification state, tokens, a password
 * digest, a super-user flag and a payment id. The id, dates and IsVerified are nullable, so
 * missing keys stay null.
 */
using System;
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Models
{
    public class RegisterResponseModel
    {
        [JsonProperty("id")]
        public int? ID { get; set; }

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

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }

        [JsonProperty("verification_token")]
        public string VerificationToken { get; set; }

        [JsonProperty("is_verified")]
        public bool? IsVerified { get; set; }

        [JsonProperty("password_digest")]
        public string PasswordDigest { get; set; }

        [JsonProperty("reset_password_token")]
        public string ResetPasswordToken { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        /// <summary>
        /// The JSON key is camelCase, unlike the snake_case keys around it, so the exact spelling
        /// must match. Because it is a plain bool, an absent key gives false and a JSON null
        /// throws.
        /// </summary>
        [JsonProperty("isSuperUser")]
        public bool IsSuperUser { get; set; }

        [JsonProperty("stripe_id")]
        public string StripeID { get; set; }
    }
}
