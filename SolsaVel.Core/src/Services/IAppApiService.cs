/*
 * Answers app API commands with JSON objects. ParseApiCommandUrl yields the string dictionary that
 * GetMeasurementResponse accepts, optionally with a return link. Results arrive through the
 * OnMeasurementComplete task source.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.AppApi;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.Services
{
    public interface IAppApiService
    {
        bool IsActive { get; }
        string SelectedDevice { get; }
        TaskCompletionSource<MeasurementResult> OnMeasurementComplete { get; }

        JObject GetErrorResponse(ApiErrorCode code);
        JObject GetDevicesResponse();
        Task<JObject> GetMeasurementResponse(Dictionary<string, string> commandParameters);
        Task<JObject> GetMeasurementResponse(string returnLink, Dictionary<string, string> commandParameters);

        Dictionary<string, string> ParseApiCommandUrl(string parameters);
    }
}
