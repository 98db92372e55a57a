/*
 * Minimal user identity read from JSON. LastFeatureSyncDate has no JSON attribute and stays
 * DateTime.MinValue unless it is set or matched by name.
 */
using System;
using MvvmCross.Commands;
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Models
{
    public class UserModel
    {     
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("is_verified")]
        public bool IsVerified { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        public DateTime LastFeatureSyncDate { get; set; }
    }
}
