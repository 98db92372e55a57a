/*
 * Exchanges a TokenModel for a refreshed one; the call is cancellable.
 */
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.WebApi.Models;

namespace SolsaVel.Core.WebApi.AccessToken;

public interface IRefreshAccessTokenApi
{
    Task<TokenModel> RefreshAccessToken(TokenModel accessToken,
        CancellationToken cancellationToken);
}
