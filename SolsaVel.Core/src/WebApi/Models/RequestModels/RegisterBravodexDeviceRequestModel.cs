/*
 * Serialized as serial, deviceName and password. The reply, RegisterBravodexDeviceResponseModel,
 * repeats serial and deviceName along with ids and dates.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.WebApi.Models.RequestModels
{
    /// <summary>
    /// Body posted by BravodexDeviceApi.RegisterNewDevice to /Devices.
    /// </summary>
    public class RegisterBravodexDeviceRequestModel
    {
        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
