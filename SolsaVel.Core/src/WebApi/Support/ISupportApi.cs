/*
 * Declares the contract for submitting a support request asynchronously, taking a request model
 * and a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.WebApi.Models.RequestModels;
using SolsaVel.Core.WebApi.Models.Result;

namespace SolsaVel.Core.WebApi.Support
{
    public interface ISupportApi
    {
        Task<ApiResult> RaiseSupportTicket(RaiseSupportRequestModel raiseSupportRequestModel, CancellationToken cancellationToken);
    }
}
