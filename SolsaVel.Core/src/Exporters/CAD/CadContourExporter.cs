/*
 * Writes a measurement's contour lines into a CAD file, one layer per contour set. ExportAsync
 * validates its input and runs GenerateContourCAD on a worker thread. That method gets the contour
 * sets from the measurement, names a layer for each, and turns every contour polyline and
 * perimeter edge into separate line entities before saving. When a step finds nothing to draw it
 * returns an empty string. ExportAsync reports that as an ArgumentException, the same outcome as a
 * logged failure.
 */
using WW.Cad.Base;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using SolsaVel.Core.Extensions;
using SytaRia.Model.Outputs;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using SytaRia;
using BravaFen.Delaunay;
using SolsaVel.Core.Strings;

namespace SolsaVel.Core.Exporters.CAD
{
    public class CadContourExporter : BaseCadExporter
    {
        public CadContourExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem, dateTimeService)
        {
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var measurement = settings.Measurement;
            var format = settings.Format;
            var measurementName = settings.MeasurementName;

            // Unlike the other CAD exporters, this check is null-safe: a null measurement, Result
            // or Points list fails here with ArgumentException rather than NullReferenceException.
            if (measurement?.Result?.Points?.Any() != true) throw new ArgumentException("measurement must have one or more points");
            if (!format.HasFlag(ExportFormat.Contour) || CadFormatInvalid(format)) throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");

            TaskCompletionSource<bool> completionSource = new TaskCompletionSource<bool>();

            var outputFile = string.Empty;

            var names = GenerateFileName(measurementName);

            await Task.Run(() =>
            {
                try
                {
                    try
                    {
                        outputFile = GenerateContourCAD(measurement, names.fileName);
                    }
                    catch (DxfException dx)
                    {
                        Logging.Logger.Singleton.Error(nameof(CadContourExporter), $"CAD Exception thrown for {format} - {dx.Message}");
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

                                Logging.Logger.Singleton.Error(nameof(CadContourExporter), errorDetails.ToString());
                            }
                        }
                        catch { }
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Singleton.Error(nameof(CadContourExporter), $"Failed exporting {format} - {ex.Message}");
                        Logging.Logger.Singleton.LogSilentException(ex);
                    }
                }
                finally
                {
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
        /// Returns the saved file path, or an empty string when the measurement has no Result or no
        /// contour sets.
        /// </summary>
        protected string GenerateContourCAD(MeasurementResult result, string fileName)
        {
            var measurement = result?.Result;
            if (measurement == null) return string.Empty;

            var contours = result.GetContours(out var interval);
            if (contours?.Any() != true) return string.Empty;

            var unitId = Settings.MeasuringUnitsSettings.ExportId;
            // If the export unit id matches no unit, the first listed linear unit is used instead.
            var unitLinear = ZalleVik.Units.FindLinearWithID(unitId) ?? ZalleVik.Units.ListLinearUnits.FirstOrDefault();

            var dxfModel = GenerateCadModel(unitLinear, measurement, true);

            for (var c = 0; c < contours.Count; c++)
            {
                // Set 0 is the base layer, named after the measurement or given the default base
                // name. Each set c from 1 on maps to result.Layers[c - 1] and uses that layer's
                // name or the sub-layer default formatted with c. A set with no matching Layers
                // entry keeps this first value. Example: 3 sets and 1 layer give the base name,
                // then Layers[0], then the measurement name or the contours title.
                var layerName = string.IsNullOrEmpty(result.Name) ? Localisation.Contours_View_Button_Title : result.Name;
                if (c == 0)
                    layerName = string.IsNullOrEmpty(result.Name) ? Localisation.Measurement_Layer_Base_Layer_Name_Default : result.Name;
                else if (c - 1 >= 0 && c - 1 < result.Layers.Count)
                    layerName = string.IsNullOrEmpty(result.Layers[c - 1].Name) ? string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, c) : result.Layers[c - 1].Name;

                // The name is sanitised before the lookup, and the layer gets LineWeight.
                var layer = dxfModel.EnsureLayerExists(layerName.SanitiseLayerName(), LineWeight);

                // A set with no contour lines still gets its layer and can still add perimeter
                // edges below.
                if (contours[c].Contours?.Any() == true)
                {
                    foreach (var contourLine in contours[c].Contours)
                    {
                        // This holds the previous point, so each consecutive pair becomes one
                        // line: 4 points give 3 lines, and a single-point contour gives none.
                        Vector3? lastp = null;
                        foreach (var p in contourLine.Points)
                        {
                            if (lastp != null)
                            {
                                var line = new DxfLine(Generate3D_Point(unitLinear, lastp.Value.X, lastp.Value.Y, lastp.Value.Z), Generate3D_Point(unitLinear, p.X, p.Y, p.Z));

                                line.Color = DefaultColor;
                                line.Layer = layer;
                                // In DXF, -1 means ByLayer, so the line takes the weight given to
                                // its layer above.
                                line.LineWeight = -1;

                                dxfModel.Entities.Add(line);
                            }

                            lastp = p;
                        }
                    }
                }

                if (contours[c].Perimeter?.Any() == true)
                {
                    foreach (var p in contours[c].Perimeter)
                    {
                        // Each perimeter edge becomes one line from Vector1 to Vector2, converted
                        // to double arrays for Generate3D_Point.
                        dxfModel.Entities.Add(new DxfLine(Generate3D_Point(unitLinear, ToDouble(p.Vector1)), Generate3D_Point(unitLinear, ToDouble(p.Vector2)))
                        {
                            Color = DefaultColor,
                            Layer = layer,
                            LineWeight = -1
                        });
                    }

                }

            }

            return SaveCadFileForExport(dxfModel, fileName);
        }

        /// <summary>
        /// Widens a float Vector3 into a three-element double array in X, Y, Z order.
        /// </summary>
        internal static double[] ToDouble(Vector3 vector) => new double[] { vector.X, vector.Y, vector.Z };
    }
}
