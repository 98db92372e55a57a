using System;
using System.Linq;
using System.Text;
using WW.Cad.Base;
using WW.Cad.IO;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using System.Threading.Tasks;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using WW.Cad.Model.Objects;
using SolsaVel.Core.Logging;

namespace SolsaVel.Core.Exporters.CAD
{
	/// <summary>
	/// Exports the measurement as one line from the start point to the finish point, with a point
	/// marker at each end, in 2D or 3D.
	/// </summary>
	public class CadP2PExporter : BaseCadExporter
	{
		protected override bool Is2D { get; }
		public CadP2PExporter(IFileSystem fileSystem, IDateTimeService dateTimeService, bool is3D)
			: base(fileSystem, dateTimeService)
		{
            Is2D = !is3D;
		}

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
			var measurement = settings.Measurement;
			var format = settings.Format;
			var measurementName = settings.MeasurementName;
			// We have atleast 2 results - our start and finish points.
			if (measurement?.Result?.Points?.Count < 2) throw new ArgumentException("measurement must have at least 2 points");
			// The format must carry the P2P flag and also be a valid CAD format.
			if (!format.HasFlag(ExportFormat.P2P) || CadFormatInvalid(format)) throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");
			// Export our P2P format
			var completionSource = new TaskCompletionSource<bool>();  // don't await this directly - it'll deadlock. Instead, use a task completion source we can await. 
			var outputFile = string.Empty;
            var (tempFileName, baseFileName, fileName) = GenerateFileName(measurementName);
			// The export runs on a worker thread, and every exception is logged and swallowed
			// there. A failure only shows up as an empty outputFile.
			await Task.Run(() =>
			{
				try
				{
					outputFile = GenerateP2PCAD(measurement, tempFileName);
				}
				catch (DxfException dex)
				{
					Logger.Singleton.Error(nameof(CadP2PExporter), $"CAD Exception thrown for {format} - {dex.Message}");
					// Helps for a nice email output
					Logger.Singleton.LogSilentException(dex);

					// This one did silently not log.  Add in to loop through the messages. 
					try
					{
						// Message formatting has its own guard so that an error here cannot
						// replace the CAD exception that was already logged.
						if (dex.Messages != null)
						{
							StringBuilder sb = new StringBuilder();
							foreach (var message in dex.Messages)
							{
								sb.Append(Environment.NewLine).Append("---- CAD Message Start ----");
								sb.Append(Environment.NewLine).Append($"{message}");
								sb.Append(Environment.NewLine).Append("---- CAD Message End ----");
							}
							Logger.Singleton.Error(nameof(CadP2PExporter), sb.ToString());
						}
					}
					catch { }
				}
				catch (Exception ex)
				{
					Logger.Singleton.Error(nameof(CadP2PExporter), $"Failed exporting {format} - {ex.Message}");
					Logger.Singleton.LogSilentException(ex);
				}
				finally
				{
					completionSource.SetResult(true);  // this is how the TaskCompletionSource knows we are done.
				}
			});
			await completionSource.Task; // wait for our file export to actually complete. 

			// Any failure from the worker, including a null render result, reaches the caller as
			// this ArgumentException.
			if (string.IsNullOrEmpty(outputFile)) throw new ArgumentException("Output file for " + measurementName + " is null or empty");
			var exportResult = CreateExportResult(measurement, fileName, outputFile);
			return exportResult;
		}

        protected string GenerateP2PCAD(MeasurementResult result, string fileName)
        {
            var renderResult = result?.Result;
            if (renderResult == null) return string.Empty;

            // Converted to integer to find unit
            int id = MeasuringUnitsSettings.ExportId;
            // Falls back to the first listed linear unit when the export id matches none.
            var unit = ZalleVik.Units.FindLinearWithID(id) ?? ZalleVik.Units.ListLinearUnits.FirstOrDefault();
            var model = GenerateCadModel(unit, renderResult, !Is2D);

            // Our base layer for all the measurements
            var baseLayerName = string.IsNullOrEmpty(result.Name) ? Strings.Localisation.Measurement_Layer_Base_Layer_Name_Default : result.Name;
            baseLayerName = CadExtensions.SanitiseLayerName(baseLayerName, 0);
            var baseLayer = model.EnsureLayerExists(baseLayerName, LineWeight);
            // Setup our start and finish sphere
            var start = result.Result.StartPoint;
            var finish = result.Result.FinishPoint;

            // Segment
            DxfLine line;
            // 2D draws between the projected ProjXYZ points, which must be set. 3D uses the raw
            // XYZ points.
            if (Is2D)
            {
                line = new DxfLine(
                    Generate2D_Point(unit, start.ProjXYZ!),
                    Generate2D_Point(unit, finish.ProjXYZ!));
            }
            else
            {
                line = new DxfLine(
                    Generate3D_Point(unit, start.XYZ),
                    Generate3D_Point(unit, finish.XYZ));
            }
            line.Color = DefaultColor;
            line.Layer = baseLayer;
            line.LineWeight = (short)-1; // -1 is LWEIGHT_BYLAYER, 0 is LWEIGHT_BYBLOCK, 1+ is specified
            model.Entities.Add(line);

            // Add starting circle
            GenerateCADPoint(baseLayerName, null, model, unit, start, !Is2D, DefaultColor);

            // Add finishing circle
            GenerateCADPoint(baseLayerName, null, model, unit, finish, !Is2D, DefaultColor);

            // Save file out. 
            return SaveCadFileForExport(model, fileName);
        }
    }
}
