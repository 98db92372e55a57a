/*
 * Wraps a typed API payload with a success flag, status code and message; every member is
 * JsonIgnore, so Newtonsoft never serialises any of them.
 */
using SolsaVel.Core.Api.Models;
using Newtonsoft.Json;

namespace SolsaVel.Core.Api
{
    public class ApiResponse<T>
    {
        [JsonIgnore]
        public BaseBravodexResponse<T> Data;

        [JsonIgnore]
        public bool Success { get; set; }
        [JsonIgnore]
        public int Code{ get; set; }
        [JsonIgnore]
        public string Message { get; set; }
    }
}
