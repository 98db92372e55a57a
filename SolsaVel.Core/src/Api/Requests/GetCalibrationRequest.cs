/*
 * GET query that looks up a calibration by serial number and MAC address, whose placeholders name
 * the two properties.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Requests
{
    [ApiRoute("GET", "return_the_calibration?serial_no={SerialNumber}&mac_address={MacAddress}")]
    public class GetCalibrationRequest
    {
        [JsonProperty("serial_no")]
        public string SerialNumber { get; set; }

        [JsonProperty("mac_address")]
        public string MacAddress { get; set; }
    }
}
