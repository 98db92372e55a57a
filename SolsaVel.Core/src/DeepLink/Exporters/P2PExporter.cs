/*
 * Exports a point-to-point measurement as JSON: the object from GenerateBaseObject plus gradient,
 * horizontal, vertical, distance and perpendicular values. These come from the result's Bravodex
 * gradient and perpendicular results. Floor-plan export is not supported and throws
 * NotSupportedException.
 */
using SolsaVel.Core.GarneRio.Models;
using BravaFen;
using SytaRia.Model.Outputs;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace SolsaVel.Core.DeepLink.Exporters
{
    public class P2PExporter : DeepLinkExporter
    {
        public override Task<JObject> Export(MeasurementResult measurement)
        {
            JObject result = GenerateBaseObject(measurement);
            AddP2PResult(result, measurement);
            return Task.FromResult(result);
        }

        public override Task<JObject> Export(MeasurementResult measurement, FloorPlan floorPlan)
        {
            throw new NotSupportedException();
        }

        private void AddP2PResult(JObject result, MeasurementResult measurement)
        {
            // The as casts yield null when a result is absent or of another type, so any missing
            // value is written as 0.
            BravodexGradientResult gradientResult = measurement.Result.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.Gradient) as BravodexGradientResult;
            BravodexPerpendicularResult perpendicularResult = measurement.Result.GetBravodexSpecificResult(BravodexSpecificResultTypesEnum.Perpendicular) as BravodexPerpendicularResult;

            // Gradient keeps two decimals and the other values four; for example, a distance of
            // 1.234567 is written as 1.2346.
            result.Add("Gradient",Math.Round(gradientResult?.Gradient ?? 0,2)); 
            result.Add("Horizontal",Math.Round(gradientResult?.Horizontal ?? 0,4)); 
            result.Add("Vertical",Math.Round(gradientResult?.Vertical ?? 0,4)); 
            result.Add("Distance",Math.Round(gradientResult?.Distance ?? 0,4));
            result.Add("Perpendicular",Math.Round(perpendicularResult?.Distance ?? 0,4));
        }
    }
}
