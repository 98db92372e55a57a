/*
 * Turns a finished measurement into a JSON result and hands it to OnResult subscribers. SendResult
 * picks an exporter from the measurement mode and the query's requested output format, awaits its
 * export, and logs any failure instead of rethrowing it. The event is raised from the finally
 * block, so each call produces exactly one OnResult, with a null object when selection or export
 * failed.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using SolsaVel.Core.Logging;
using SolsaVel.Core.DeepLink.Exporters;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.GarneRio.Post;
using Newtonsoft.Json.Linq;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Settings;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.DeepLink
{
    public class DeepLinkResultMarshaller : IDeepLinkResultMarshaller
    {
        public event EventHandler<JObject> OnResult;

        public async Task SendResult(DeepLinkQuery query, MeasurementResult measurement, FloorPlanEventArgs floorplan)
        {
            JObject result = null;

            try
            {
                var exporter = GetExporter(query, measurement?.Mode);

                // A null measurement gives a null mode, which routes to CancelledExporter instead
                // of failing here.
                result = await exporter.Export(measurement, floorplan);
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error("DeepLinkResultMarshaller", $"Error trying to export deeplink measurement -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
            finally
            {
                Logger.Singleton.Info("DeepLinkResultMarshaller", $"Sending result object -> IsNull: {result == null}");
                // Raised even after an exception, so listeners waiting on a reply always get one
                // and must handle a null result.
                OnResult?.Invoke(this, result);
            }
        }

        private IDeepLinkExporter GetExporter(DeepLinkQuery query, MeasurementMode? mode)
        {
            // Arms are tried top to bottom: a null mode comes first, then angle, distance and
            // target modes. A floorplan mode gets a floorplan exporter only when the requested
            // output format matches and the prototype toggle is on. Otherwise, e.g. a floorplan
            // mode with FloorplanDXF requested while the toggle is off, the choice falls through
            // to EnhancedCSV if that format was asked for, else to Default.
            return mode switch
            {
                _ when mode == null => Mvx.IoCProvider.IoCConstruct<CancelledExporter>(), // no measurement was done
                _ when BravodexModesHelper.IsAngleMode(mode) => Mvx.IoCProvider.IoCConstruct<AngleExporter>(),
                _ when BravodexModesHelper.IsDistanceMode(mode) => Mvx.IoCProvider.IoCConstruct<P2PExporter>(),
                _ when BravodexModesHelper.IsTargetMode(mode) => Mvx.IoCProvider.IoCConstruct<TargetExporter>(),
                _ when BravodexModesHelper.IsFloorplanMode(mode) && query?.OutputFormat == DeepLinkOutputFormat.FloorplanBasic && FeatureToggle.FloorPlanPrototypeSupported => Mvx.IoCProvider.IoCConstruct<FloorplanBasicExporter>(),
                _ when BravodexModesHelper.IsFloorplanMode(mode) && query?.OutputFormat == DeepLinkOutputFormat.FloorplanAdvanced && FeatureToggle.FloorPlanPrototypeSupported => Mvx.IoCProvider.IoCConstruct<FloorplanAdvancedExporter>(),
                _ when BravodexModesHelper.IsFloorplanMode(mode) && query?.OutputFormat == DeepLinkOutputFormat.FloorplanDXF && FeatureToggle.FloorPlanPrototypeSupported => Mvx.IoCProvider.IoCConstruct<FloorplanDXFExporter>(),
                _ when BravodexModesHelper.IsFloorplanMode(mode) && query?.OutputFormat == DeepLinkOutputFormat.FloorplanDWG && FeatureToggle.FloorPlanPrototypeSupported => Mvx.IoCProvider.IoCConstruct<FloorplanDWGExporter>(),
                _ when query?.OutputFormat == DeepLinkOutputFormat.EnhancedCSV => Mvx.IoCProvider.IoCConstruct<EnhancedCSVExporter>(),
                _ => Mvx.IoCProvider.IoCConstruct<DefaultExporter>(),
            };

        }
    }
}
