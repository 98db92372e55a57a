/*
 * Exports a measurement's contour lines as a 3D DXF, with one layer per contour layer returned by
 * GetContours. Index 0 is named after the measurement or a base-layer default. Later indices take
 * the name of the matching entry in result.Layers, shifted by one. Each contour's point sequence
 * becomes a chain of DxfLine segments in a fixed colour, and each perimeter edge becomes a line in
 * DefaultColor. ExportAsync runs generation on a worker thread, logs any failure, and reports an
 * empty output path as an ArgumentException.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using IxMilia.Dxf;
using IxMilia.Dxf.Entities;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using BravaFen.Delaunay;
using SytaRia;

namespace SolsaVel.Core.Exporters.DXF
{
    public class DxfContourExporter : BaseDxfExporter
    {
        public DxfContourExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem, dateTimeService)
        {
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var (measurement, format, measurementName) = settings;

            // A null measurement, null Result, null Points or an empty point list is rejected
            // here.
            if (measurement?.Result?.Points?.Any() != true)
            {
                throw new ArgumentException("measurement must have one or more points");
            }

            // Both the DXF_OLD and Contour bits must be set.
            if (!format.HasFlag(ExportFormat.DXF_OLD | ExportFormat.Contour))
            {
                throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");
            }

            var completionSource = new TaskCompletionSource<bool>();
            var outputFile = string.Empty;
            var (file, fileNameNoExtension, fileNameWithExtension) = GenerateFileName(measurementName);

            await Task.Run(() =>
            {
                try
                {
                    // Missing results or no contours come back as an empty path rather than an
                    // exception, and that empty path is rejected after the await.
                    outputFile = GenerateContourDxf(measurement, file);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Singleton.Error(nameof(DxfContourExporter), $"Failed exporting {format} - {ex.Message}");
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

        private string GenerateContourDxf(MeasurementResult result, string fileName)
        {
            if (result?.Result == null)
            {
                return string.Empty;
            }

            var contourLayers = result.GetContours(out float factor);
            if (contourLayers == null || !contourLayers.Any())
            {
                return string.Empty;
            }

            int unitId = Settings.MeasuringUnitsSettings.ExportId;
            var unitLinear = ZalleVik.Units.FindLinearWithID(unitId) ?? ZalleVik.Units.ListLinearUnits.FirstOrDefault();
            var dxfFile = GenerateDxfFile(unitLinear, result.Result, true);

            for (int i = 0; i < contourLayers.Count; i++)
            {
                // This name stays for any index above 0 without a matching sub layer. For example,
                // with 3 contour layers and one entry in result.Layers, index 2 maps to sub layer
                // 1, which is out of range, so it keeps the measurement name or the contours
                // title.
                string layerName = string.IsNullOrEmpty(result.Name) ? Strings.Localisation.Contours_View_Button_Title : result.Name;

                if (i == 0)
                {
                    layerName = string.IsNullOrEmpty(result.Name) ? Strings.Localisation.Measurement_Layer_Base_Layer_Name_Default : result.Name;
                }
                else
                {
                    var subLayerIndex = i - 1;
                    if (subLayerIndex >= 0 && subLayerIndex < result.Layers.Count)
                    {
                        // The default sub layer name is formatted with i, not subLayerIndex, so
                        // the first sub layer is numbered 1.
                        layerName = string.IsNullOrEmpty(result.Layers[subLayerIndex].Name) ? string.Format(Strings.Localisation.Measurement_Layer_Sub_Layer_Name_Default, i) : result.Layers[subLayerIndex].Name;
                    }
                }

                var contourLayer = dxfFile.EnsureLayerExists(layerName.SanitiseLayerName(), LineWeight);

                if (contourLayers[i].Contours?.Any() == true)
                {
                    //generate each line that makes up the contours
                    foreach (var contour in contourLayers[i].Contours)
                    {
                        // A contour with N points gives N-1 segments, each joining a point to the
                        // one before it. A one-point contour gives none, and the last point is not
                        // joined back to the first.
                        Vector3? previousPoint = null;
                        foreach (var point in contour.Points)
                        {
                            if (previousPoint == null)
                            {
                                previousPoint = point;
                                continue;
                            }

                            var x = previousPoint.Value.X;
                            var y = previousPoint.Value.Y;
                            var z = previousPoint.Value.Z;

                            var x1 = point.X;
                            var y1 = point.Y;
                            var z1 = point.Z;

                            previousPoint = point;

                            // Both ends are widened from float to double and converted through the
                            // export unit by GenerateDXF_Point.
                            var line = new DxfLine(GenerateDXF_Point(unitLinear, new double[] { x, y, z }), GenerateDXF_Point(unitLinear, new double[] { x1, y1, z1 }))
                            {
                                // Contour segments use this fixed colour, while perimeter edges
                                // use DefaultColor, so the two stay distinguishable.
                                Color24Bit = 907189,
                                Layer = contourLayer.Name,
                                LineweightEnumValue = -2,
                            };

                            dxfFile.Entities.Add(line);
                        }
                    }
                }

                //also generate the outline
                if (contourLayers[i].Perimeter?.Any() == true)
                {
                    // Each perimeter edge becomes one independent line from Vector1 to Vector2.
                    // Edges are not joined into a polyline.
                    foreach (var edge in (contourLayers[i].Perimeter))
                    {
                        var perimeterLine = new DxfLine(GenerateDXF_Point(unitLinear, ToDoubleArray(edge.Vector1)), GenerateDXF_Point(unitLinear, ToDoubleArray(edge.Vector2)))
                        {
                            Color24Bit = DefaultColor,
                            Layer = contourLayer.Name,
                            LineweightEnumValue = -2,
                        };

                        dxfFile.Entities.Add(perimeterLine);
                    }
                }
            }

            return SaveDxfFileForExport(dxfFile, fileName);
        }

        /// <summary>
        /// Widens a float vector to the double array that GenerateDXF_Point takes.
        /// </summary>
        internal static double[] ToDoubleArray(Vector3 vector) => new double[] { vector.X, vector.Y, vector.Z };
    }
}
