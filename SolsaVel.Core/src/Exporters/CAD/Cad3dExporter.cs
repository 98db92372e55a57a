/*
 * Builds a 3D CAD file from a measurement on a worker thread and returns an export result for it.
 * The flow matches the 2D exporter, except that the projection mode is left untouched and
 * GenerateCAD gets true as its second argument. Generation errors are logged and swallowed. The
 * caller sees a failure only as an ArgumentException about an empty output path after the wait.
 */
using WW.Cad.Base;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using System;
using System.Threading.Tasks;

namespace SolsaVel.Core.Exporters.CAD
{
    public class Cad3dExporter : BaseCadExporter
    {
        public Cad3dExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem, dateTimeService)
        {
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var measurement = settings.Measurement;
            var format = settings.Format;
            var measurementName = settings.MeasurementName;
            // Zero points throws ArgumentException; a null measurement or Result fails on this
            // line with NullReferenceException.
            if (measurement.Result.Points.Count < 1) throw new ArgumentException("measurement must have one or more points");
            // The _3D flag must be set and the base class's CadFormatInvalid check must pass.
            if (!format.HasFlag(ExportFormat._3D) || CadFormatInvalid(format)) throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");

            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();

            var outputFile = string.Empty;

            // This tuple comes from the base class: fileName names the generated file and
            // fileNameTrunc goes into the export result.
            var names = GenerateFileName(measurementName);

            await Task.Run(() =>
            {
                try
                {
                    try
                    {
                        // This runs on the thread pool; the assignment is read back only after
                        // completionSource is awaited.
                        outputFile = GenerateCAD(measurement, true, names.fileName);
                    }
                    catch (DxfException dx)
                    {
                        Logging.Logger.Singleton.Error(nameof(Cad3dExporter), $"CAD Exception thrown for {format} - {dx.Message}");
                        Logging.Logger.Singleton.LogSilentException(dx);
                        // Message collection is guarded separately, so a failure there doesn't
                        // escape the DxfException handler.
                        try
                        {
                            if (dx.Messages != null)
                            {
                                var errorDetails = new System.Text.StringBuilder();
                                foreach (var message in dx.Messages)
                                {
                                    errorDetails.Append(Environment.NewLine + "---- CAD Message Start ----");
                                    errorDetails.Append(Environment.NewLine + $"{message}");
                                    errorDetails.Append(Environment.NewLine + "---- CAD Message End ----");
                                }

                                Logging.Logger.Singleton.Error(nameof(Cad3dExporter), errorDetails.ToString());
                            }
                        }
                        catch { }
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Singleton.Error(nameof(Cad3dExporter), $"Failed exporting {format} - {ex.Message}");
                        Logging.Logger.Singleton.LogSilentException(ex);
                    }
                }
                finally
                {
                    // This completes in every outcome, so the await below never waits forever.
                    completionSource.SetResult(true);
                }
            });

            await completionSource.Task;


            // Both swallowed exceptions and an empty path returned by GenerateCAD end up here.
            if (string.IsNullOrEmpty(outputFile))
                throw new ArgumentException("Output file for " + measurementName + " is null or empty");

            var exportResult = CreateExportResult(measurement, names.fileNameTrunc, outputFile);

            return exportResult;
        }

    }
}
