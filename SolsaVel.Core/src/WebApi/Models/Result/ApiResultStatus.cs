/*
 * Outcome of an API call: Done, or a network, timeout, forbidden, not found or unknown error.
 */
namespace SolsaVel.Core.WebApi.Models.Result;

public enum ApiResultStatus
{
    Done,
    NetworkError,
    Timeout,
    UnknownError,
    Forbidden,
    NotFound
}
