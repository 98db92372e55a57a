using SolsaVel.Core.Converters;
using SolsaVel.Core.Converters.Models;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Services.Models.Transfer;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.SkiaLib.Themeing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ExportResult = SolsaVel.Core.Services.ExportResult;
using BravodexServices = SolsaVel.Core.Services;

namespace SolsaVel.Core.Exporters;

/// <summary>
/// Base exporter implementation
/// </summary>
public abstract class BaseExporter : IExporter
{
    /// <summary>
    /// File system reference
    /// </summary>
    protected readonly IFileSystem _fileSystem;

    /// <summary>
    /// Represents the mime type of the exported file
    /// </summary>
    public abstract string MimeType { get; }

    /// <summary>
    /// Represents the file extension of the exported file
    /// </summary>
    public abstract string FileExtension { get; }

    /// <summary>
    /// Exports the given measurement to a file
    /// </summary>
    /// <param name="settings">Export settings (measurement, format and name)</param>
    /// <returns>Task for awaiting the operation</returns>
    public abstract Task<ExportResult> ExportAsync(ExportSettings settings);

    /// <summary>
    /// Matches any single character the platform rejects in a file name; matches are removed rather
    /// than replaced.
    /// </summary>
    private readonly Regex _illegalFilenameRegex = new Regex($"[{Regex.Escape(new string(Path.GetInvalidFileNameChars()))}]", RegexOptions.Compiled);

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="fileSystem">File system service reference</param>
    public BaseExporter(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Dispose of the object
    /// </summary>
    public virtual void Dispose()
    {
    }

    /// <summary>
    /// Generate export file name from measurement name
    /// </summary>
    /// <param name="measurementName">Name of the measurement</param>
    /// <returns>A tuple containing (file name with extension, original measurement name, measurement name without extension)</returns>
        protected (string fileName, string, string fileNameTrunc) GenerateFileName(string measurementName)
    {
        // Default to 'Bravodex Export'
        string fileName = "Bravodex Export";
        // These two keep the default when the name is null or empty, so the tuple is always fully
        // populated.
        string displayName = "Bravodex Export";
        string measurementName_noext = "Bravodex Export";

        // Failures are logged and not rethrown; the caller gets the values as they stood when the
        // exception was thrown.
        try
        {
            // Strip illegal file characters
            if (!string.IsNullOrEmpty(measurementName))
            {
                string procVal;
                // Stripping can leave nothing, for example when a name is made only of rejected
                // characters. In that case fileName keeps the default.
                procVal = _illegalFilenameRegex.Replace(measurementName, string.Empty);

                // Truncation example: a 60-character name becomes its first 50 characters plus
                // "~", 51 in all, before the extension is added.
                if (!string.IsNullOrEmpty(procVal)) fileName = procVal;

                // If really long, limit to 50chars
                if (fileName.Length > 50) fileName = fileName.Substring(0, 50) + "~";

                // displayName always takes the raw name, even when stripping emptied it.
                displayName = measurementName;
                // This is captured before trimming and before the extension is added, so it can
                // keep edge whitespace and the "~" marker.
                measurementName_noext = fileName;

            }


            // Trim any whitepace from the beginning and end
            fileName = fileName.Trim();

            // Add a file extension
            fileName += FileExtension;

            // Rename the file if it is not new
            fileName = RenameFileUntilNew(fileName);
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(BaseExporter), "Failed renaming file " + measurementName + " for export - " + ex.Message);
            Logger.Singleton.LogSilentException(ex);
        }

        // Order is (unique file name with extension, raw measurement name, cleaned name without
        // extension).
        return (fileName, displayName, measurementName_noext);
    }

    /// <summary>
    /// Creates the export result
    /// </summary>
    /// <param name="result">Export result</param>
    /// <param name="title">Export title</param>
    /// <param name="path">Export path</param>
    /// <returns>Export Result</returns>
    protected ExportResult CreateExportResult(MeasurementResult result, string title, string path)
    {
        // A blank path gives null instead of a result, so callers must accept null.
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        BravodexResultToTextConverter converter = new();
        // Title stays unchanged when the converter's summary is blank; otherwise extra text is
        // appended after a space.
        BravodexTextConverterResult resultString = converter.Convert(result, true);
        return new ExportResult()
        {
            Title = string.IsNullOrWhiteSpace(resultString.SummaryString) ? title : $"{title} {resultString}",
            Path = path,
            MimeType = MimeType
        };
    }

