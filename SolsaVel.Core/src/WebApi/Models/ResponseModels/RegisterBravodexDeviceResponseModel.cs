/*
 * The reply that BravodexDeviceApi.RegisterNewDevice wraps in a GetApiResult. Apart from
 * mac_address, its keys match GetBravodexDeviceResponseModel, so a change to the device shape
 * touches both classes.
 */
using System;
using Newtonsoft.Json;

namespace SolsaVel.Core.WebApi.Models.ResponseModels
{
    /// <summary>
    /// Same date rules as GetBravodexDeviceResponseModel. mac_address is snake_case, and there is
    /// no blockedReason.
    /// </summary>
    public class RegisterBravodexDeviceResponseModel
    {
        [JsonProperty("deviceId")]
        public int DeviceId { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("mac_address")]
        public string MacAddress { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("modelId")]
        public int ModelId { get; set; }

        /// <summary>
        /// UserId is an int here but a string in LoginResponseModel.
        /// </summary>
        [JsonProperty("userId")]
        public int UserId { get; set; }

        [JsonProperty("lastRegisteredDate")]
        public DateTime LastRegisteredDate { get; set; }

        [JsonProperty("lastReleaseDate")]
        public DateTime LastReleaseDate { get; set; }

        [JsonProperty("blocked")]
        public bool Blocked { get; set; }
    }
}
