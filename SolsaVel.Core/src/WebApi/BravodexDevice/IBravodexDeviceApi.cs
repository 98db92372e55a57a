/*
 * Device endpoints for the user: list all devices, look one up by name or by serial, delete by
 * serial, and register a new one. Every call is cancellable. Lookups return a GetApiResult
 * wrapping the response model, while delete returns a plain ApiResult.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.WebApi.Models.RequestModels;
using SolsaVel.Core.WebApi.Models.ResponseModels;
using SolsaVel.Core.WebApi.Models.Result;

namespace SolsaVel.Core.WebApi.BravodexDevice;

public interface IBravodexDeviceApi
{
    Task<GetApiResult<List<GetBravodexDeviceResponseModel>>> GetAllUserDevices(
        CancellationToken cancellationToken);

    Task<GetApiResult<GetBravodexDeviceResponseModel>> GetDeviceByName(
        string deviceName, CancellationToken cancellationToken);

    Task<GetApiResult<GetBravodexDeviceResponseModel>> GetDeviceBySerial(
        string deviceSerial, CancellationToken cancellationToken);

    Task<ApiResult> DeleteDevice(
        string deviceSerial, CancellationToken cancellationToken);

    /// <summary>
    /// Registration takes a request model and returns its own response model instead of the device
    /// response model.
    /// </summary>
    Task<GetApiResult<RegisterBravodexDeviceResponseModel>> RegisterNewDevice(
        RegisterBravodexDeviceRequestModel registerBravodexDeviceRequestModel,
        CancellationToken cancellationToken);
}