    /// <summary>
    /// Update filename until a new one is found
    /// </summary>
    /// <param name="fileName">Filename to try</param>
    /// <returns>Filename to use</returns>
    private string RenameFileUntilNew(
        string fileName)
    {
        // Uniqueness is checked only against ExportPath as it is right now. Nothing reserves the
        // chosen name.
        FileInfo fileInfo = new FileInfo(Path.Combine(_fileSystem.ExportPath, fileName));
        bool exists = fileInfo.Exists;

        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
        // Example: if "Site.csv" and "Site - 1.csv" both exist, the loop returns "Site - 2.csv".
        // Suffixes start at 1.
        int num = 0;
        while (exists)
        {
            num++;

            // Append a number to it
            fileName = $"{fileNameWithoutExtension} - {num}{fileInfo.Extension}";

            // Create a fileinfo object with the new filename to see if we have a clash
            fileInfo = new FileInfo(Path.Combine(_fileSystem.ExportPath, fileName));

            exists = fileInfo.Exists;
        }

        return fileName;
    }

    /// <summary>
    /// Generate a renderer for export to an image
    /// </summary>
    /// <param name="theme">Skia theme</param>
    /// <param name="mode">Measurement mode</param>
    /// <param name="width">Optional width</param>
    /// <param name="height">Optional height</param>
    /// <returns>The Skia Renderer</returns>
    protected ISkiaRenderer CreateSkiaRenderer(
        SkiaTheme theme,
        MeasurementMode mode,
        int width,
        int height,
        BackgroundImage background = null)
    {
        SkiaRenderer renderer;
        switch (mode)
        {
            // Modes not listed below fall back to the shape renderer without the background image.
            // Only the drawing modes pass background.
            default:
                renderer = new OpenCloseShapeRenderer(theme);
                break;

            case MeasurementMode.Draw2D:
            case MeasurementMode.Draw3D:
            case MeasurementMode.Trace:
            case MeasurementMode.MultiPath:
                renderer = new OpenCloseShapeRenderer(theme, background);
                break;

            case MeasurementMode.HorizontalLevel:
            case MeasurementMode.HorizontalLevelAndDistance:
            case MeasurementMode.VerticalLevel:
            case MeasurementMode.VerticalLevelAndDistance:
            case MeasurementMode.DigitalLevel:
            case MeasurementMode.Gradient:
            case MeasurementMode.GradientAndDistance:
            case MeasurementMode.RiseAndRun:
                renderer = new GradientRenderer(theme);
                break;

            case MeasurementMode.AngleBetweenLines:
            case MeasurementMode.AngleBetweenSurfaces:
                renderer = new AngleRenderer(theme);
                break;

            case MeasurementMode.Object:
            case MeasurementMode.Space:
            case MeasurementMode.HeightDifference:
            case MeasurementMode.Thickness:
                renderer = new DistanceRenderer(theme);
                break;

            case MeasurementMode.Target:
                renderer = new TargetRenderer(theme);
                break;

            case MeasurementMode.Floorplan:
                renderer = new FloorPlanRenderer(theme);
                break;
        }

        // These flags are set on every renderer, whatever the mode.
        renderer.MeasurementInProgress = true;
        renderer.IsExporting = true;

        // Width and height are used exactly as given, with no lower bound applied.
        renderer.ImageInfo = new SkiaSharp.SKImageInfo(width, height);

        return renderer;
    }


