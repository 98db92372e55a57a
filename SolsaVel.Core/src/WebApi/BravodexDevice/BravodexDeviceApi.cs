/*
 * Client for the user's device records on the /Devices resource. Each method only picks the HTTP
 * method and the path, filling in a name or serial where needed, and hands the rest to
 * MakeRequestAsync in BaseWebApi, passing true as the last argument every time. Register, list and
 * lookup calls return a GetApiResult with a typed payload, while delete returns a plain ApiResult.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SolsaVel.Core.WebApi.AccessToken;
using SolsaVel.Core.WebApi.Models.RequestModels;
using SolsaVel.Core.WebApi.Models.ResponseModels;
using SolsaVel.Core.WebApi.Models.Result;
using SolsaVel.Core.WebApi.Request;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.WebApi.BravodexDevice
{
    public class BravodexDeviceApi : BaseWebApi, IBravodexDeviceApi
    {
        /// <summary>
        /// Register and list share /Devices and differ only by HTTP method, POST or GET.
        /// </summary>
        private const string ApiPathRegisterDevice = "/Devices";
        private const string ApiPathGetDevices = "/Devices";
        /// <summary>
        /// string.Format inserts the value as given and does no URL encoding, so callers must pass
        /// names and serials already URL-encoded.
        /// </summary>
        private const string ApiPathDeleteDevice = "/Devices/{0}";
        private const string ApiPathGetDeviceByName = "/Devices?Name={0}";
        private const string ApiPathGetDeviceBySerial = "/Devices?Serial={0}";

        public BravodexDeviceApi(IApiConfig apiConfig, IHttpConnection httpConnection, IHttpRequestBuilder httpRequestBuilder, IHttpResponseMessageHandler httpResponseMessageHandler, IAuthenticatedApiRequestHandler authenticatedApiRequestHandler, IMvxMessenger eventMessenger)
        : base(apiConfig, httpConnection, httpRequestBuilder, httpResponseMessageHandler, authenticatedApiRequestHandler, eventMessenger)
        {
        }

        public Task<GetApiResult<RegisterBravodexDeviceResponseModel>> RegisterNewDevice(RegisterBravodexDeviceRequestModel registerBravodexDeviceRequestModel, CancellationToken cancellationToken)
        {
            return MakeRequestAsync<RegisterBravodexDeviceResponseModel>(HttpMethod.Post, ApiPathRegisterDevice, cancellationToken, registerBravodexDeviceRequestModel, true);
        }

        public Task<ApiResult> DeleteDevice(string deviceSerial, CancellationToken cancellationToken)
        {
            // For example, serial ABC123 gives /Devices/ABC123; delete is keyed by serial, not by
            // the numeric deviceId.
            var apiPathDeleteDevice = string.Format(ApiPathDeleteDevice, deviceSerial);
            return MakeRequestAsync(HttpMethod.Delete, apiPathDeleteDevice, cancellationToken, null, true);
        }

        public Task<GetApiResult<List<GetBravodexDeviceResponseModel>>> GetAllUserDevices(CancellationToken cancellationToken)
        {
            return MakeRequestAsync<List<GetBravodexDeviceResponseModel>>(HttpMethod.Get, ApiPathGetDevices, cancellationToken, null, true);
        }

        public Task<GetApiResult<GetBravodexDeviceResponseModel>> GetDeviceByName(string deviceName, CancellationToken cancellationToken)
        {
            // For example, the name Lab gives /Devices?Name=Lab; the reply is read as one device,
            // not as a list as in GetAllUserDevices.
            var apiPathGetDeviceByName = string.Format(ApiPathGetDeviceByName, deviceName);
            return MakeRequestAsync<GetBravodexDeviceResponseModel>(HttpMethod.Get, apiPathGetDeviceByName, cancellationToken, null, true);
        }

        public Task<GetApiResult<GetBravodexDeviceResponseModel>> GetDeviceBySerial(string deviceSerial, CancellationToken cancellationToken)
        {
            var apiPathGetDeviceBySerial = string.Format(ApiPathGetDeviceBySerial, deviceSerial);
            return MakeRequestAsync<GetBravodexDeviceResponseModel>(HttpMethod.Get, apiPathGetDeviceBySerial, cancellationToken, null, true);
        }
    }

}
