/*
 * Wraps a CalibrationModel in the common envelope and keeps the sibling module object untyped.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Models
{
    public class CalibrationResponseModel : BaseBravodexResponse<CalibrationModel>
    {
        [JsonProperty("module")]
        public object Module { get; set; }
    }
}