    /// <summary>
    /// Generate the Bravodex file contents for the specified measurements
    /// </summary>
    /// <param name="result">Measurement result</param>
    /// <param name="title">Title of measurement (example: x toilets demo 10/02/2022</param>
    /// <param name="backgroundInformation">Background image details if exists</param>
    /// <param name="viewInformation">Measurement view positional details and scale</param>
    /// <param name="volumeProjectionSelection">Measurement projection (plan, elevation, section) if exists</param>
    /// <returns>String containing the file contents</returns>
    protected string GenerateMFileJSON(
        MeasurementResult result,
        string title,
        BackgroundImage backgroundInformation = null,
        ViewInformation viewInformation = null,
        MeasurementModeOptionSettings.VolumeProjectionEnum? volumeProjectionSelection = null)
    {
        var allCSVresult = result.Result.Export(string.Empty);
        var bravodexFile = new BravodexMeasurementFile(
            title,
            result.Mode.ToBravodexMode(),
            allCSVresult,
            backgroundInformation,
            viewInformation,
            volumeProjectionSelection,
            result.TargetsStatus)
        {
            BaseLayer = new BravodexMeasurementFileLayer()
            {
                Name = result.Name,
                Visible = result.Visible,
                StickUsed = result.StickUsedInLayer,
                CutAndFillLevel = result.CutAndFillLevel,
                DepthLevel = result.DepthLevel,
                LayerColour = result.LayerColour
            }
        };

        // Sub-layers keep the order of result.Layers. Only sub-layers carry Anchor; the base layer
        // never sets it.
        foreach (var layer in result.Layers)
        {
            bravodexFile.SubLayers.Add(new BravodexMeasurementFileLayer()
            {
                Name = layer.Name,
                Visible = layer.Visible,
                StickUsed = layer.StickUsedInLayer,
                CutAndFillLevel = layer.CutAndFillLevel,
                DepthLevel = layer.DepthLevel,
                LayerColour = layer.LayerColour,
                Anchor = layer.Anchor
            });
        }

        return JsonConvert.SerializeObject(bravodexFile);
    }

    /// <summary>
    /// Generate a Bravodex file for export
    /// </summary>
    /// <param name="result">Mesurement result</param>
    /// <param name="title">Title of measurement (example: x toilets demo 10/02/2022</param>
    /// <param name="filename">File name</param>
    /// <param name="backgroundInformation">Background image details if exists</param>
    /// <param name="viewInformation">Measurement view positional details and scale</param>
    /// <param name="volumeProjectionSelection">Measurement projection (plan, elevation, section) if exists</param>
    /// <returns>Path to exported file</returns>
    protected string GenerateMFile(MeasurementResult result, string title, string filename, BackgroundImage backgroundInformation,
        ViewInformation viewInformation, MeasurementModeOptionSettings.VolumeProjectionEnum? volumeProjectionSelection)
    {
        string resJson = GenerateMFileJSON(result, title, backgroundInformation, viewInformation, volumeProjectionSelection);

        // This buffer is modified in place by SaveEncryptedDataForExport, so do not reuse it
        // afterwards.
        byte[] data = Encoding.UTF8.GetBytes(resJson);
        string outputFile = SaveEncryptedDataForExport(data, filename);
        return outputFile;
    }

    /// <summary>
    /// Save data to fileName as .m file using encryption
    /// </summary>
    /// <param name="data">Data to save to the file</param>
    /// <param name="filename">Filename to use</param>
    /// <returns>Path to file</returns>
    private string SaveEncryptedDataForExport(byte[] data, string filename)
    {
        string outputFile = Path.Combine(_fileSystem.ExportPath, filename);

        // Byte addition wraps: 0x41 becomes 0xC1 and 0xC3 becomes 0x43. Reading the file back
        // means skipping 16 bytes and subtracting 128 from each remaining byte.
        for (int i = 0; i < data.Length; i++)
            data[i] += 128;

        // Random.Next excludes its upper bound, so prefix bytes range from 129 to 254. The file is
        // always 16 bytes longer than the JSON.
        var rng = new Random();
        byte[] array = new byte[16];
        for (int i = 0; i < array.Length; i++)
            array[i] = (byte)rng.Next(129, 255);

        var sum = new List<byte>();
        sum.AddRange(array);
        sum.AddRange(data);

        // FileMode.Create overwrites any existing file with this name.
        using (FileStream fs = new FileStream(outputFile, FileMode.Create))
        {
            fs.Write(sum.ToArray(), 0, sum.Count);
        }

        return outputFile;
    }
}
