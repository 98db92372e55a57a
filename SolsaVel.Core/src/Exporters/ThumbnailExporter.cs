/*
 * Turns a measurement into a fixed-size PNG thumbnail. It resolves a post-processing bridge from
 * the IoC container, asks it for a floor plan when one is available, packs the floor plan and the
 * measurement into export settings, and passes them to the inherited export routine.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Interfaces;
using MvvmCross;
using SolsaVel.Core.Services;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Services.Models.Export;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.Exporters
{
    public class ThumbnailExporter : ImageExporter
    {
        public override ExportFormat ExportFormat => ExportFormat.Thumbnail;
        public override string MimeType => "image/png";
        public override string FileExtension => ".png";

        public ThumbnailExporter(IFileSystem fileSystem, IExportBitmapHandler bitmapHandler,
            IDeviceInfoService deviceInfoService, IImageCacheService imageCacheService) :
            base(fileSystem, bitmapHandler, deviceInfoService, null, imageCacheService)
        {
        }

        /// <summary>
        /// Builds a fixed 240 by 240 thumbnail. If no IoC provider or post-processing bridge is
        /// registered, the floor plan stays null and the export still goes ahead.
        /// </summary>
        public async Task<ExportResult> GenerateThumbnail(string measurementName, MeasurementResult measurement)
        {
            IMeasurementPostProcessingBridge? processingBridge = Mvx.IoCProvider?.Resolve<IMeasurementPostProcessingBridge>();
            // When no bridge resolves, the ?? supplies an already completed task holding null, so
            // the await never receives a null task and the floor plan simply stays null.
            FloorPlanEventArgs? floorPlan = await (processingBridge?.GenerateFloorplanAsync(measurement) ?? Task.FromResult((FloorPlanEventArgs?)null));

            // The settings Format repeats the ExportFormat property, so the settings and this
            // exporter name the same format.
            ExportSettings settings = new ExportSettings() {MeasurementName = measurementName,
                Measurement = measurement, FloorPlan = floorPlan, Format = ExportFormat.Thumbnail,
                CanvasWidth = 240, CanvasHeight = 240,
                ViewInformation = measurement?.ViewInformation ?? null,
            };

            return await ExportAsync(settings);
        }
    }
}
