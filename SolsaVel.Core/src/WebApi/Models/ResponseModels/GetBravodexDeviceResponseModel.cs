/*
 * A device as returned by the device endpoints: GetAllUserDevices reads a list of these, and
 * GetDeviceByName and GetDeviceBySerial read one each.
 */
using System;
using Newtonsoft.Json;

namespace SolsaVel.Core.WebApi.Models.ResponseModels
{
    public class GetBravodexDeviceResponseModel
    {
        [JsonProperty("deviceId")]
        public int DeviceId { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("modelId")]
        public int ModelId { get; set; }

        [JsonProperty("userId")]
        public int UserId { get; set; }

        /// <summary>
        /// Parsed as a DateTime by Json.NET; a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("lastRegisteredDate")]
        public DateTime LastRegisteredDate { get; set; }

        [JsonProperty("lastReleaseDate")]
        public DateTime LastReleaseDate { get; set; }

        /// <summary>
        /// A missing key leaves false.
        /// </summary>
        [JsonProperty("blocked")]
        public bool Blocked { get; set; }

        [JsonProperty("blockedReason")]
        public string BlockedReason { get; set; }
    }
}
