// Written from its caller (ExportService.StartExportProcess): builds the floor plan the floor-plan exports draw and the Free 3D copy of the measurement that the PDF's 3D pages and 3D sides draw.
using BravaFen;
using MvvmCross;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Core.Services.Models.Export
{
    public static class ExportParametersExtraData
    {
        public static Task GenerateExtraExportDataNeeded(this ExportParameters parameters) => Task.Run(async () =>
        {
            var measurement = parameters.Measurement;
            if (measurement?.Result == null)
                return;
            parameters.FloorPlan = await Mvx.IoCProvider.Resolve<IMeasurementPostProcessingBridge>().GenerateFloorplanAsync(measurement);
            var handler = Mvx.IoCProvider.Resolve<IMeasurementResultHandler>();
            // The copy is the engine result exported and imported again, which the engine's string-table stand-in cannot read
            // back (README, known limits): without it there is no Free 3D copy.
            BravodexResult result;
            try { result = BravodexResult.Import(measurement.Result.Export(string.Empty), string.Empty, measurement.Mode.ToBravodexMode()); }
            catch (Exception) { return; }
            result.ProjectionMode = ProjectionModeEnum.Free3D;
            var free3D = handler.GetResult(measurement.Mode, result, false);
            if (free3D == null)
                return;
            free3D.Name = measurement.Name;
            free3D.Visible = measurement.Visible;
            var layers = result.GetSubLayers();
            for (int i = 0; i < layers.Count && i < measurement.Layers.Count; i++)
            {
                layers[i].ProjectionMode = ProjectionModeEnum.Free3D;
                var layer = handler.GetResult(layers[i].Mode.ToMeasurementMode(), layers[i], false);
                layer.Name = measurement.Layers[i].Name;
                layer.Visible = measurement.Layers[i].Visible;
                free3D.Layers.Add(layer);
            }
            parameters.MeasurementFree3D = free3D;
            parameters.CanvasDrawing3D = new SkiaDrawingEventArgs { FileName = parameters.CanvasDrawing?.FileName, Measurement = free3D, ResetProjection = true };
        });
    }
}
