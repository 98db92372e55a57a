/*
 * PNG version of the image exporter. It supplies only the PNG format flag, MIME type and ".png"
 * extension, and passes every injected service straight to ImageExporter, which handles the export
 * itself.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.SkiaLib.Themeing;

namespace SolsaVel.Core.Exporters
{
    public class PngExporter : ImageExporter
    {
        public override ExportFormat ExportFormat => ExportFormat.PNG;
        public override string MimeType => "image/png";
        public override string FileExtension => ".png";

        public PngExporter(IFileSystem fileSystem, IExportBitmapHandler bitmapHandler, IDeviceInfoService deviceInfoService, IGpuImageService gpuImageService, IImageCacheService imageCacheService) : base(fileSystem, bitmapHandler, deviceInfoService, gpuImageService, imageCacheService)
        {
        }
    }
}
