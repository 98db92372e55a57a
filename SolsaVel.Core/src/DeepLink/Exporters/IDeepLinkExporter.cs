/*
 * Contract that turns a measurement result and floor plan event data into a JSON object
 * asynchronously.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using Newtonsoft.Json.Linq;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.DeepLink.Exporters;

public interface IDeepLinkExporter
{
    Task<JObject> Export(MeasurementResult measurement, FloorPlanEventArgs floorplan);
}
