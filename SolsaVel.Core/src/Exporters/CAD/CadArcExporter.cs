/*
 * Exports a circle measurement as a single circle or arc entity in a 2D CAD file. ExportAsync
 * validates its input, then on a worker thread hands a BravodexCircleResult to
 * GenerateCAD_CircleArc. That method picks the export unit, builds a model, adds one entity made
 * by GenerateCAD_Circle or GenerateCAD_Arc, and saves it. The entity sits at the origin, with its
 * radius converted to the export unit. As in the other CAD exporters, worker errors are logged and
 * an empty output path becomes an ArgumentException.
 */
using WW.Cad.Base;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using SytaRia.Model.Outputs;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using WW.Math;

namespace SolsaVel.Core.Exporters.CAD
{
    public class CadArcExporter : BaseCadExporter
    {
        protected override bool Is2D { get => true; }

        public CadArcExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem, dateTimeService)
        {
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var measurement = settings.Measurement;
            var format = settings.Format;
            var measurementName = settings.MeasurementName;
            if (measurement.Result.Points.Count < 1) throw new ArgumentException("measurement must have one or more points");
            // The format is accepted only when the Arc flag is set and the base class's
            // CadFormatInvalid check passes.
            if (!format.HasFlag(ExportFormat.Arc) || CadFormatInvalid(format)) throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");

            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();

            var outputFile = string.Empty;

            var names = GenerateFileName(measurementName);

            await Task.Run(() =>
            {
                try
                {
                    try
                    {
                        // Only a BravodexCircleResult produces output. Any other result type
                        // leaves outputFile empty, and the export ends in the ArgumentException
                        // below.
                        if (measurement.SpecificResult is BravaFen.BravodexCircleResult circle)
                            outputFile = GenerateCAD_CircleArc(names.fileName, circle, measurement.Mode == MeasurementMode.Circle);
                    }
                    catch (DxfException dx)
                    {
                        Logging.Logger.Singleton.Error(nameof(CadArcExporter), $"CAD Exception thrown for {format} - {dx.Message}");
                        Logging.Logger.Singleton.LogSilentException(dx);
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

                                Logging.Logger.Singleton.Error(nameof(CadArcExporter), errorDetails.ToString());
                            }
                        }
                        catch { }
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Singleton.Error(nameof(CadArcExporter), $"Failed exporting {format} - {ex.Message}");
                        Logging.Logger.Singleton.LogSilentException(ex);
                    }
                }
                finally
                {
                    // This is set in every outcome, so the await below always completes.
                    completionSource.SetResult(true);
                }
            });

            await completionSource.Task;

            if (string.IsNullOrEmpty(outputFile))
                throw new ArgumentException("Output file for " + measurementName + " is null or empty");
             
            var exportResult = CreateExportResult(measurement, names.fileNameTrunc, outputFile);

            return exportResult;
        }

        /// <summary>
        /// A full circle is drawn when the measurement mode is Circle; any other mode yields an
        /// arc. The returned path comes from SaveCadFileForExport.
        /// </summary>
        private string GenerateCAD_CircleArc(string filename, BravaFen.BravodexCircleResult circleResult, bool fullCircle)
        {
            // This uses the unit chosen for export. If that id matches no unit, the first listed
            // linear unit is used, and with no units at all the value is null.
            var unitLinear = ZalleVik.Units.FindLinearWithID(Settings.MeasuringUnitsSettings.ExportId) ?? ZalleVik.Units.ListLinearUnits.FirstOrDefault();

            // The model is built with a null measurement; its only entity is the one added below.
            var cad = GenerateCadModel(unitLinear, null, false);

            var arcOrCircle = fullCircle ? GenerateCAD_Circle(unitLinear, circleResult) : GenerateCAD_Arc(unitLinear, circleResult);

            cad.Entities.Add(arcOrCircle);

            return SaveCadFileForExport(cad, filename);
        }

        private DxfEntity GenerateCAD_Arc(ZalleVik.UnitLinear unitLinear, BravaFen.BravodexCircleResult circle)
        {
            // A positive sweep keeps start and finish as given, while a zero or negative sweep
            // swaps them. DXF arcs run counterclockwise from the start angle to the end angle.
            // Example: start 120, finish 30 and sweep -90 give start 30 and end 120, the same span
            // traced in the positive direction.
            var startAngle = circle.ArcAngleSweep > 0 ? circle.ArcAngleStart : circle.ArcAngleFinish;
            var endAngle = circle.ArcAngleSweep > 0 ? circle.ArcAngleFinish : circle.ArcAngleStart;

            // The angles are in degrees and are multiplied by π/180 here: 30° becomes about 0.5236
            // rad and 120° about 2.0944 rad. The radius goes through the export unit's
            // ConvertDouble.
            var arc = new DxfArc(new Point3D(0, 0, 0), unitLinear.ConvertDouble(circle.Radius), startAngle * (System.Math.PI / 180), endAngle * (System.Math.PI / 180));

            arc.Color = DefaultColor;
            arc.LineWeight = LineWeight;

            return arc;
        }

        private DxfEntity GenerateCAD_Circle(ZalleVik.UnitLinear unitLinear, BravaFen.BravodexCircleResult circle)
        {
            // The radius is converted to the export unit, and the circle is centred at the origin,
            // as the arc is.
            var r = unitLinear.ConvertDouble(circle.Radius);

            var dxfCircle = new DxfCircle(new Point3D(0, 0, 0), r);

            dxfCircle.Color = DefaultColor;
            dxfCircle.LineWeight = LineWeight;

            return dxfCircle;
        }


    }
}
