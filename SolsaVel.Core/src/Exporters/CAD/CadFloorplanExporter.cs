/*
 * Exports the floor plan in the export settings as a CAD file. ExportAsync checks that a floor
 * plan is present, then builds a model in the export unit on a worker thread. It passes that
 * model, with the floor plan and the measurement's floor plan information, to each generator in
 * FeatureGenerators in turn, then saves the file. Line weights are overridden to zero for this
 * exporter. Failures are logged and reach the caller as an ArgumentException about an empty output
 * file.
 */
using WW.Cad.Base;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using SolsaVel.Core.Exporters.CAD.Floorplan;
using SolsaVel.Core.Extensions;
using SytaRia.Model.Outputs;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using System;
using System.Linq;
using System.Threading.Tasks;
using WW.Math;

namespace SolsaVel.Core.Exporters.CAD
{
    public class CadFloorplanExporter : BaseCadExporter
    {
        /// <summary>
        /// Each generator adds its part to the same model, and they run in this order, from room
        /// outlines to room labels.
        /// </summary>
        private readonly IFloorDetailCadGenerator[] FeatureGenerators = new IFloorDetailCadGenerator[]
        {
            new RoomOutlineCadGenerator(),
            new WallCadGenerator(),
            new DoorCadGenerator(),
            new WindowCadGenerator(),
            new StairsCadGenerator(),
            new RoomLabelCadGenerator(),
        };

        public CadFloorplanExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem, dateTimeService)
        {
        }

        /// <summary>
        /// Both weights are 0 here, overriding the base class values.
        /// </summary>
        protected override short LineWeight => 0;
        protected override short LineWeight_Slim => 0;

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var measurement = settings.Measurement;
            var floorplan = settings.FloorPlan?.FloorPlan;
            // Only the floor plan is required; unlike the other CAD exporters, no point count is
            // checked. nameof yields just "FloorPlan" as the parameter name.
            if (floorplan == null)
                throw new ArgumentNullException(nameof(settings.FloorPlan.FloorPlan));

            var format = settings.Format;
            var measurementName = settings.MeasurementName;

            // The Floorplan flag must be set and the base class's CadFormatInvalid check must
            // pass.
            if (!format.HasFlag(ExportFormat.Floorplan) || CadFormatInvalid(format)) throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");

            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();

            var outputFile = string.Empty;

            var names = GenerateFileName(measurementName);

            await Task.Run(() =>
            {
                try
                {
                    try
                    {
                        // The unit is resolved inside the try, so a failed lookup is logged like
                        // any other error. If the export id matches no unit, the first listed
                        // linear unit is used.
                        var unitLinear = ZalleVik.Units.FindLinearWithID(Settings.MeasuringUnitsSettings.ExportId) ?? ZalleVik.Units.ListLinearUnits.FirstOrDefault(); 
                        // A null measurement throws here. The exception is caught below and ends
                        // as the empty-output ArgumentException.
                        var dxfModel = GenerateCadModel(unitLinear, measurement.Result, false);

                        foreach (var generator in FeatureGenerators)
                        {
                            generator.Build(floorplan, measurement.FloorplanInformation, dxfModel);
                        }

                        // The file is saved only after every generator has run, and an exception
                        // from any generator skips the save.
                        outputFile = SaveCadFileForExport(dxfModel, names.fileName);
                    }
                    catch (DxfException dx)
                    {
                        Logging.Logger.Singleton.Error(nameof(CadFloorplanExporter), $"CAD Exception thrown for {format} - {dx.Message}");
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

                                Logging.Logger.Singleton.Error(nameof(CadFloorplanExporter), errorDetails.ToString());
                            }
                        }
                        catch { }
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Singleton.Error(nameof(CadFloorplanExporter), $"Failed exporting {format} - {ex.Message}");
                        Logging.Logger.Singleton.LogSilentException(ex);
                    }
                }
                finally
                {
                    // This is set in every outcome, so the await below completes.
                    completionSource.SetResult(true);
                }
            });

            await completionSource.Task;


            if (string.IsNullOrEmpty(outputFile))
                throw new ArgumentException("Output file for " + measurementName + " is null or empty");

            var exportResult = CreateExportResult(measurement, names.fileNameTrunc, outputFile);

            return exportResult;
        }

    }
}
