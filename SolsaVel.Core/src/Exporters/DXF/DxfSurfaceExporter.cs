/*
 * Exports a measurement's triangulated surfaces as a 3D wireframe DXF. Each triangle becomes three
 * edge lines plus a vertex entity at each corner, and each surface from GetSurfaces(false) goes on
 * its own layer. Layer names follow the same scheme as the contour export: index 0 is the base
 * layer, and later indices take names from result.Layers shifted by one. ExportAsync runs
 * generation on a worker thread, logs failures, and reports an empty output path as an
 * ArgumentException.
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
using SytaRia;

namespace SolsaVel.Core.Exporters.DXF
{
    public class DxfSurfaceExporter : BaseDxfExporter
    {
        public DxfSurfaceExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem, dateTimeService)
        {
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var (measurement, format, measurementName) = settings;

            if (measurement?.Result?.Points?.Any() != true)
            {
                throw new ArgumentException("measurement must have one or more points");
            }

            // Both the DXF_OLD and Surface bits must be set.
            if (!format.HasFlag(ExportFormat.DXF_OLD | ExportFormat.Surface))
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
                    // An absent result or no surfaces yields an empty path, which is rejected
                    // after the await.
                    outputFile = GenerateSurfaceDxf(measurement, file);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Singleton.Error(nameof(DxfSurfaceExporter), $"Failed exporting {format} - {ex.Message}");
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

        private string GenerateSurfaceDxf(MeasurementResult result, string fileName)
        {
            if (result?.Result == null)
            {
                return string.Empty;
            }

            var surfaces = result.GetSurfaces(false);
            if (surfaces == null || !surfaces.Any())
            {
                return string.Empty;
            }

            int unitId = Settings.MeasuringUnitsSettings.ExportId;
            var unitLinear = ZalleVik.Units.FindLinearWithID(unitId) ?? ZalleVik.Units.ListLinearUnits.FirstOrDefault();
            var dxfFile = GenerateDxfFile(unitLinear, result.Result, true);

            for (int i = 0; i < surfaces.Count; i++)
            {
                var surface = surfaces[i];

                // A skipped surface still uses up its index, so later surfaces keep the layer
                // names tied to their own positions.
                if (surface == null || (surface.TrianglePoints?.Any() != true))
                {
                    continue;
                }

                // This name stays for any index above 0 without a matching entry in result.Layers.
                string layerName = string.IsNullOrEmpty(result.Name) ? Strings.Localisation.Surface_View_Button_Title : result.Name;

                if (i == 0)
                {
                    layerName = string.IsNullOrEmpty(result.Name) ? Strings.Localisation.Measurement_Layer_Base_Layer_Name_Default : result.Name;
                }
                else
                {
                    var subLayerIndex = i - 1;
                    if (subLayerIndex >= 0 && subLayerIndex < result.Layers.Count)
                    {
                        // The default name is formatted with i, so the sub layer at index 0 of
                        // result.Layers is numbered 1.
                        layerName = string.IsNullOrEmpty(result.Layers[subLayerIndex].Name) ? string.Format(Strings.Localisation.Measurement_Layer_Sub_Layer_Name_Default, i) : result.Layers[subLayerIndex].Name;
                    }
                }

                var surfaceLayer = dxfFile.EnsureLayerExists(layerName.SanitiseLayerName(), LineWeight);
                // The vertices are read as consecutive triples, each one a triangle. For example,
                // 6 vertices make triangles (0,1,2) and (3,4,5), so Length is expected to be a
                // multiple of three.
                var vertices = surface.TrianglePoints;

                for (int j = 0; j < vertices.Length; j += 3)
                {
                    // Triangles are written independently, so an edge or corner shared by
                    // neighbouring triangles is emitted once for each triangle.
                    var firstEdge = new DxfLine(GenerateDXF_Point(unitLinear, ToDoubleArray(vertices[j])), GenerateDXF_Point(unitLinear, ToDoubleArray(vertices[1 + j])))
                    {
                        Color24Bit = DefaultColor,
                        Layer = surfaceLayer.Name,
                        LineweightEnumValue = -2,
                    };
                    dxfFile.Entities.Add(firstEdge);

                    var secondEdge = new DxfLine(GenerateDXF_Point(unitLinear, ToDoubleArray(vertices[1 + j])), GenerateDXF_Point(unitLinear, ToDoubleArray(vertices[2 + j])))
                    {
                        Color24Bit = DefaultColor,
                        Layer = surfaceLayer.Name,
                        LineweightEnumValue = -2,
                    };
                    dxfFile.Entities.Add(secondEdge);

                    // The third edge runs back to the first vertex, which closes the triangle.
                    var thirdEdge = new DxfLine(GenerateDXF_Point(unitLinear, ToDoubleArray(vertices[2 + j])), GenerateDXF_Point(unitLinear, ToDoubleArray(vertices[j])))
                    {
                        Color24Bit = DefaultColor,
                        Layer = surfaceLayer.Name,
                        LineweightEnumValue = -2,
                    };
                    dxfFile.Entities.Add(thirdEdge);

                    // Each corner also gets a vertex entity on the same layer.
                    GenerateCADVector(surfaceLayer, dxfFile, unitLinear, vertices[j]);
                    GenerateCADVector(surfaceLayer, dxfFile, unitLinear, vertices[1 + j]);
                    GenerateCADVector(surfaceLayer, dxfFile, unitLinear, vertices[2 + j]);
                }
            }

            return SaveDxfFileForExport(dxfFile, fileName);
        }

        /// <summary>
        /// Converts the point through the export unit via GenerateDXF_Vertex, then puts it on the
        /// given layer in DefaultColor before adding it to the file.
        /// </summary>
        private void GenerateCADVector(DxfLayer layer, DxfFile dxfFile, ZalleVik.UnitLinear unit, Vector3 point)
        {
            var vector = GenerateDXF_Vertex(unit, new double[] { point.X, point.Y, point.Z });
            vector.Layer = layer.Name;
            vector.Color24Bit = DefaultColor;
            dxfFile.Entities.Add(vector);
        }

        /// <summary>
        /// Widens a float vector to the double array that the DXF point and vertex builders take.
        /// </summary>
        internal static double[] ToDoubleArray(Vector3 vector) => new double[] { vector.X, vector.Y, vector.Z };
    }
}
