/*
 * Writes a measurement to an .mfile, accepting requests flagged MFile or MZIP. ExportAsync checks
 * that the measurement has at least one point, passes the background, view information and volume
 * projection selection to GenerateMFile on the thread pool, then builds an ExportResult from the
 * returned path. Failures inside the worker are logged, and the resulting empty path is reported
 * as an ArgumentException.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.Exporters
{
	public class MFileExporter : BaseExporter
	{
		public override string MimeType => "bravodex/file";
		
		public override string FileExtension => ".mfile";

        public MFileExporter(IFileSystem fileSystem) : base(fileSystem)
        {
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var measurement = settings.Measurement;
            var format = settings.Format;
            var measurementName = settings.MeasurementName;
            var background = settings.Background;
            var viewInformation = settings.ViewInformation;
            var volumeProjectionSelection = settings.VolumeProjectionSelection;
            if (measurement.Result.Points.Count < 1)
                throw new ArgumentException("measurement must have one or more points");
            // The request is valid if either flag is present in the format value.
            if (!format.HasFlag(ExportFormat.MFile) && !format.HasFlag(ExportFormat.MZIP))
                throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");
            var tcx = new TaskCompletionSource<bool>();
            var path = string.Empty;
            var names = GenerateFileName(measurementName);
            // Exceptions are caught and logged inside the worker, so the await does not rethrow
            // them; path stays empty and the check below raises the error instead.
            await Task.Run(() =>
            {
                try
                {
                    path = GenerateMFile(measurement, names.Item2, names.fileName, background, viewInformation, volumeProjectionSelection);
                }
                catch (Exception ex)
                {
                    Logger.Singleton.Error(nameof(MFileExporter), $"Failed exporting {format} - {ex.Message}");
                    Logger.Singleton.LogSilentException(ex);
                }
                finally
                {
                    tcx.SetResult(true);
                }
            });
            await tcx.Task;
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("Output file for " + measurementName + " is null or empty");

            var exportResult = CreateExportResult(measurement, names.fileNameTrunc, path);
            return exportResult;
        }
    }
}
