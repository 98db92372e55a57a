using System.Collections.Generic;
using System.Linq;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Helpers;

namespace SolsaVel.Core.Services.Models.Export
{
    /// <summary>
    /// Which kind of measurement is exported, for the options the export screens offer. Default
    /// measurements are those drawn as plans: not angles, distances, circles/arcs or floor plans.
    /// </summary>
    public static class ExportParametersExtensions
    {
        public static bool IsAngle(this MeasurementResult result) => BravodexModesHelper.IsAngleMode(result?.Mode);
        public static bool IsP2P(this MeasurementResult result) => BravodexModesHelper.IsDistanceMode(result?.Mode);
        public static bool IsCircleArc(this MeasurementResult result) => BravodexModesHelper.IsCircleArcMode(result?.Mode);
        public static bool IsFloorplan(this MeasurementResult result) => BravodexModesHelper.IsFloorplanMode(result?.Mode);
        public static bool IsDefault(this MeasurementResult result) =>
            result != null && !result.IsAngle() && !result.IsP2P() && !result.IsCircleArc() && !result.IsFloorplan();

        public static bool IsAllDefault(this List<ExportParameters> parameters) => parameters.All(x => x.Measurement.IsDefault());
        public static bool IsAnyDefault(this List<ExportParameters> parameters) => parameters.Any(x => x.Measurement.IsDefault());
        public static bool IsAnyFloorplan(this List<ExportParameters> parameters) => parameters.Any(x => x.Measurement.IsFloorplan());
        public static bool IsAllAngles(this List<ExportParameters> parameters) => parameters.All(x => x.Measurement.IsAngle());
        public static bool IsAllCircleArc(this List<ExportParameters> parameters) => parameters.All(x => x.Measurement.IsCircleArc());
        public static bool IsAllP2P(this List<ExportParameters> parameters) => parameters.All(x => x.Measurement.IsP2P());
    }
}
