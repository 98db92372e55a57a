/*
 * Exports a point-to-point measurement as a DXF with one line from the start point to the finish
 * point, plus a point entity at each end, all on one layer named after the measurement. The
 * constructor fixes whether this instance writes raw XYZ coordinates or projected ones.
 * ExportAsync validates the measurement and format, runs GenerateDXF on a worker thread, logs any
 * failure, and reports an empty output path as an ArgumentException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxMilia.Dxf.Entities;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SytaRia;

namespace SolsaVel.Core.Exporters.DXF
{
    public class DxfP2PExporter : BaseDxfExporter
    {
        protected override bool Is2D { get; }

        /// <summary>
        /// is3D decides 2D versus 3D output for every export made by this instance.
        /// </summary>
        public DxfP2PExporter(IFileSystem fileSystem, IDateTimeService dateTimeService, bool is3D) : base(fileSystem, dateTimeService)
        {
            Is2D = !is3D;
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var (measurement, format, measurementName) = settings;

            // Fewer than two points is rejected here. GenerateDXF repeats the check and returns an
            // empty path instead.
            if (measurement.Result.Points.Count < 2)
            {
                throw new ArgumentException("measurement must have at least 2 points");
            }

            // The format needs both DXF_OLD and P2P, and at least one of _2D or _3D. The chosen
            // dimension flag does not affect the output, which follows Is2D from the constructor.
            if (!format.HasFlag(ExportFormat.DXF_OLD | ExportFormat.P2P) || (!format.HasFlag(ExportFormat._2D) && !format.HasFlag(ExportFormat._3D)))
            {
                throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");
            }

            var completionSource = new TaskCompletionSource<bool>();
            var outputFile = string.Empty;
            var (file, fileNameNoExtension, fileNameWithExtension) = GenerateFileName(measurementName);

            await Task.Run(() =>
            {
                // A Free3D projection is switched to PlanView on the shared measurement during
                // generation and set back in finally, also when GenerateDXF throws. Other modes
                // are left untouched.
                var oldProjectionMode = measurement.Result.ProjectionMode;
                try
                {
                    if (oldProjectionMode == BravaFen.ProjectionModeEnum.Free3D)
                    {
                        measurement.Result.ProjectionMode = BravaFen.ProjectionModeEnum.PlanView;
                    }

                    // GenerateDXF overrides the base method and receives the constructor's
                    // dimension choice as flag3D.
                    outputFile = GenerateDXF(measurement, !Is2D, file);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Singleton.Error(nameof(DxfP2PExporter), $"Failed exporting {format} - {ex.Message}");
                    Logging.Logger.Singleton.LogSilentException(ex);
                }
                finally
                {
                    if (oldProjectionMode == BravaFen.ProjectionModeEnum.Free3D)
                    {
                        measurement.Result.ProjectionMode = BravaFen.ProjectionModeEnum.Free3D;
                    }

                    completionSource.SetResult(true);
                }
            });

            await completionSource.Task;

            if (string.IsNullOrEmpty(outputFile))
            {
                throw new ArgumentException($"Output file for {measurementName} is null or empty");
            }

            var exportResult = CreateExportResult(measurement, fileNameWithExtension, outputFile);
            return exportResult;
        }

        protected override string GenerateDXF(MeasurementResult result, bool flag3D, string filename)
        {
            if (result?.Result == null || result.Result.Points == null || result.Result.Points.Count < 2)
            {
                return string.Empty;
            }

            var unitLinear = ZalleVik.Units.FindLinearWithID(Settings.MeasuringUnitsSettings.ExportId) ?? ZalleVik.Units.ListLinearUnits.FirstOrDefault();
            // flag3D is passed on so the file header matches the chosen dimension.
            var dxfFile = GenerateDxfFile(unitLinear, result.Result, flag3D);

            var layerName = (string.IsNullOrEmpty(result.Name) ? Strings.Localisation.Measurement_Layer_Base_Layer_Name_Default : result.Name).SanitiseLayerName();
            var layer = dxfFile.EnsureLayerExists(layerName, LineWeight);

            var start = result.Result.StartPoint;
            var finish = result.Result.FinishPoint;
            // 3D output uses raw XYZ for both ends, and 2D output uses ProjXYZ.
            var startPoint = flag3D ? start.XYZ : start.ProjXYZ;
            var finishPoint = flag3D ? finish.XYZ : finish.ProjXYZ;

            var line = new DxfLine(GenerateDXF_Point(unitLinear, startPoint), GenerateDXF_Point(unitLinear, finishPoint))
            {
                Color24Bit = DefaultColor,
                Layer = layer.Name,
                LineweightEnumValue = -2,
            };
            dxfFile.Entities.Add(line);

            // The end points take their 3D flag from Is2D rather than from flag3D. ExportAsync
            // passes !Is2D as flag3D, so on that path the two always agree.
            GenerateCADPoint(layerName, null, dxfFile, unitLinear, start, !Is2D, DefaultColor);
            GenerateCADPoint(layerName, null, dxfFile, unitLinear, finish, !Is2D, DefaultColor);

            return SaveDxfFileForExport(dxfFile, filename);
        }
    }
}
