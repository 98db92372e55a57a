/*
 * Revokes this device's server session by filling the path template with the device id from the
 * injected device info service and sending a DELETE through the shared base request method, which
 * returns an untyped ApiResult.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Services;
using SolsaVel.Core.WebApi.Models.Result;
using SolsaVel.Core.WebApi.Request;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.WebApi.AccessToken
{
    /// <summary>
    /// Ends this device's server session with a DELETE to /UserSessions/{deviceId}.
    /// </summary>
    public class RevokeAccessTokenApi : BaseWebApi, IRevokeAccessTokenApi
    {
        /// <summary>
        /// The {0} slot is filled on every call, so a changed device id is picked up without
        /// rebuilding this object.
        /// </summary>
        private const string ApiPathRevokeToken = "/UserSessions/{0}";        
        /// <summary>
        /// Assigned only in the constructor and read on each revoke call.
        /// </summary>
        private readonly IDeviceInfoService _deviceInfoService;

        public RevokeAccessTokenApi(
            IApiConfig apiConfig, 
            IHttpConnection httpConnection, 
            IHttpRequestBuilder httpRequestBuilder, 
            IHttpResponseMessageHandler httpResponseMessageHandler, 
            IAuthenticatedApiRequestHandler authenticatedApiRequestHandler, 
            IMvxMessenger eventMessenger,
            IDeviceInfoService deviceInfoService
        ) : base(apiConfig, httpConnection, httpRequestBuilder, httpResponseMessageHandler, authenticatedApiRequestHandler, eventMessenger)
        {
            _deviceInfoService = deviceInfoService;
        }

        public Task<ApiResult> RevokeAccessToken(CancellationToken cancellationToken)
        {
            // Same device id that refresh sends in its body, e.g. "abc" gives "/UserSessions/abc".
            var revokeAccessTokenUrl = string.Format(ApiPathRevokeToken, _deviceInfoService.DeviceID);
            // Sends no body (null) and, like every device API call, passes true as the final flag;
            // the untyped result carries no response model.
            return MakeRequestAsync(HttpMethod.Delete, revokeAccessTokenUrl, cancellationToken, null, true);
        }
    }
}
