/*
 * Declares one asynchronous keep-alive call that takes only a cancellation token and yields an
 * ApiResult.
 */
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.WebApi.Models.Result;

namespace SolsaVel.Core.WebApi.Sync
{
    public interface IKeepAliveApi
    {
        Task<ApiResult> KeepAlive(CancellationToken cancellationToken);
    }
}
