/*
 * Declares the asynchronous user account operations as one contract; each method takes its own
 * request model and a cancellation token, and all but registration return a plain ApiResult.
 */
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.WebApi.Models.RequestModels;
using SolsaVel.Core.WebApi.Models.ResponseModels;
using SolsaVel.Core.WebApi.Models.Result;

namespace SolsaVel.Core.WebApi.UserAccount
{
    public interface IUserAccountApi
    {
        Task<ApiResult> DeleteUser(DeleteUserAccountRequestModel deleteUserAccountRequestModel, CancellationToken cancellationToken);
        /// <summary>
        /// Only registration returns a GetApiResult typed by RegisterUserResponseModel rather than
        /// a bare ApiResult.
        /// </summary>
        Task<GetApiResult<RegisterUserResponseModel>> RegisterNewUser(RegisterUserRequestModel registerUserRequestModel, CancellationToken cancellationToken);
        Task<ApiResult> ResendVerificationEmail(ResendUserAccountVerificationRequestModel resendUserAccountVerificationRequestModel, CancellationToken cancellationToken);
        Task<ApiResult> VerifyUser(VerifyUserAccountRequestModel verifyUserAccountRequestModel, CancellationToken cancellationToken);
        Task<ApiResult> ResetUserPassword(ResetUserPasswordRequestModel resetUserPasswordRequestModel, CancellationToken cancellationToken);
    }
}
