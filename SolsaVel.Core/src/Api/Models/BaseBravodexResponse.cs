/*
 * Generic envelope for API replies that pairs a numeric status and an optional warning with a
 * payload of type T in Result.
 */
using Newtonsoft.Json;

namespace SolsaVel.Core.Api.Models
{
    public class BaseBravodexResponse<T>
    {
        [JsonProperty("status")]
        public int Status;

        [JsonProperty("warning")]
        public string Warning;

        [JsonProperty("result")]
        public T Result;
    }
}
