/*
 * Envelope whose boolean Result answers a feature query and which echoes the user id and feature
 * name.
 */
using System;
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Models
{
    public class UserFeatureResponseModel : BaseBravodexResponse<Boolean>
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }
        
        [JsonProperty("feature")]
        public string Feature { get; set; }
    }
}
