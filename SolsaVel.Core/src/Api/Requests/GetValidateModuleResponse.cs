/*
 * Describes one module as the check reports it: its identity and MAC address, model and state ids,
 * test and validation flags, major and minor firmware versions for two components, sensor ids, and
 * a blocked flag with a message. Every field except CreatedAt and the strings is nullable, so a
 * missing key stays null.
 */
using System;
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    public class GetValidateModuleResponse
    {
        [JsonProperty("id")]
        public int? ID { get; set; }

        [JsonProperty("serial_no")]
        public string SerialNumber { get; set; }

        [JsonProperty("model_id")]
        public int? ModelID { get; set; }

        [JsonProperty("state_id")]
        public int? StateID { get; set; }

        /// <summary>
        /// This is the only non-nullable value field, so an absent key leaves DateTime.MinValue and
        /// a JSON null throws.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }

        [JsonProperty("mac_address")]
        public string MacAddress { get; set; }

        [JsonProperty("passed_all_validation")]
        public bool? PassedAllValidation { get; set; }

        [JsonProperty("was_tested")]
        public bool? WasTested { get; set; }

        [JsonProperty("last_tested_at")]
        public DateTime? TestedAt { get; set; }

        [JsonProperty("phase5_done")]
        public bool? Phase5Done { get; set; }

        [JsonProperty("s70_major_version")]
        public int? S70MajorVersion { get; set; }

        [JsonProperty("s70_minor_version")]
        public int? S70MinorVersion { get; set; }

        [JsonProperty("nrf52_major_version")]
        public int? NRF52MajorVersion { get; set; }

        [JsonProperty("nrf52_minor_version")]
        public int? NRF52MinorVersion { get; set; }

        [JsonProperty("primary_sensor_id")]
        public int? PrimarySensorID { get; set; }

        [JsonProperty("secondary_sensor_id")]
        public int? SecondarySensorID { get; set; }

        /// <summary>
        /// This is typed as a nullable int, not a bool, so callers compare its value rather than
        /// test it as a flag.
        /// </summary>
        [JsonProperty("needs_updating")]
        public int? NeedsUpdating { get; set; }

        /// <summary>
        /// Null, false and true are three distinct states here, and BlockedMessage may be null
        /// whichever one applies.
        /// </summary>
        [JsonProperty("is_blocked")]
        public bool? IsBlocked { get; set; }

        [JsonProperty("blocked_message")]
        public string BlockedMessage { get; set; }
    }
}
