/*
 * Revokes the access token and returns an ApiResult; it takes no token argument.
 */
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.WebApi.Models.Result;

namespace SolsaVel.Core.WebApi.AccessToken;

public interface IRevokeAccessTokenApi
{
    Task<ApiResult> RevokeAccessToken(
        CancellationToken cancellationToken);
}
