/*
 * Adds a typed Result payload to the status and exception of ApiResult.
 */
namespace SolsaVel.Core.WebApi.Models.Result
{
    public class GetApiResult<T> : ApiResult
    {
        public T Result { get; set; }
    }
}
