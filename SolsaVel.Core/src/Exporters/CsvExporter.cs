/*
 * Turns a measurement result into a CSV file of point rows in the export folder, or into the same
 * text without writing a file. ExportAsync checks the request, takes a unique file name from the
 * base class, builds and saves the text on a worker thread, then wraps the saved path in an export
 * result. The raw builder writes an optional header line, then each visible layer in turn, base
 * layer first; the per-layer step chooses which points of each path become rows, and the row
 * builder formats them. Header and rows are built from the same ConfigureCSVSettings flags in the
 * same column order, each reading the flags when it runs.
 */
using SolsaVel.Core.Converters;
using SolsaVel.Core.Converters.Models;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using BravaFen;
using BravodexServices = SolsaVel.Core.Services;
using ExportResult = SolsaVel.Core.Services.ExportResult;
using ZalleVik;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SolsaVel.Core.Exporters;

/// <summary>
/// Implements CSV exporting
/// </summary>
public class CsvExporter : BaseExporter
{
    /// <summary>
    /// Represents the mime type of the exported file
    /// </summary>
    public override string MimeType => "text/plain";

    /// <summary>
    /// Represents the file extension of the exported file
    /// </summary>
    public override string FileExtension => ".csv";

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="fileSystem">File system service reference</param>
    public CsvExporter(IFileSystem fileSystem) : base(fileSystem)
    {
    }

    /// <summary>
    /// Exports the given measurement to a file
    /// </summary>
    /// <param name="settings">Export settings (measurement, format and name)</param>
    /// <returns>Task for awaiting the operation</returns>
    public async override Task<ExportResult> ExportAsync(ExportSettings settings)
    {
        var measurement = settings.Measurement;
        var format = settings.Format;
        var measurementName = settings.MeasurementName;

        // A measurement with no points is rejected before any file name is reserved or file
        // written.
        if (measurement.Result.Points.Count < 1)
            throw new ArgumentException("measurement must have one or more points");

        // HasFlag accepts any combined format value that includes CSV, not only CSV on its own.
        if (!format.HasFlag(ExportFormat.CSV))
            throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");

        // This source is completed in the worker's finally block, so the await below always
        // resumes once the worker ends, whether or not generation threw.
        var completionSource = new TaskCompletionSource<bool>();


        // Stays empty if generation throws, because the inner catch swallows the exception; the
        // check after the await turns that into an ArgumentException.
        string outputFile = string.Empty;

        (string fileName, string measurementDisplayName, string measurementName_noext) = GenerateFileName(measurementName);

        // Generation and the file write run off the calling thread; outputFile is captured by the
        // lambda and read only after the completion source is set.
        await Task.Run(() =>
        {
            try
            {
                try
                {
                    outputFile = GenerateEnhancedCSV(measurement, measurement.Result.ProjectionMode, fileName);
                }
                catch (Exception ex)
                {
                    // Only logged here; the caller sees the failure as the empty-output
                    // ArgumentException below.
                    Logger.Singleton.Error(nameof(CsvExporter), $"Failed exporting {format} - {ex.Message}");
                    Logger.Singleton.LogSilentException(ex);
                }
            }
            finally
            {
                completionSource.SetResult(true);
            }
        });

        await completionSource.Task;

        // A result with exactly one point passes the earlier check, but the raw generator returns
        // an empty string for fewer than two points, so a file is still written and its path is
        // non-empty here.
        if (string.IsNullOrEmpty(outputFile))
            throw new ArgumentException("Output file for " + measurementName + " is null or empty");

        // The title is the cleaned, possibly truncated name from GenerateFileName, or its default
        // when the name was empty or cleaned down to nothing; CreateExportResult may add the
        // converter's summary to it.
        var exportResult = CreateExportResult(measurement, measurementName_noext, outputFile);

        return exportResult;
    }

    /// <summary>
    /// Returns measurement output data in a CSV compatible format with no file export
    /// </summary>
    /// <param name="measurement">Measurement result</param>
    /// <returns>Raw measurement output data in CSV format</returns>
    public string GetEnhancedCSVRawData(MeasurementResult measurement)
    {
        // When the measurement or its Result is null, plan view is passed only to satisfy the
        // signature; the raw generator then returns an empty string.
        return GenerateEnhancedCSV_Raw(measurement, measurement?.Result?.ProjectionMode ?? ProjectionModeEnum.PlanView);
    }

