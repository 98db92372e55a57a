/*
 * Exports a measurement as a plan-view DXF by running the shared generator on a worker thread with
 * the 3D flag off. It validates the measurement and format, derives the file names, runs
 * generation and then wraps the saved path in an export result. A failed generation is logged
 * inside the worker and only surfaces afterwards as an exception, because no path was produced.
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
    public class Dxf2dExporter : BaseDxfExporter
    {
        protected override bool Is2D => true;
        
        
        public Dxf2dExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem, dateTimeService)
        {
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var measurement = settings.Measurement;
            var format = settings.Format;
            var measurementName = settings.MeasurementName;
            
            // A single point passes this check but still yields no file, since GenerateDXF needs
            // two points; that case ends in the exception below.
            if (measurement.Result.Points.Count < 1)
                throw new ArgumentException("measurement must have one or more points");

            // HasFlag with the combined value requires both DXF_OLD and _2D to be set in format.
            if(!format.HasFlag(ExportFormat.DXF_OLD | ExportFormat._2D))
                throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");

            
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            
            var outputFile = string.Empty;
            var names = GenerateFileName(measurementName);
          
            await Task.Run(() => 
            {
                // Free3D is switched to PlanView for the export and restored in finally, also
                // when generation throws. This changes the shared measurement while the export
                // runs.
                var projectionMode = measurement.Result.ProjectionMode;
                try { 
                   
                    try {
                        if (projectionMode == ProjectionModeEnum.Free3D)
                            measurement.Result.ProjectionMode = ProjectionModeEnum.PlanView;
                        
                        // With flag3D false, every helper uses the projected ProjXYZ coordinates
                        // and arcs can be written as native entities.
                        outputFile = GenerateDXF(measurement, false, names.fileName);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Singleton.Error(nameof(Dxf2dExporter), $"Failed exporting {format} - {ex.Message}");
                        Logging.Logger.Singleton.LogSilentException(ex);
                    }
                }
                finally
                {
                    if (projectionMode == ProjectionModeEnum.Free3D)
                        measurement.Result.ProjectionMode = ProjectionModeEnum.Free3D;
                    tcs.SetResult(true);
                }
            });
            
            await tcs.Task; // wait for Task to finish

            // Reached when generation threw or returned an empty string.
            if (string.IsNullOrEmpty(outputFile))
                throw new ArgumentException("Output file for " + measurementName + " is null or empty");

            var exportResult = CreateExportResult(measurement, names.fileNameTrunc, outputFile);
            
            return exportResult;
        }
     }
}
