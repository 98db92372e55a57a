/*
 * POST body that opens an update attempt with the module, user and cal ids, the current and new
 * firmware version strings, and the app version, OS, platform and device model. Its keys are those
 * of ModuleUpdateAttemptModel without the id, the timestamps and the success flag, which appear
 * only in that model.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("POST", "module_update_attempt_new")]
    public class PostStartModuleUpdateAttemptRequest
    {
        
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
    }
}
