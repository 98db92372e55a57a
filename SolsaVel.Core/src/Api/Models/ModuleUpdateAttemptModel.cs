/*
 * Mirrors the keys of PostStartModuleUpdateAttemptRequest and adds the record id, start, finish,
 * created and updated times, and a success flag. All of the added fields are nullable, so a key
 * missing from the reply stays null rather than becoming 0, false or DateTime.MinValue.
 */
using System;
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Models
{
    public class ModuleUpdateAttemptModel
    {
        /// <summary>
        /// Null when the reply has no id key, which keeps it distinct from a real id of 0.
        /// </summary>
        [JsonProperty("id")]
        public int? ID { get; set; }

        [JsonProperty("module_id")]
        public int ModuleId { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }
    
        [JsonProperty("cal_id")]
        public int CalId { get; set; }
        
        [JsonProperty("fw_version_new")]
        public string FwVerNew { get; set; }
        
        [JsonProperty("fw_version")]
        public string FwVer { get; set; }
        
        [JsonProperty("app_version")]
        public string AppVer { get; set; }
        
        [JsonProperty("os")]
        public string OsVer { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("device_model")]
        public string DeviceModel { get; set; }

        [JsonProperty("datetime_start")]
        public DateTime? DateTimeStart { get; set; }
        
        [JsonProperty("datetime_finish")]
        public DateTime? DateTimeFinish { get; set; }

        [JsonProperty("created_at")]
        public DateTime? DateTimeCreated { get; set; }
        
        [JsonProperty("updated_at")]
        public DateTime? DateTimeUpdated { get; set; }

        /// <summary>
        /// This is a nullable bool, so null means the outcome was not sent, which differs from
        /// false. UpdateModuleUpdateAttemptSuccessRequest sends the outcome as an int instead.
        /// </summary>
        [JsonProperty("success")]
        public bool? Success { get; set; }
    }
}
