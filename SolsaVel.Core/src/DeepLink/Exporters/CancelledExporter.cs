/*
 * Returns only the base JSON object for a cancelled measurement, with no result fields, and does
 * so whether or not a floor plan is passed.
 */
using System.Threading.Tasks;
using SolsaVel.Core.GarneRio.Models;
using SytaRia.Model.Outputs;
using Newtonsoft.Json.Linq;
namespace SolsaVel.Core.DeepLink.Exporters;

public class CancelledExporter : DeepLinkExporter
{
    public override Task<JObject> Export(MeasurementResult measurement) => Task.FromResult(GenerateBaseObject(measurement));

    public override Task<JObject> Export(MeasurementResult measurement, FloorPlan floorPlan) => Task.FromResult(GenerateBaseObject(measurement));
}
