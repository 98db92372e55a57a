using System;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using WW.Cad.Base;
using WW.Cad.IO;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Objects;
using WW.Cad.Model.Tables;

namespace SolsaVel.Core.Exporters.CAD
{
	public class CadSurfaceExporter : BaseCadExporter
	{
        public CadSurfaceExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem, dateTimeService)
        {
        }

        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var measurement = settings.Measurement;
            var format = settings.Format;
            var measurementName = settings.MeasurementName;
            // A null measurement, result or point list makes the Any() chain null, and null !=
            // true, so those cases are rejected along with an empty list.
            if (measurement?.Result?.Points?.Any() != true) throw new ArgumentException("measurement must have one or more points");
            // The format must carry the Surface flag and also pass the CadFormatInvalid check, or
            // no work is started.
            if (!format.HasFlag(ExportFormat.Surface) || CadFormatInvalid(format)) throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");
            // Export our Surface format
            var completionSource = new TaskCompletionSource<bool>();  // don't await this directly - it'll deadlock. Instead, use a task completion source we can await. 
            var outputFile = string.Empty;
            // The model is written to tempFileName, while fileName is the name handed to
            // CreateExportResult.
            var (tempFileName, baseFileName, fileName) = GenerateFileName(measurementName);
            await Task.Run(() =>
            {
                try
                {
                    // Every exception from generation is caught below, so a failure leaves
                    // outputFile empty and is only reported by the check after the await.
                    outputFile = GenerateSurfaceCAD(measurement, tempFileName);
                }
                catch (DxfException dex)
                {
                    Logger.Singleton.Error(nameof(CadSurfaceExporter), $"CAD Exception thrown for {format} - {dex.Message}");
                    // Helps for a nice email output
                    Logger.Singleton.LogSilentException(dex);

                    // This one did silently not log.  Add in to loop through the messages. 
                    try
                    {
                        // Messages can be null, and the surrounding empty catch keeps a failure
                        // while formatting them from escaping the task.
                        if (dex.Messages != null)
                        {
                            StringBuilder sb = new StringBuilder();
                            foreach (var message in dex.Messages)
                            {
                                sb.Append(Environment.NewLine).Append("---- CAD Message Start ----");
                                sb.Append(Environment.NewLine).Append($"{message}");
                                sb.Append(Environment.NewLine).Append("---- CAD Message End ----");
                            }
                            Logger.Singleton.Error(nameof(CadSurfaceExporter), sb.ToString());
                        }
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    Logger.Singleton.Error(nameof(CadSurfaceExporter), $"Failed exporting {format} - {ex.Message}");
                    Logger.Singleton.LogSilentException(ex);
                }
                finally
                {
                    // Setting the result in finally signals completion on every path, including
                    // after a caught exception.
                    completionSource.SetResult(true);  // this is how the TaskCompletionSource knows we are done.
                }
            });
            await completionSource.Task; // wait for our file export to actually complete. 

            // An empty path here comes from a caught exception, a missing render result, or a
            // measurement with no surfaces.
            if (string.IsNullOrEmpty(outputFile)) throw new ArgumentException("Output file for " + measurementName + " is null or empty");
            var exportResult = CreateExportResult(measurement, fileName, outputFile);
            return exportResult;
        }

