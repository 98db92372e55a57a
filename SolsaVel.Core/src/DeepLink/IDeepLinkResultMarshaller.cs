/*
 * Contract that sends a measurement result and floor plan for a deep-link query, while OnResult
 * carries a JObject.
 */
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using Newtonsoft.Json.Linq;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.DeepLink;

public interface IDeepLinkResultMarshaller
{
    event EventHandler<JObject> OnResult;

    Task SendResult(DeepLinkQuery query, MeasurementResult result, FloorPlanEventArgs floorplan);
}
