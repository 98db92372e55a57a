/*
 * Turns an angle measurement into a JSON object for a deep-link reply. Export builds the base
 * object from the measurement, and AddAngleResult then appends the separate-surface flag and four
 * angles, each rounded to two decimals. Only the overload without a floor plan can be used.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.GarneRio.Models;
using SytaRia.Model.Outputs;
using Newtonsoft.Json.Linq;
namespace SolsaVel.Core.DeepLink.Exporters;

public class AngleExporter : DeepLinkExporter
{
    public override Task<JObject> Export(MeasurementResult measurement)
    {
        var exportResult = GenerateBaseObject(measurement);
        AddAngleResult(exportResult, measurement);
        return Task.FromResult(exportResult);
    }

    /// <summary>
    /// Angle results cannot be exported together with a floor plan, so callers must use the
    /// single-argument overload.
    /// </summary>
    public override Task<JObject> Export(MeasurementResult measurement, FloorPlan floorPlan) => throw new NotSupportedException();

    private void AddAngleResult(JObject result, MeasurementResult measurement)
    {
        // When the result has no angular part, or is not a BravodexAngularResult, angleResult is
        // null and every field falls back to false or 0.
        var angleResult = measurement.Result.GetBravodexSpecificResult(BravaFen.BravodexSpecificResultTypesEnum.Angular) as BravaFen.BravodexAngularResult;
        result.Add("AngleHasSeparateSurfaces", angleResult?.FlagSeparateSurface ?? false);
        // Math.Round defaults to banker's rounding here, so 89.996 becomes 90 and 0.125 becomes
        // 0.12.
        result.Add("AngleBetweenSurfaces", Math.Round(angleResult?.AngleSurface ?? 0, 2));
        result.Add("AngleBetweenLines", Math.Round(angleResult?.AngleLines ?? 0, 2));
        result.Add("AngleNotch", Math.Round(angleResult?.AngleNotch ?? 0, 2));
        result.Add("AngleFlat", Math.Round(angleResult?.AngleFlat ?? 0, 2));
    }
}
