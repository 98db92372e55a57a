/*
 * Describes one named feature, how long it stays valid, and whether it is a free trial. ModuleId
 * is nullable, so a missing or null key stays null. LastSyncDate has no JSON attribute, so
 * Newtonsoft maps it by its property name.
 */
using System;
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Models
{
    public class BravodexFeature
    {
        [JsonProperty("feature_name")]
        public string Name { get; set; }

        [JsonProperty("valid_until")]
        public DateTime ValidUntil { get; set; }

        [JsonProperty("free_trial")]
        public bool IsFreeTrial { get; set; }

        [JsonProperty("module_id")]
        public int? ModuleId { get; set; }

        public DateTime? LastSyncDate { get; set; }
    }
}
