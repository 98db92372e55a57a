/*
 * Shapes of the login reply: the user, the user's token pair and the user's registered devices,
 * mapped from camelCase JSON keys.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.WebApi.Models
{
    public class LoginResponseModel
    {
        /// <summary>
        /// userId is a string here, while Device.UserId and RegisterUserResponseModel.UserId are
        /// ints.
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("verified")]
        public bool Verified { get; set; }

        [JsonProperty("tokens")]
        public TokenModel Tokens{ get; set; }

        /// <summary>
        /// A missing devices key leaves the array null, not empty.
        /// </summary>
        [JsonProperty("devices")]
        public Device[] Devices { get; set; }

    }

    /// <summary>
    /// Dates and blocked stay strings here. GetBravodexDeviceResponseModel parses the same keys as
    /// DateTime and bool.
    /// </summary>
    public class Device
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

        [JsonProperty("lastRegisteredDate")]
        public string LastRegisteredDate { get; set; }

        [JsonProperty("lastReleaseDate")]
        public string LastReleaseDate { get; set; }

        [JsonProperty("blocked")]
        public string Blocked { get; set; }
    }

    /// <summary>
    /// The same type is used in both directions: RefreshAccessTokenApi reads RefreshToken for its
    /// Bearer header and deserializes the refresh reply into a new TokenModel.
    /// </summary>
    public class TokenModel
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }
    }
}
