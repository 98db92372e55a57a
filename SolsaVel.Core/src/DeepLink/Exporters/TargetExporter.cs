/*
 * Extends the default deep-link export with the measured points that hit targets and with their
 * positions in the measurement's point list, both written as JSON text.
 */
using SolsaVel.Core.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.GarneRio.Models;
using SytaRia.Model.Outputs;

namespace SolsaVel.Core.DeepLink.Exporters
{
    public class TargetExporter : DefaultExporter
    {
        public override async Task<JObject> Export(MeasurementResult measurement)
        {
            var result = await base.Export(measurement);
            AddTargetResult(result, measurement);
            return result;
        }

        public override Task<JObject> Export(MeasurementResult measurement, FloorPlan floorPlan)
        {
            throw new NotSupportedException();
        }

        private void AddTargetResult(JObject result, MeasurementResult measurement)
        {
            int historyPosition = 0;
            List<int> targetPositions = new List<int>();

            var points = measurement.TargetsStatus;
            // Targets without a hit point are dropped, so this list keeps target order but may be
            // shorter than TargetsStatus.
            var hitBravodexPoints = points.Select(x => x.HitBravodexPoint).Where(x => x != null).ToList();
            foreach(var point in hitBravodexPoints)
            {
                // Scans forward from just past the previous match, so each point matches at most
                // once and the indexes strictly increase: points a, b, c, d with hits b, d give
                // [1, 3]. A hit not found after the previous match adds no index, so the two lists
                // can differ in length.
                for (int i = historyPosition; i < measurement.Result.Points.Count; i++)
                {
                    if (measurement.Result.Points[i].ID == point.ID)
                    {
                        targetPositions.Add(i);
                        historyPosition = i + 1;
                        break;
                    }
                }
            }

            // Both values are stored as JSON text inside string properties, not as JSON arrays;
            // the XYZ values go through the Round(4) extension first.
            result.Add("TargetPoints", JsonConvert.SerializeObject(hitBravodexPoints.Select(x => x.XYZ).ToList().Round(4)));
            result.Add("TargetPointsIndexes", JsonConvert.SerializeObject(targetPositions));
        }
    }
}
