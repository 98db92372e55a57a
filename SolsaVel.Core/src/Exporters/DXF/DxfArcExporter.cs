/*
 * Exports a circle measurement as a 2D DXF holding a single circle or arc centred on the origin,
 * with the radius converted into the configured export unit. ExportAsync checks the point count
 * and format flags, then builds and saves the file on a worker thread. It turns an empty output
 * path into an ArgumentException. Circle mode produces a full DxfCircle, and any other mode
 * produces a DxfArc whose angles are ordered by sweep direction. Generation errors are logged
 * instead of thrown, so the caller only sees them as that empty-path exception.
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
    public class DxfArcExporter : BaseDxfExporter
    {
        protected override bool Is2D { get => true; }

        public DxfArcExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem, dateTimeService)
        {
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var (measurement, format, measurementName) = settings;

            if (measurement.Result.Points.Count < 1)
            {
                throw new ArgumentException("measurement must have one or more points");
            }

            // HasFlag with the combined value needs both the DXF_OLD and Arc bits set, so DXF_OLD
            // on its own is rejected.
            if (!format.HasFlag(ExportFormat.DXF_OLD | ExportFormat.Arc))
            {
                throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");
            }

            // The source is completed in finally, so the later await returns whether generation
            // succeeded, failed, or produced nothing.
            var completionSource = new TaskCompletionSource<bool>();
            var outputFile = string.Empty;
            var (file, fileNameNoExtension, fileNameWithExtension) = GenerateFileName(measurementName);

            await Task.Run(() =>
            {
                try
                {
                    // Any other SpecificResult type leaves outputFile empty, which ends in the
                    // ArgumentException after the await.
                    if (measurement.SpecificResult is BravaFen.BravodexCircleResult circleResult)
                    {
                        outputFile = GenerateDXF_CircleArc(file, circleResult, measurement.Mode == MeasurementMode.Circle);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger.Singleton.Error(nameof(DxfArcExporter), $"Failed exporting {format} - {ex.Message}");
                    Logging.Logger.Singleton.LogSilentException(ex);
                }
                finally
                {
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

        private string GenerateDXF_CircleArc(string filename, BravaFen.BravodexCircleResult circleResult, bool fullCircle)
        {
            // When no linear unit matches the configured export id, the first listed linear unit
            // is used instead.
            var unitLinear = ZalleVik.Units.FindLinearWithID(Settings.MeasuringUnitsSettings.ExportId) ?? ZalleVik.Units.ListLinearUnits.FirstOrDefault();
            var dxfFile = GenerateDxfFile(unitLinear, null, false);
            DxfEntity circleEntity = fullCircle ? GenerateDXF_Circle(unitLinear, circleResult) : GenerateDXF_Arc(unitLinear, circleResult);
            dxfFile.Entities.Add(circleEntity);
            return SaveDxfFileForExport(dxfFile, filename);
        }

        private DxfEntity GenerateDXF_Arc(ZalleVik.UnitLinear unitLinear, BravaFen.BravodexCircleResult circle)
        {
            //360d - 180d like this instead of 180d - 360d as expected
            //this fixes the problem with P3P arcs clockwise vs counterclockwise when opened in AutoCAD
            var startAngle = circle.ArcAngleSweep > 0 ? circle.ArcAngleStart : circle.ArcAngleFinish;
            // With a negative sweep, start and finish are swapped. For example, start 30, finish
            // 300 and sweep -90 give an arc from 300 to 30, which covers the same 90 degrees when
            // drawn counterclockwise.
            var finishAngle = circle.ArcAngleSweep > 0 ? circle.ArcAngleFinish : circle.ArcAngleStart;

            // Only the radius goes through the unit conversion. The angles and the origin centre
            // are written unchanged.
            var arc = new DxfArc(new IxMilia.Dxf.DxfPoint(0, 0, 0), unitLinear.ConvertDouble(circle.Radius), startAngle, finishAngle)
            {
                Color24Bit = DefaultColor,
            };

            return arc;
        }

        private DxfEntity GenerateDXF_Circle(ZalleVik.UnitLinear unitLinear, BravaFen.BravodexCircleResult circle)
        {
            // The circle uses the same origin centre and converted radius as the arc and ignores
            // the arc angles.
            var radius = unitLinear.ConvertDouble(circle.Radius);
            var dxfCircle = new DxfCircle(new IxMilia.Dxf.DxfPoint(0, 0, 0), radius)
            {
                Color24Bit = DefaultColor,
            };

            return dxfCircle;
        }
    }
}
