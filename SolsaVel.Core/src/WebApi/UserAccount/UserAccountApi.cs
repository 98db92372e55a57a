using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using SolsaVel.Core.WebApi.Models.RequestModels;
using SolsaVel.Core.WebApi.Models.ResponseModels;
using SolsaVel.Core.WebApi.Models.Result;
using SolsaVel.Core.WebApi.Request;

namespace SolsaVel.Core.WebApi.UserAccount
{
    /// <summary>
    /// Account calls on /Users. None needs a signed-in user: deleting sends the account's own
    /// username and password.
    /// </summary>
    public class UserAccountApi : BaseWebApi, IUserAccountApi
    {
        private const string ApiPathUsers = "/Users";
        private const string ApiPathResendVerification = "/Users/ResendVerification";
        private const string ApiPathVerify = "/Users/Verify";
        private const string ApiPathResetPassword = "/Users/ResetPassword";

        public UserAccountApi(IApiConfig apiConfig, IHttpConnection httpConnection, IHttpRequestBuilder httpRequestBuilder, IHttpResponseMessageHandler httpResponseMessageHandler, IAuthenticatedApiRequestHandler authenticatedApiRequestHandler, IMvxMessenger eventMessenger)
            : base(apiConfig, httpConnection, httpRequestBuilder, httpResponseMessageHandler, authenticatedApiRequestHandler, eventMessenger)
        {
        }

        public Task<ApiResult> DeleteUser(DeleteUserAccountRequestModel deleteUserAccountRequestModel, CancellationToken cancellationToken) =>
            MakeRequestAsync(HttpMethod.Delete, ApiPathUsers, cancellationToken, deleteUserAccountRequestModel, false);

        public Task<GetApiResult<RegisterUserResponseModel>> RegisterNewUser(RegisterUserRequestModel registerUserRequestModel, CancellationToken cancellationToken) =>
            MakeRequestAsync<RegisterUserResponseModel>(HttpMethod.Post, ApiPathUsers, cancellationToken, registerUserRequestModel, false);

        public Task<ApiResult> ResendVerificationEmail(ResendUserAccountVerificationRequestModel resendUserAccountVerificationRequestModel, CancellationToken cancellationToken) =>
            MakeRequestAsync(HttpMethod.Post, ApiPathResendVerification, cancellationToken, resendUserAccountVerificationRequestModel, false);

        public Task<ApiResult> VerifyUser(VerifyUserAccountRequestModel verifyUserAccountRequestModel, CancellationToken cancellationToken) =>
            MakeRequestAsync(HttpMethod.Post, ApiPathVerify, cancellationToken, verifyUserAccountRequestModel, false);

        public Task<ApiResult> ResetUserPassword(ResetUserPasswordRequestModel resetUserPasswordRequestModel, CancellationToken cancellationToken) =>
            MakeRequestAsync(HttpMethod.Post, ApiPathResetPassword, cancellationToken, resetUserPasswordRequestModel, false);
    }
}
