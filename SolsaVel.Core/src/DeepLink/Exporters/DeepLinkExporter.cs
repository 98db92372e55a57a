/*
 * Builds the JSON objects (Newtonsoft JObject) that carry a measurement's result back over a deep
 * link. Subclasses supply both Export overloads, and the overload taking FloorPlanEventArgs
 * chooses between them. GenerateBaseObject gives every subclass the shared Status, Mode and
 * warning fields before it adds its own. The static encoders turn measurement and projection enums
 * into short strings.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using BravaFen;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.DeepLink.Exporters
{
    public abstract class DeepLinkExporter : IDeepLinkExporter
    {
        #region Public -
        #region Properties -
        public virtual bool IsFloorplanExporter => false;
        #endregion
        #region Functions -
        public abstract Task<JObject> Export(MeasurementResult measurement);
        public abstract Task<JObject> Export(MeasurementResult measurement, SytaRia.Model.Outputs.FloorPlan floorPlan);

        /// <summary>
        /// The floor-plan overload runs only when this exporter declares itself a floor-plan
        /// exporter and the event args hold a floor plan. Otherwise the measurement-only overload
        /// runs, so a missing floor plan falls back silently instead of failing.
        /// </summary>
        public Task<JObject> Export(MeasurementResult measurement, FloorPlanEventArgs floorPlan) =>
            !IsFloorplanExporter || floorPlan?.FloorPlan == null ? Export(measurement) : Export(measurement, floorPlan.FloorPlan);
        #endregion
        #endregion

        #region Protected -
        #region Functions -
        protected JObject GenerateBaseObject(MeasurementResult measurement)
        {
            JObject result = new();
            // Status is "Cancelled" when either the measurement or its Result is null. A null
            // measurement returns an object holding only Status.
            result.Add("Status", measurement?.Result == null ? "Cancelled" : "OK");
            if (measurement == null) { return result; }

            result.Add("Mode", EncodeMeasurementMode(measurement));
            result.Add("FlagWarnings", measurement.ConsolidatedWarnings?.Any() ?? false);

            if (measurement.ConsolidatedWarnings?.Count > 0)
            {
                // Summary warnings are dropped, so FlagWarnings can be true while Warnings is an
                // empty list. The list is serialized to a string, so Warnings holds text such as
                // "[...]" rather than a nested JSON array.
                result.Add("Warnings", JsonConvert.SerializeObject(measurement.ConsolidatedWarnings.Where(x => x.WarningType != BravodexWarning.BravodexWarningType.Summary).Select(x => (int)x.WarningType).ToList()));
            }

            return result;
        }

        /// <summary>
        /// Arms are checked in order. Floorplan gives "floorplan" only while the feature toggle is
        /// on; otherwise it falls to the tool check, and a measurement with neither tool ends as
        /// "open". A null measurement fails the tool guard and reaches the null arm, giving "none".
        /// </summary>
        private static string EncodeMeasurementMode(MeasurementResult measurement) =>
            measurement?.Mode switch
            {
                MeasurementMode.Object => "p2p",
                MeasurementMode.AngleBetweenLines or MeasurementMode.AngleBetweenSurfaces => "angle",
                MeasurementMode.Floorplan when FeatureToggle.FloorPlanPrototypeSupported => "floorplan",
                MeasurementMode.Target => "target",
                _ when measurement?.HasTool<BravodexCompleteTool>() == true || measurement?.HasTool<BravodexMergePointsTool>() == true => "closed",
                null => "none",
                _ => "open"
            };

        /// <summary>
        /// Free3D is written as "Full3D", and any value not listed here becomes "Unknown".
        /// </summary>
        protected static string EncodeProjectionMode(ProjectionModeEnum projection) =>
            projection switch
            {
                ProjectionModeEnum.PlanView => "PlanView",
                ProjectionModeEnum.BestFitPlane => "BestFitPlane",
                ProjectionModeEnum.Free3D => "Full3D",
                _ => "Unknown"
            };
        #endregion
        #endregion
    }
}
