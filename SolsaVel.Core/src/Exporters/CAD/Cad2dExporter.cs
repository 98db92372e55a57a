/*
 * Builds a 2D CAD file from a measurement and wraps it in an export result. ExportAsync checks its
 * input, runs the drawing step on a worker thread, and builds the result only once that thread
 * finishes. Errors inside the worker are logged and not rethrown. An empty output path afterwards
 * therefore turns a failed run into an ArgumentException for the caller. The base class supplies
 * naming, drawing, saving and result creation.
 */
using WW.Cad.Base;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace SolsaVel.Core.Exporters.CAD
{
    public class Cad2dExporter : BaseCadExporter
    {
        protected override bool Is2D { get => true; }

        public Cad2dExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem, dateTimeService)
        {
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var measurement = settings.Measurement;
            var format = settings.Format;
            var measurementName = settings.MeasurementName;

            // This needs at least one point. measurement and its Result are read without a null
            // check, so a null there throws NullReferenceException instead.
            if (measurement.Result.Points.Count < 1) throw new ArgumentException("measurement must have one or more points");
            // The format is a flag set: it must contain the _2D bit and also pass the base class's
            // CadFormatInvalid check, otherwise the call fails before any work starts.
            if (!format.HasFlag(ExportFormat._2D) || CadFormatInvalid(format)) throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");

            // This is completed in the finally block below, so the later await always finishes,
            // whether generation succeeded or threw.
            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();

            // The worker lambda captures this variable. It stays empty unless GenerateCAD returns
            // a path, and the empty check after the await relies on that.
            var outputFile = string.Empty;

            // The first tuple element names the file to generate; the third is handed to
            // CreateExportResult.
            var (fileName, fileTitle, fileTitleTrunc) = GenerateFileName(measurementName);
             

            await Task.Run(() =>
            {
                // Free3D projection is switched to PlanView only while the drawing is generated,
                // then set back to Free3D in finally, also when generation throws. Any other mode
                // is left as it is.
                var originalProjectionMode = measurement.Result.ProjectionMode;
                try
                {
                    try
                    {
                        // The switch changes the caller's measurement object itself, so anything
                        // reading that object during generation sees PlanView.
                        if (originalProjectionMode == BravaFen.ProjectionModeEnum.Free3D)
                            measurement.Result.ProjectionMode = BravaFen.ProjectionModeEnum.PlanView;

                        // The 3D exporter makes the same call with true as the second argument.
                        outputFile = GenerateCAD(measurement, false, fileName);
                    }
                    catch (DxfException dx)
                    {
                        Logging.Logger.Singleton.Error(nameof(Cad2dExporter), $"CAD Exception thrown for {format} - {dx.Message}");
                        Logging.Logger.Singleton.LogSilentException(dx);
                        // Failures while collecting the library's extra messages are swallowed, so
                        // they can't escape this handler.
                        try
                        {
                            if (dx.Messages != null)
                            {
                                var errorDetails = new System.Text.StringBuilder();
                                foreach (var message in dx.Messages)
                                {
                                    // Each message is framed by start and end markers on their own
                                    // lines, so several messages stay apart in one log entry.
                                    errorDetails.Append(Environment.NewLine + "---- CAD Message Start ----");
                                    errorDetails.Append(Environment.NewLine + $"{message}");
                                    errorDetails.Append(Environment.NewLine + "---- CAD Message End ----");
                                }

                                Logging.Logger.Singleton.Error(nameof(Cad2dExporter), errorDetails.ToString());
                            }
                        }
                        catch { }
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Singleton.Error(nameof(Cad2dExporter), $"Failed exporting {format} - {ex.Message}");
                        Logging.Logger.Singleton.LogSilentException(ex);
                    }
                }
                finally
                {
                    if (originalProjectionMode == BravaFen.ProjectionModeEnum.Free3D)
                        measurement.Result.ProjectionMode = BravaFen.ProjectionModeEnum.Free3D;
                    completionSource.SetResult(true);
                }
            });

            await completionSource.Task;


            // This is reached after any logged failure, since the worker never rethrows.
            if (string.IsNullOrEmpty(outputFile))
                throw new ArgumentException("Output file for " + measurementName + " is null or empty");
             
            var exportResult = CreateExportResult(measurement, fileTitleTrunc, outputFile);

            return exportResult;
        }
    }
}
