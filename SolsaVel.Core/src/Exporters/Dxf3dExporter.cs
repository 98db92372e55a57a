/*
 * Exports a measurement as a 3D DXF by running the shared generator with the 3D flag on. This
 * makes it use full XYZ coordinates, fit the viewport to the 3D bounds and draw arcs as line
 * segments. Validation, worker-thread generation, error logging and result creation follow the
 * same order as the 2D exporter, but the measurement's projection mode is left unchanged.
 */
using System;
using System.Threading.Tasks;

using BravaFen;
using SolsaVel.Core.Exporters.DXF;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;

namespace SolsaVel.Core.Exporters
{
    public class Dxf3dExporter : BaseDxfExporter
    {
        public Dxf3dExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem, dateTimeService)
        {
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var measurement = settings.Measurement;
            var format = settings.Format;
            var measurementName = settings.MeasurementName;
            
            if (measurement.Result.Points.Count < 1)
                throw new ArgumentException("measurement must have one or more points");

            // Both DXF_OLD and _3D must be set in format.
            if(!format.HasFlag(ExportFormat.DXF_OLD | ExportFormat._3D))
                throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");
            
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            
            var outputFile = string.Empty;
            var names = GenerateFileName(measurementName);
          
            await Task.Run(() => 
            {
                try { 
                   
                    try {
                        // Exceptions are logged and swallowed here, leaving outputFile empty so
                        // that the check after the await throws instead.
                        outputFile = GenerateDXF(measurement, true, names.fileName);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Singleton.Error(nameof(Dxf3dExporter), $"Failed exporting {format} - {ex.Message}");
                        Logging.Logger.Singleton.LogSilentException(ex);
                    }
                }
                finally
                {
                    tcs.SetResult(true);
                }
            });
            
            await tcs.Task; // wait for Task to finish

            if (string.IsNullOrEmpty(outputFile))
                throw new ArgumentException("Output file for " + measurementName + " is null or empty");

            var exportResult = CreateExportResult(measurement, names.fileNameTrunc, outputFile);
            
            return exportResult;
        }
     }
}
