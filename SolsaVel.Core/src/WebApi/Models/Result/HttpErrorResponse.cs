/*
 * Error body read from non-success replies, with the keys error and error_description.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.WebApi.Models.Result
{
    public class HttpErrorResponse
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