    /// <summary>
    /// Saves the raw text under the export folder and returns the full path; this path is written
    /// even when the text is empty.
    /// </summary>
    private string GenerateEnhancedCSV(MeasurementResult result, ProjectionModeEnum projMode, string filename) => SaveFileForExport(GenerateEnhancedCSV_Raw(result, projMode), filename);

    private string GenerateEnhancedCSV_Raw(MeasurementResult result, ProjectionModeEnum projMode)
    {
        // Fewer than two points yields no output at all, not even the header line.
        if (result == null || result.Result == null || result.Result.Points == null || result.Result.Points.Count < 2)
            return string.Empty;

        // Linear and area units share the export unit id; each falls back to the first listed unit
        // when the id has no match, while angles always use one-decimal degrees.
        int activeUnitId = MeasuringUnitsSettings.ExportId;

        var unitLinear = Units.FindLinearWithID(activeUnitId) ?? Units.ListLinearUnits.FirstOrDefault();
        var unitAngle = Units.FindDegreesOneDecimal();
        var unitArea = Units.FindAreaWithID(activeUnitId) ?? Units.ListAreaUnits.FirstOrDefault();

        StringBuilder stringBuilder = new();

        string hdrLine = string.Empty;
        // The three header helpers each check this flag again, so calling them alone adds nothing
        // when headings are off. Every header field ends with a comma.
        if (ConfigureCSVSettings.IncludeColumnHeading)
        {
            // Add start of headings
            GenerateEnhancedCSVAddStart(ref hdrLine, unitLinear);

            // Include angle column headings if required
            if (ConfigureCSVSettings.ShowInternalData) GenerateEnhancedCSVAddRotation(ref hdrLine, unitAngle);

            // Add end of heading items
            GenerateEnhancedCSVAddEnd(ref hdrLine, unitArea);

            // Append the heading line
            stringBuilder.AppendLine(hdrLine);
        }

        // Reused for the base layer and then each sub-layer, being reassigned before every call.
        string layerName = string.Empty;

        // Layers...
        if (result.Visible)
        {
            // Base Layer...
            layerName = (string.IsNullOrEmpty(result.Name) ? Localisation.Measurement_Layer_Base_Layer_Name_Default : result.Name);

            // The base layer is passed as index 0, which the row builder prints as layer "1".
            GenerateEnhancedCSV_Layer(result, stringBuilder, 0, layerName, projMode, unitLinear, unitAngle, unitArea);
        }

        // Sub Layers...
        if (result?.Layers?.Count > 0)
        {
            // Hidden sub-layers are skipped but keep their index, so with sub-layer 1 hidden,
            // sub-layer 2 is still printed as layer "3" and the numbering has a gap.
            for (int i = 0; i < result.Layers.Count; i++)
            {
                var layer = result.Layers[i];
                if (!layer.Visible)
                    continue;

                // The default name is formatted with the 1-based sub-layer number, matching the
                // index passed below.
                layerName = (string.IsNullOrEmpty(layer.Name) ? string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, i + 1) : layer.Name);

                GenerateEnhancedCSV_Layer(layer, stringBuilder, i + 1, layerName, projMode, unitLinear, unitAngle, unitArea);
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Writes the leading columns in the same order as the row builder: the optional layer, path
    /// and point numbers, then X, Y and Z, each labelled with the linear unit's display text.
    /// </summary>
    private void GenerateEnhancedCSVAddStart(ref string hdrLine, UnitLinear unitLinear)
    {
        if (!ConfigureCSVSettings.IncludeColumnHeading)
            return;

        // Groupings
        if (ConfigureCSVSettings.IncludeLayerNum)
            hdrLine += "\"Layer\",";
        if (ConfigureCSVSettings.IncludePathNum)
            hdrLine += "\"Path\",";
        if (ConfigureCSVSettings.IncludePointNum)
            hdrLine += "\"Point\",";
        hdrLine += "\"X:" + unitLinear.Display + "\",";
        hdrLine += "\"Y:" + unitLinear.Display + "\",";
        hdrLine += "\"Z:" + unitLinear.Display + "\",";
    }

    /// <summary>
    /// Adds ten columns that the row builder fills only when ShowInternalData is on, which is also
    /// the only case in which the caller invokes this.
    /// </summary>
    private void GenerateEnhancedCSVAddRotation(ref string hdrLine, UnitAngle unitAngle)
    {
        if (!ConfigureCSVSettings.IncludeColumnHeading)
            return;

        hdrLine += "\"Yaw:" + unitAngle.Display + "\",";
        hdrLine += "\"Pitch:" + unitAngle.Display + "\",";
        hdrLine += "\"Roll:" + unitAngle.Display + "\",";
        hdrLine += "\"Normal-X\",";
        hdrLine += "\"Normal-Y\",";
        hdrLine += "\"Normal-Z\",";
        hdrLine += "\"Quat-W\",";
        hdrLine += "\"Quat-X\",";
        hdrLine += "\"Quat-Y\",";
        hdrLine += "\"Quat-Z\",";
    }

    /// <summary>
    /// Trailing label and type columns, then area; the order must match the tail of the row
    /// builder.
    /// </summary>
    private void GenerateEnhancedCSVAddEnd(ref string hdrLine, UnitArea unitArea)
    {
        if (!ConfigureCSVSettings.IncludeColumnHeading)
            return;

        if (ConfigureCSVSettings.IncludeLayerName)
            hdrLine += "\"Layer-Name\",";
        if (ConfigureCSVSettings.IncludePathName)
            hdrLine += "\"Path-Name\",";
        if (ConfigureCSVSettings.IncludePathType)
            hdrLine += "\"Path-Type\",";
        if (ConfigureCSVSettings.IncludePointLabel)
            hdrLine += "\"Point-Name\",";
        if (ConfigureCSVSettings.IncludePointType)
            hdrLine += "\"Point-Type\",";
        if (ConfigureCSVSettings.IncludeArea)
            hdrLine += "\"Area:" + unitArea.Display + "\",";
    }

    private void GenerateEnhancedCSV_Layer(MeasurementResultLayer result, StringBuilder stringBuilder, int layerIndex, string layerName, ProjectionModeEnum projMode, UnitLinear unitLinear, UnitAngle unitAngle, UnitArea unitArea)
    {
        // One converter is reused for every point of the layer; its result is cast to a
        // three-element array read as X, Y, Z.
        var converter2Doubles = new BravodexPointToDoubleArrayConverter();

        double? areaVal = null;

        // Only circle and polygon-area results carry an area; any other result leaves the area
        // column blank.
        switch (result.SpecificResult)
        {
            case BravodexCircleResult circleResult:
                areaVal = circleResult.Area;
                break;
            case BravodexPolygonAreaResult polygonResult:
                areaVal = polygonResult.Area;
                break;
            default:
                break;
        }

        string area = null;
        // The same converted area string is repeated on every row of the layer, across all its
        // paths.
        if (areaVal != null)
            area = unitArea.Convert((double)areaVal, false, !ConfigureCSVSettings.UseLocalFormat);

        var rslt = result.Result;

        // The point counter restarts at zero for each path, so point numbers are per path, not per
        // layer.
        for (int i = 0; i < rslt.Paths.Count; i++)
        {
            var p = rslt.Paths[i];

            int numPoints = 0;

            switch (p.PathType)
            {
                case BravodexPath.BravodexPathType.Dot2Dot:
                case BravodexPath.BravodexPathType.Trace:
                case BravodexPath.BravodexPathType.SmoothTrace:
                case BravodexPath.BravodexPathType.PointsPath:
                    // Coordinates are converted for every point, but a row is written only for
                    // default points, plus flight points when the path is a trace or smooth trace.
                    foreach (BravodexPoint pt in p.m_Points)
                    {
                        double[] xyz = converter2Doubles.Convert(pt, null, projMode, null) as double[];

                        if (pt.IsDefaultPoint() || (pt.IsFlightPoint() && (p.PathType == BravodexPath.BravodexPathType.Trace || p.PathType == BravodexPath.BravodexPathType.SmoothTrace)))
                            stringBuilder.AppendLine(PrepEnhancedCSVString(layerIndex, layerName, i, p.PathType, p.UserTag, numPoints++, pt, xyz, area, unitLinear, unitAngle, unitArea));
                    }
                    break;

                case BravodexPath.BravodexPathType.Wall:
                    // Wall paths merge pause points and wall points into one list.
                    var ptsTmp = new List<BravodexPoint>();
                    foreach (var pt in p.m_PointsPause)
                        ptsTmp.Add(pt);
                    foreach (var pt in p.WallPoints)
                        ptsTmp.Add(pt);

                    // Sort the points by their timestamp to keep things chronological...
                    ptsTmp = ptsTmp.OrderBy(x => x.Timestamp).ToList();

                    // Every merged wall point becomes a row, with no point-type filter.
                    foreach (BravodexPoint pt in ptsTmp)
                    {
                        double[] xyz = converter2Doubles.Convert(pt, null, projMode, null) as double[];
                        stringBuilder.AppendLine(PrepEnhancedCSVString(layerIndex, layerName, i, p.PathType, p.UserTag, numPoints++, pt, xyz, area, unitLinear, unitAngle, unitArea));
                    }
                    break;

                // Only the end points are exported, always as two rows, whatever lies between
                // them.
                case BravodexPath.BravodexPathType.StraightLine:
                case BravodexPath.BravodexPathType.LastLeg:
                    stringBuilder.AppendLine(PrepEnhancedCSVString(layerIndex, layerName, i, p.PathType, p.UserTag, numPoints++, p.FirstPoint, converter2Doubles.Convert(p.FirstPoint, null, projMode, null) as double[], area, unitLinear, unitAngle, unitArea));
                    stringBuilder.AppendLine(PrepEnhancedCSVString(layerIndex, layerName, i, p.PathType, p.UserTag, numPoints++, p.LastPoint, converter2Doubles.Convert(p.LastPoint, null, projMode, null) as double[], area, unitLinear, unitAngle, unitArea));
                    break;

                case BravodexPath.BravodexPathType.Arc:
                case BravodexPath.BravodexPathType.Circle:
                    // Arc points come first, then the centre as an extra row when present, so the
                    // centre gets the highest point number.
                    foreach (BravodexPoint pt in p.ArcResult.ArcPoints)
                    {
                        double[] xyz = converter2Doubles.Convert(pt, null, projMode, null) as double[];
                        stringBuilder.AppendLine(PrepEnhancedCSVString(layerIndex, layerName, i, p.PathType, p.UserTag, numPoints++, pt, xyz, area, unitLinear, unitAngle, unitArea));
                    }

                    if (p.ArcResult.CentrePoint != null)
                        stringBuilder.AppendLine(PrepEnhancedCSVString(layerIndex, layerName, i, p.PathType, p.UserTag, numPoints++, p.ArcResult.CentrePoint, converter2Doubles.Convert(p.ArcResult.CentrePoint, null, projMode, null) as double[], area, unitLinear, unitAngle, unitArea));
                    break;

                case BravodexPath.BravodexPathType.Null:
                    // Null-type paths are skipped unless ignore points are requested, and even
                    // then only default points are written. Path types not listed in this switch
                    // produce no rows.
                    if (ConfigureCSVSettings.IncludeIgnorePoints)
                    {
                        foreach (BravodexPoint pt in p.m_Points)
                        {
                            double[] xyz = converter2Doubles.Convert(pt, null, projMode, null) as double[];

                            if (pt.IsDefaultPoint())
                                stringBuilder.AppendLine(PrepEnhancedCSVString(layerIndex, layerName, i, p.PathType, p.UserTag, numPoints++, pt, xyz, area, unitLinear, unitAngle, unitArea));
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Builds one data row; every value is wrapped in double quotes and followed by a comma, except
    /// the area column, which ends the row when included.
    /// </summary>
    private string PrepEnhancedCSVString(int layerIndex, string layerName, int pathIndex, BravodexPath.BravodexPathType pathType, string pathUserTag, int pointIndex, BravodexPoint pt, double[] xyz, string area, UnitLinear unitLinear, UnitAngle unitAngle, UnitArea unitArea)
    {
        // Override the format to US English if preferences aren't set to local
        bool useLocal = !ConfigureCSVSettings.UseLocalFormat;

        // Column values are gathered up front so the switch below can override only the path type.
        var layerNameVal = layerName;
        string pathTypeVal;
        var pointTypeVal = pt.BravodexPointType.ToString();
        var pathUserTagVal = pathUserTag;
        var pointUserTagVal = pt.UserTag;

        switch (pathType)
        {
            // Last-leg paths are reported as straight lines, so the CSV never shows a last-leg
            // type.
            case BravodexPath.BravodexPathType.LastLeg:
                pathTypeVal = BravodexPath.BravodexPathType.StraightLine.ToString();
                break;

            case BravodexPath.BravodexPathType.Trace:
            case BravodexPath.BravodexPathType.SmoothTrace:
                // Both trace kinds are labelled by the global smooth-curve setting rather than by
                // the path's own type.
                pathTypeVal = MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve ? BravodexPath.BravodexPathType.SmoothTrace.ToString() : BravodexPath.BravodexPathType.Trace.ToString();
                break;

            default:
                pathTypeVal = pathType.ToString();
                break;
        }

        // Numbering columns are printed 1-based: layer index 0, path index 1 and point index 2
        // become "1", "2" and "3".
        var preppedString = string.Empty;
        if (ConfigureCSVSettings.IncludeLayerNum)
            preppedString += $"\"{layerIndex + 1}\",";

        if (ConfigureCSVSettings.IncludePathNum)
            preppedString += $"\"{pathIndex + 1}\",";

        if (ConfigureCSVSettings.IncludePointNum)
            preppedString += $"\"{pointIndex + 1}\",";

        // The flag is passed in the same position as for the area conversion, so coordinates and
        // area follow one formatting choice.
        preppedString += "\"" + unitLinear.ConvertPlainText(xyz[0], false, useLocal) + "\",";
        preppedString += "\"" + unitLinear.ConvertPlainText(xyz[1], false, useLocal) + "\",";
        preppedString += "\"" + unitLinear.ConvertPlainText(xyz[2], false, useLocal) + "\",";

        if (ConfigureCSVSettings.ShowInternalData)
        {
            // Normal and quaternion values are formatted by culture alone, without unit
            // conversion.
            var marker = "{0}";

            // When the flag is true, meaning local formatting is off, the invariant culture is
            // chosen; otherwise the current culture is used.
            var customDecPlace = useLocal ? System.Globalization.CultureInfo.InvariantCulture : System.Globalization.CultureInfo.CurrentCulture;

            // A missing normal leaves all three normal columns empty instead of skipping them,
            // keeping later columns in place.
            string normalXTxt = pt.Normal != null ? string.Format(customDecPlace, marker, pt.Normal[0]) : string.Empty;
            string normalYTxt = pt.Normal != null ? string.Format(customDecPlace, marker, pt.Normal[1]) : string.Empty;
            string normalZTxt = pt.Normal != null ? string.Format(customDecPlace, marker, pt.Normal[2]) : string.Empty;

            // Quaternion element 0 is written first, under the Quat-W heading, followed by
            // elements 1 to 3 as X, Y and Z.
            string quatWtxt = pt.Quat != null ? string.Format(customDecPlace, marker, pt.Quat[0]) : string.Empty;
            string quatXtxt = pt.Quat != null ? string.Format(customDecPlace, marker, pt.Quat[1]) : string.Empty;
            string quatYtxt = pt.Quat != null ? string.Format(customDecPlace, marker, pt.Quat[2]) : string.Empty;
            string quatZtxt = pt.Quat != null ? string.Format(customDecPlace, marker, pt.Quat[3]) : string.Empty;

            // Yaw, pitch and roll are read from YprDeg in that order and converted with the fixed
            // one-decimal degree unit.
            preppedString += "\"" + unitAngle.ConvertPlainText(pt.YprDeg[0], false, useLocal) + "\",";
            preppedString += "\"" + unitAngle.ConvertPlainText(pt.YprDeg[1], false, useLocal) + "\",";
            preppedString += "\"" + unitAngle.ConvertPlainText(pt.YprDeg[2], false, useLocal) + "\",";
            preppedString += "\"" + normalXTxt + "\",";
            preppedString += "\"" + normalYTxt + "\",";
            preppedString += "\"" + normalZTxt + "\",";
            preppedString += "\"" + quatWtxt + "\",";
            preppedString += "\"" + quatXtxt + "\",";
            preppedString += "\"" + quatYtxt + "\",";
            preppedString += "\"" + quatZtxt + "\",";
        }

        // These optional columns follow the same order as the header's tail, so the columns line
        // up only while the same flags are on in both.
        if (ConfigureCSVSettings.IncludeLayerName)
            preppedString += "\"" + layerNameVal + "\",";
        if (ConfigureCSVSettings.IncludePathName)
            preppedString += "\"" + pathUserTagVal + "\",";
        if (ConfigureCSVSettings.IncludePathType)
            preppedString += "\"" + pathTypeVal + "\",";
        if (ConfigureCSVSettings.IncludePointLabel)
            preppedString += "\"" + pointUserTagVal + "\",";
        if (ConfigureCSVSettings.IncludePointType)
            preppedString += "\"" + pointTypeVal + "\",";
        if (ConfigureCSVSettings.IncludeArea)
            preppedString += "\"" + area + "\"";

        return preppedString;
    }

    private string SaveFileForExport(string data, string filename)
    {
        // The name from GenerateFileName was checked against this folder, so the write below
        // normally creates a new file.
        string outputFile = Path.Combine(_fileSystem.ExportPath, filename);
        // The string-path StreamWriter constructor writes UTF-8 and replaces any file already at
        // that path; the using block closes it before the path is returned.
        using (StreamWriter outputFileWriter = new StreamWriter(outputFile))
            outputFileWriter.Write(data);

        return outputFile;
    }
}
