/*
 * Returns the base status object with the enhanced CSV text of the measurement under "eCSV". The
 * CsvExporter is created with a null argument and disposed when Export ends. The floor-plan
 * overload throws.
 */
using SolsaVel.Core.Exporters;
using SolsaVel.Core.GarneRio.Models;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Exporters
{
    public class EnhancedCSVExporter : DeepLinkExporter
    {
        #region Public -
        #region Functions -
        public override Task<JObject> Export(MeasurementResult measurement)
        {
            var result = GenerateBaseObject(measurement);
            using var csvExporter = new CsvExporter(null);
            result.Add("eCSV", csvExporter.GetEnhancedCSVRawData(measurement));

            return Task.FromResult(result);
        }

        public override Task<JObject> Export(MeasurementResult measurement, SytaRia.Model.Outputs.FloorPlan floorPlan) => throw new NotSupportedException();
        #endregion
        #endregion
    }
}
