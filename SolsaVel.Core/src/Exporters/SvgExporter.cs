/*
 * Exports a measurement as an SVG file. ExportAsync checks the input, derives a file name, then
 * runs GenerateSvg on a background thread. GenerateSvg renders the measurement through a 1024 by
 * 1024 Skia SVG canvas into the export folder. Generation failures are logged and come back as an
 * empty path, which ExportAsync turns into an ArgumentException before building the ExportResult.
 */
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SkiaSharp;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Extensions;
using System.Numerics;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Services.Models.Export;

namespace SolsaVel.Core.Exporters;

public class SvgExporter : ImageExporter
{
    private const int CanvasSize = 1024;
    public override ExportFormat ExportFormat => ExportFormat.SVG;
    public override string MimeType => "image/svg+xml";
    public override string FileExtension => ".svg";

    /// <summary>
    /// Null is passed for the GPU image service, so this exporter is built without one.
    /// </summary>
    public SvgExporter(IFileSystem fileSystem, IExportBitmapHandler bitmapHandler, IDeviceInfoService deviceInfoService, IImageCacheService imageCacheService) : base(fileSystem, bitmapHandler, deviceInfoService, null, imageCacheService)
    {
    }

    public override async Task<ExportResult> ExportAsync(ExportSettings settings)
    {
        MeasurementResult measurement = settings.Measurement;
        ExportFormat format = settings.Format;
        string measurementName = settings.MeasurementName;
        if (measurement.Result.Points.Count < 1)
            throw new ArgumentException("measurement must have one or more points");

        // HasFlag accepts a combined format value as long as it includes SVG.
        if (!format.HasFlag(ExportFormat.SVG))
            throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");

        // The completion source is set in the finally block, so the await below resumes whether
        // generation succeeded or threw.
        TaskCompletionSource<bool> waitForResult = new TaskCompletionSource<bool>();
        string fileResult = string.Empty;
        var (outputFile, _, outputImageTitle) = GenerateFileName(measurementName);

        //Run on background thread to make sure async awaits that contain non async code and blocking code (for OneDrive) don't block the main thread.
        //Attempting to run this in async method was blocking at Stream.CopyTo.
        await Task.Run(async () =>
        {
            try
            {
                // GenerateSvg catches its own errors and returns an empty string, so on any
                // failure fileResult stays empty.
                fileResult = await GenerateSvg(measurement, outputFile, settings.CanvasDrawing);
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(SvgExporter), $"Failed exporting {format} - {ex.Message}");
            }
            finally
            {
                // regardless whether we succeeded or not we still want to return control to the caller
                waitForResult.SetResult(true);
            }
        });

        await waitForResult.Task;

        // An empty path means generation failed and was already logged; the caller only receives
        // this exception naming the measurement.
        if (string.IsNullOrEmpty(fileResult))
            throw new ArgumentException($"Output file for {measurementName} is null or empty");

        ExportResult result = CreateExportResult(measurement, outputImageTitle, fileResult);
        return result;
    }

    private async Task<string> GenerateSvg(MeasurementResult measurement, string filename, SkiaDrawingEventArgs currentDrawingData)
    {
        SKRect bounds = SKRect.Create(0, 0, CanvasSize, CanvasSize);
        // The file is written to the export folder under the generated name, and the same name is
        // passed on to the drawing call.
        string output = Path.Combine(_fileSystem.ExportPath, filename);

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'SKSvgCanvas.Create(SKRect, SKWStream)' is unsupported on: 'tvos', 'maccatalyst'
        try
        {
            // The nested usings dispose the renderer, theme, canvas and stream in reverse order,
            // so the SVG canvas is finished while the file stream is still open.
            using (var stream = new SKFileWStream(output))
            {
                using (var canvas = SKSvgCanvas.Create(bounds, stream))
                {
                    using (SkiaTheme skiaTheme = BuildTheme(ExportFormat.SVG))
                    {
                        // The renderer is created at the same 1024 size as the canvas bounds, so
                        // the drawing matches the SVG area.
                        using (SkiaRenderer skiaRenderer = await CreateSkiaRenderer(skiaTheme, measurement, CanvasSize, CanvasSize) as SkiaRenderer)
                        {
                            canvas.DrawResultWithTranspose(skiaRenderer, filename, measurement, CanvasSize, CanvasSize, currentDrawingData);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(SvgExporter), "Error generating image " + ex.Message);
            Logger.Singleton.LogSilentException(ex);
            // Returning an empty string signals failure to ExportAsync instead of rethrowing.
            return string.Empty;
        }
#pragma warning restore CA1416

        return output;
    }
}