        private string GenerateSurfaceCAD(MeasurementResult result, string fileName)
        {
            var renderResult = result?.Result;
            if (renderResult == null) return string.Empty;

            // Our surface will be formed by our layers, else just a surface
            var surfaces = result.GetSurfaces(false);
            // No surfaces means no file; the empty string makes ExportAsync throw.
            if (surfaces?.Any() != true) return string.Empty;

            // Converted to integer to find unit
            int id = MeasuringUnitsSettings.ExportId;
            // If ExportId matches no linear unit, the first listed linear unit is used instead.
            var unit = ZalleVik.Units.FindLinearWithID(id) ?? ZalleVik.Units.ListLinearUnits.FirstOrDefault();
            // Unlike the point-to-point export, the model is always requested as 3D, since the
            // mesh vertices carry Z values.
            var model = GenerateCadModel(unit, renderResult, true);
            // Ensure we have a 3d view - because we have surface data.
            var vPort = model.VPorts.GetActiveVPort();
            vPort.RenderMode = RenderMode.FlatShadedWithWireframe;
            var visualStyle = new DxfVisualStyle
            {
                Name = "Shaded with edges",
                Type = VisualStyleType.ShadedWithEdges,
                LightingEnabled = true,
                FaceStyle =
                {
                    LightingModel = FaceLightingModel.Phong,
                    LightingQuality = FaceLightingQuality.PerFace,
                    ColorMode = FaceColorMode.Custom,
                    MonoColor = WW.Cad.Model.Color.ByLayer,
                },
                EdgeStyle =
                {
                    EdgeStyleFlags = EdgeStyleFlags.Visible | EdgeStyleFlags.Silhouette,
                    EdgeColor = WW.Cad.Model.Color.ByLayer,
                    EdgeWidth = 2,
                },
                DisplayStyle =
                {
                    ShadowType = ShadowType.Full,
                    DisplayFlags = DisplayFlags.Backgrounds | DisplayFlags.Lights | DisplayFlags.Textures,
                },
            };
            // The style is added to the model's visual style dictionary under its name, then the
            // active viewport is pointed at that same object.
            model.DictionaryVisualStyle.Entries.Add(new DxfDictionaryEntry(visualStyle.Name, visualStyle));
            vPort.VisualStyle = visualStyle;

            // Add each surface out with a different layer
            for (int i = 0; i < surfaces.Count; i++)
            {
                var surface = surfaces[i];
                // Skipped surfaces still advance i, so layer naming follows a surface's position
                // in the list, not the count of meshes written.
                if (surface?.TrianglePoints?.Any() != true) continue;
                var layerName = string.IsNullOrEmpty(result.Name) ? Strings.Localisation.Surface_View_Button_Title : result.Name;
                // Surface 0 takes the measurement name or the base default; surface i takes
                // Layers[i - 1]'s name or the sub-layer default formatted with i; extra surfaces
                // keep the fallback above. Example: 3 surfaces and 1 layer give i = 1 from
                // Layers[0] and i = 2 from the measurement name or Surface_View_Button_Title.
                if (i == 0)
                {
                    // always our main base surface
                    layerName = string.IsNullOrEmpty(result.Name) ? Strings.Localisation.Measurement_Layer_Base_Layer_Name_Default : result.Name;
                }
                else if (i - 1 >= 0 && i - 1 < result.Layers.Count)
                {
                    // build surface names based on measurement layer names. 
                    layerName = string.IsNullOrEmpty(result.Layers[i - 1].Name) ? string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, i) : result.Layers[i - 1].Name;
                }

                // Setup layer for surface
                var surfaceLayerName = CadExtensions.SanitiseLayerName(layerName, 0);
                var surfaceLayer = model.EnsureLayerExists(surfaceLayerName, LineWeight);
                // The colour is set on the layer, and the faces below use ByLayer, so every mesh
                // on this layer shows it.
                surfaceLayer.Color = WW.Cad.Model.Color.CreateFromRgb(13, 215, 181); // Green
                var points = surface.TrianglePoints;
                var dxfPolyFaceMesh = new DxfPolyfaceMesh();
                dxfPolyFaceMesh.Layer = surfaceLayer;
                // Setup our plotted points - Bit weird - but generates mesh faces that look 'ok'.
                dxfPolyFaceMesh.Vertices.AddRange(points.Select(x => GenerateDXF_Vertex3D(unit, ToDoubleArray(x))));
                // Add our mesh
                for (int j = 0; j < points.Length; j += 3) dxfPolyFaceMesh.Faces.Add(new DxfMeshFace(EntityColor.ByLayer, (short)j, (short)(j + 1), (short)(j + 2)));

                model.Entities.Add(dxfPolyFaceMesh);
            }
            // Save file out. 
            return SaveCadFileForExport(model, fileName);
        }

        /// <summary>
        /// Reads the first three elements as X, Y and Z and converts each separately with the
        /// unit's ConvertDouble.
        /// </summary>
        private static DxfVertex3D GenerateDXF_Vertex3D(ZalleVik.UnitLinear unit, double[] xyz) => new DxfVertex3D(unit.ConvertDouble(xyz[0]), unit.ConvertDouble(xyz[1]), unit.ConvertDouble(xyz[2]));

		/// <summary>
		/// Widens the float components of the vector to doubles in X, Y, Z order, the layout
		/// GenerateDXF_Vertex3D reads.
		/// </summary>
		internal static double[] ToDoubleArray(Vector3 vector) => new double[] { vector.X, vector.Y, vector.Z };
	}
}
