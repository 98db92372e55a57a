/*
 * Binds the shared image export pipeline to JPG by giving its format flag, MIME type and file
 * extension.
 */
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;

namespace SolsaVel.Core.Exporters
{
	public class JpgExporter : ImageExporter
	{

        public JpgExporter(IFileSystem fileSystem, IExportBitmapHandler bitmapHandler, IDeviceInfoService deviceInfoService, IGpuImageService gpuImageService, IImageCacheService imageCacheService) : base(fileSystem, bitmapHandler, deviceInfoService, gpuImageService, imageCacheService)
        {
        }

        /// <summary>
        /// ImageExporter checks this flag against the requested format before rendering.
        /// </summary>
        public override ExportFormat ExportFormat => ExportFormat.JPG;

        public override string MimeType => "image/jpg";

        public override string FileExtension => ".jpg";

	}
}
