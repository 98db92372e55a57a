/*
 * Builds a CAD drawing from a measurement result and writes it as DWG or DXF to the export folder.
 * GenerateCAD is the entry point: it creates a model with header units and a viewport fitted to
 * the result's bounds, then GenerateCAD_Layer draws the base result and each visible sub-layer.
 * Each path becomes lines, arcs or circles, followed by labels for tagged points and point
 * markers. A `prevXY` cursor carries across paths, so some path types join onto the end of the
 * previous one. Subclasses tune the output through `Is2D`, the two line-weight properties and
 * `ExportDXF`, which picks both the writer and the reported file type.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Utilities;
using ZalleVik;
using Newtonsoft.Json;
using WW.Cad.IO;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Objects;
using WW.Cad.Model.Tables;
using WW.Math;

namespace SolsaVel.Core.Exporters.CAD;

public abstract class BaseCadExporter : BaseExporter
{
    #region Constants

    public static string DOTTED_LINE = "DOTTED";
    /// <summary>
    /// Colour for point-of-interest labels and for points that carry a user tag while point
    /// labelling is on.
    /// </summary>
    public static EntityColor POIColor = EntityColor.CreateFromRgb(255, 255, 165);
    /// <summary>
    /// Colour for ignore points, and also for non-wall points that lie on a wall path.
    /// </summary>
    public static EntityColor IgnorePointColor = EntityColor.CreateFromRgb(163, 209, 190);
    /// <summary>
    /// Fallback line colour when no layer colour is supplied or its parse yields null.
    /// </summary>
    public static EntityColor DefaultColor = EntityColor.CreateFromRgb(13, 215, 181);
    /// <summary>
    /// Colour for the radius lines drawn from an arc or circle centre to its end points.
    /// </summary>
    public static EntityColor ArcRadiiColor = EntityColor.CreateFromRgb(96, 112, 255);

    #endregion

    private readonly IDateTimeService _dateTimeService;

    protected BaseCadExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem)
    {
        _dateTimeService = dateTimeService;
    }

    /// <summary>
    /// Selects DXF instead of DWG. It must be set before export because MimeType, FileExtension and
    /// the writer in SaveCadFileForExport all read it.
    /// </summary>
    public bool ExportDXF { get; set; }

    public override string MimeType => ExportDXF ? "image/vnd.dxf" : "image/vnd.dwg";
    public override string FileExtension => ExportDXF ? ".dxf" : ".dwg";
    protected virtual bool Is2D => false;

    /// <summary>
    /// Weight given to the main, ignore-point and POI layers. Entities are created with weight -1,
    /// which in DXF means ByLayer, so they take their weight from these layer values.
    /// </summary>
    protected virtual short LineWeight { get; } = 0;
    /// <summary>
    /// Weight for the radii layer, letting construction lines draw thinner than the measured
    /// geometry.
    /// </summary>
    protected virtual short LineWeight_Slim { get; } = 0;

    protected bool CadFormatInvalid(ExportFormat format)
    {
        // True only when the format has neither the DWG nor the DXF_NEW flag. A combined value
        // carrying either flag counts as valid.
        return !format.HasFlag(ExportFormat.DWG) && !format.HasFlag(ExportFormat.DXF_NEW);
    }

    protected string GenerateCAD(MeasurementResult result, bool flag3D, string filename)
    {
        // A drawable result needs at least two points. Anything less yields an empty string
        // instead of a file path, and no file is written.
        if (result == null || result.Result == null || result.Result.Points == null ||
            result.Result.Points.Count < 2) return string.Empty;

        // Falls back to the first listed linear unit when the configured export unit id matches
        // nothing.
        var unit = Units.FindLinearWithID(MeasuringUnitsSettings.ExportId) ?? Units.ListLinearUnits.FirstOrDefault();
        var dxfModel = GenerateCadModel(unit, result.Result, flag3D);

        // A hidden base result is skipped, but its visible sub-layers are still drawn into the
        // same model.
        if (result.Visible)
        {
            var basename = string.IsNullOrEmpty(result.Name) ? Localisation.Measurement_Layer_Base_Layer_Name_Default : result.Name;
            GenerateCAD_Layer(result.Result, dxfModel, unit, flag3D, basename.SanitiseLayerName(), result.LayerColour);
        }

        if (result?.Layers?.Count > 0)
            for (var i = 0; i < result.Layers.Count; i++)
            {
                if (!result.Layers[i].Visible) continue;

                // Unnamed sub-layers get a 1-based default name. For example, the first unnamed
                // layer (i = 0) is formatted with 1.
                var basename = string.IsNullOrEmpty(result.Layers[i].Name)
                    ? string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, (i + 1))
                    : result.Layers[i].Name;

                GenerateCAD_Layer(result.Layers[i].Result, dxfModel, unit, flag3D, basename.SanitiseLayerName(i + 1),
                    result.Layers[i].LayerColour);
            }


        return SaveCadFileForExport(dxfModel, filename);
    }

    /// <summary>
    /// Draws one result's paths onto a named layer. `prevXY` holds the last drawn coordinate in
    /// model units before conversion: the 3D point when `flag3D` is set, otherwise the plan
    /// projection. Wall, arc-fallback and dot-to-dot paths continue from it, which joins them to
    /// the preceding path's end.
    /// </summary>
    protected void GenerateCAD_Layer(BravaFen.BravodexResult result, DxfModel dxfModel, UnitLinear unit,
        bool flag3D, string layerName, string layerColor = null)
    {
        var layer = dxfModel.EnsureLayerExists(layerName, LineWeight);
        var colour = layerColor?.TryParseToEntityColor() ?? DefaultColor;
        double[] prevXY = null;
        foreach (var path in result.Paths)
        {
            switch (path.PathType)
            {
                case BravaFen.BravodexPath.BravodexPathType.Arc:
                case BravaFen.BravodexPath.BravodexPathType.Circle:
                {
                    DxfEntity entity = null;
                    // In 3D no arc or circle entity is built, so the curve is always drawn as
                    // straight segments between its arc points.
                    if (!flag3D)
                        entity = path.PathType == BravaFen.BravodexPath.BravodexPathType.Arc
                            ? GenerateCAD_Arc(layer, unit, path.ArcResult, colour)
                            : GenerateCAD_Circle(layer, unit, path.ArcResult, colour);
                    // A null entity here means 3D mode, or an arc the helpers could not build.
                    // Both fall back to the segment polyline below.
                    if (entity != null)
                    {
                        dxfModel.Entities.Add(entity);
                    }
                    else
                    {
                        foreach (var xy in path.ArcResult.ArcPoints)
                        {
                            // When an earlier path left `prevXY` set, the first segment runs from
                            // that point to the first arc point, joining the curve to the previous
                            // geometry.
                            if (prevXY != null)
                            {
                                var currXY = flag3D ? xy.XYZ : xy.ProjXYZ;
                                DxfLine line;
                                if (flag3D)
                                    line = new DxfLine(Generate3D_Point(unit, prevXY), Generate3D_Point(unit, currXY));
                                else
                                    line = new DxfLine(Generate2D_Point(unit, prevXY), Generate2D_Point(unit, currXY));

                                line.Color = colour;
                                line.Layer = layer;
                                line.LineWeight = -1;
                                dxfModel.Entities.Add(line);

                                prevXY = currXY;
                            }
                            else
                            {
                                prevXY = flag3D ? xy.XYZ : xy.ProjXYZ;
                            }
                        }
                    }

                    // Radius lines go on a separate radii layer derived from the layer name. This
                    // needs at least one arc point, because First and Last throw on an empty
                    // sequence.
                    var arcRadiiLayer = dxfModel.EnsureLayerExists(CadExtensions.RadiiLayerName(layerName), LineWeight_Slim);
                    var radiusLineStart = GenerateCAD_RadiusLine(arcRadiiLayer, unit, path.ArcResult.CentrePoint,
                        path.ArcResult.ArcPoints.First(), flag3D);
                    var radiusLineEnd = GenerateCAD_RadiusLine(arcRadiiLayer, unit, path.ArcResult.CentrePoint,
                        path.ArcResult.ArcPoints.Last(), flag3D);

                    dxfModel.Entities.Add(radiusLineStart);
                    // A circle gets a single radius line. An arc gets a second one to its last
                    // point, marking both ends of the sweep.
                    if (path.PathType == BravaFen.BravodexPath.BravodexPathType.Arc)
                        dxfModel.Entities.Add(radiusLineEnd);

                    // The cursor moves to the path's last point whichever branch drew the curve,
                    // so the next path continues from there.
                    prevXY = flag3D ? path.LastPoint.XYZ : path.LastPoint.ProjXYZ;
                }
                    break;
                case BravaFen.BravodexPath.BravodexPathType.StraightLine:
                case BravaFen.BravodexPath.BravodexPathType.LastLeg:
                {
                    // Straight legs ignore the incoming cursor and always draw exactly one line,
                    // from the path's first point to its last.
                    prevXY = flag3D ? path.FirstPoint.XYZ : path.FirstPoint.ProjXYZ;
                    var currXY = flag3D ? path.LastPoint.XYZ : path.LastPoint.ProjXYZ;

                    DxfLine line;
                    if (flag3D)
                        line = new DxfLine(Generate3D_Point(unit, prevXY), Generate3D_Point(unit, currXY));
                    else
                        line = new DxfLine(Generate2D_Point(unit, prevXY), Generate2D_Point(unit, currXY));

                    line.Color = colour;
                    line.Layer = layer;
                    line.LineWeight = -1;
                    dxfModel.Entities.Add(line);

                    prevXY = currXY;
                }
                    break;
                case BravaFen.BravodexPath.BravodexPathType.Wall:
                    // The first wall point connects to the previous path's end when a cursor
                    // exists. After that, each wall point extends the polyline.
                    foreach (var xy in path.WallPoints)
                    {
                        if (prevXY != null)
                        {
                            var currXY = flag3D ? xy.XYZ : xy.ProjXYZ;
                            DxfLine line;
                            if (flag3D)
                                line = new DxfLine(Generate3D_Point(unit, prevXY), Generate3D_Point(unit, currXY));
                            else
                                line = new DxfLine(Generate2D_Point(unit, prevXY), Generate2D_Point(unit, currXY));

                            line.Color = colour;
                            line.Layer = layer;
                            line.LineWeight = -1;
                            dxfModel.Entities.Add(line);

                            prevXY = currXY;
                        }
                        else
                        {
                            prevXY = flag3D ? xy.XYZ : xy.ProjXYZ;
                        }
                    }

                    break;
                case BravaFen.BravodexPath.BravodexPathType.Dot2Dot:
                case BravaFen.BravodexPath.BravodexPathType.Trace:
                case BravaFen.BravodexPath.BravodexPathType.SmoothTrace:
                    foreach (var xy in path.m_Points)
                        if (xy.IsDefaultPoint() || xy.IsFlightPoint() && (path.PathType == BravaFen.BravodexPath.BravodexPathType.Trace ||
                                                                          path.PathType ==
                                                                          BravaFen.BravodexPath
                                                                              .BravodexPathType.SmoothTrace))
                        {
                            if (prevXY != null)
                            {
                                var currXY = flag3D ? xy.XYZ : xy.ProjXYZ;
                                DxfLine line;
                                if (flag3D)
                                    line = new DxfLine(Generate3D_Point(unit, prevXY), Generate3D_Point(unit, currXY));
                                else
                                    line = new DxfLine(Generate2D_Point(unit, prevXY), Generate2D_Point(unit, currXY));

                                line.Color = colour;
                                line.Layer = layer;
                                line.LineWeight = -1;
                                dxfModel.Entities.Add(line);
                                prevXY = currXY;
                            }
                            else
                            {
                                prevXY = flag3D ? xy.XYZ : xy.ProjXYZ;
                            }
                        }

                    break;
                default:
                    // Unknown path types draw nothing and clear the cursor, so the next path does
                    // not connect back across them.
                    prevXY = null;
                    break;
            }
        
            // Labels are added per path, so tagged points on every path get a label.
            AddPOILabels(result, dxfModel, unit, flag3D, path, layerName);
        
            // Only ignore, default and wall points get a marker. The helper may still drop ignore
            // points depending on settings.
            foreach (var pt in path.m_Points.Where(x => x.IsIgnoreOrDefaultOrWallPoint()))
                GenerateCADPoint(layerName, path, dxfModel, unit, pt, flag3D, colour);
        }
    }

    protected void GenerateCADPoint(string layerName, BravaFen.BravodexPath path, DxfModel model, UnitLinear unit,
        BravaFen.BravodexPoint point, bool flag3D, EntityColor defaultColour)
    {
        // Ignore points are exported only when the ignore-point setting is On. Otherwise they are
        // dropped silently.
        if (point.IsIgnorePoint() && !(ConfigureCADSettings.CadIgnorePoints == CadIgnorePoints.On)) return;

        // Layer precedence is: ignore-point sub-layer first, then the POI sub-layer for tagged
        // points when labelling is on, otherwise the path's own layer.
        var subLayer = point.IsIgnorePoint()
            ? layerName.IgnorePointsLayerName()
            : !string.IsNullOrEmpty(point.UserTag) && (ConfigureCADSettings.CadLabelPoints == CadLabelPoints.On)
                ? layerName.PoiLayerName()
                : layerName;

        // Colour follows the same precedence. It adds one more case: a non-wall point on a wall
        // path is shown in the ignore colour rather than the layer colour.
        var colour = point.IsIgnorePoint()
            ? IgnorePointColor
            : !string.IsNullOrEmpty(point.UserTag) && (ConfigureCADSettings.CadLabelPoints == CadLabelPoints.On)
                ? POIColor
                : path?.PathType == BravaFen.BravodexPath.BravodexPathType.Wall && !point.IsWallPoint()
                    ? IgnorePointColor
                    : defaultColour;

        var dxfPoint = flag3D
            ? new DxfPoint(Generate3D_Point(unit, point.XYZ))
            : new DxfPoint(Generate2D_Point(unit, point.ProjXYZ));

        // Markers get their own layer from EnsureLayerExists. This keeps the marker's layer in
        // step with the sub-layer chosen above, even when that differs from the path's layer.
        dxfPoint.Layer = model.EnsureLayerExists(subLayer, LineWeight);
        dxfPoint.Color = colour;

        model.Entities.Add(dxfPoint);
    }

    private void AddPOILabels(BravaFen.BravodexResult result, DxfModel dxfModel, UnitLinear unit, bool flag3D,
        BravaFen.BravodexPath path, string layerName)
    {
        // Labels are produced only when point labelling is On. With it off, tagged points fall
        // back to ordinary markers.
        if (!(ConfigureCADSettings.CadLabelPoints == CadLabelPoints.On)) return;
        
        var bounds = result.GetPlanBounds(MeasurementMode.MultiPath);
        // Text height scales with the plan extent. For example, a plan 10 units tall gives 10 / 50
        // = 0.2 before unit conversion. The height is recomputed for each path from the whole
        // result's bounds.
        var minLength = bounds.Height / 50f;
        var POI_TEXT_HEIGHT = unit.ConvertDouble(minLength);
        var subLayerName = layerName.PoiLayerName();
        
        foreach (var point in path.m_Points.Where(x => !string.IsNullOrEmpty(x.UserTag)))
        {
            var POI_Layer = dxfModel.EnsureLayerExists(subLayerName, LineWeight);
            var label = GenerateCAD_POI_Label(POI_Layer, point.UserTag, POI_TEXT_HEIGHT, point, unit, flag3D);
            dxfModel.Entities.Add(label);
        }
    }

    protected DxfText GenerateCAD_POI_Label(DxfLayer layer, string text, double textHeight, BravaFen.BravodexPoint point,
        UnitLinear unitLinear, bool flag3d)
    {
        // In plan mode the projected coordinates still go through Generate3D_Point, so they must
        // have at least three elements.
        var xy = flag3d ? point.XYZ : point.ProjXYZ;
        var alignment = Generate3D_Point(unitLinear, xy);
        // Offsets the anchor by one text height along negative Y.
        alignment.Add(0, -textHeight, 0);

        // Both alignment points are set to the same location, and the text is horizontally centred
        // on it.
        var dxfText =  new DxfText
        {
            AlignmentPoint1 = alignment,
            AlignmentPoint2 = alignment,
            Text = text,
            Layer = layer,
            Color = POIColor,
            LineWeight = -1,
            HorizontalAlignment = TextHorizontalAlignment.Middle,
            Height = textHeight
        };
        return dxfText;
    }

    protected DxfEntity GenerateCAD_Arc(DxfLayer layer, UnitLinear unitLinear,
        BravaFen.BravodexCircleFixedPointsResult arcResult, EntityColor colour)
    {
        // An arc needs a start, a second point and an end. With fewer than three, null is returned
        // so the caller draws segments instead.
        if (arcResult.ArcPoints.Count < 3)
        {
            Logger.Singleton.Error("BaseCadExporter.GenerateCAD_Arc", "Arc does not have at least 3 points");
            return null;
        }

        // GenerateCAD_Arc and GenerateCAD_Circle hand off to each other only on opposite values of
        // FlagFullCircle, so they can never recurse more than once.
        if (arcResult.FlagFullCircle)
        {
            Logger.Singleton.Warn("BaseCadExporter.GenerateCAD_Arc", "Arc is a full circle");
            return GenerateCAD_Circle(layer, unitLinear, arcResult, colour);
        }

        var firstPoint = arcResult.ArcPoints.First().ProjXYZ;
        var lastPoint = arcResult.ArcPoints.Last().ProjXYZ;
        // The second arc point serves as the intermediate point between start and end.
        var midPoint = arcResult.ArcPoints.Skip(1).First().ProjXYZ;
        var startPoint = Generate3D_Point(unitLinear, firstPoint);
        var endPoint = Generate3D_Point(unitLinear, lastPoint);
        var halfWayPoint = Generate3D_Point(unitLinear, midPoint);
        var radius = unitLinear.ConvertDouble(arcResult.Radius);

        var arc = new DxfArc { Layer = layer, LineWeight = -1, Color = colour };
        // If the library cannot fit an arc to these points and the radius, null is returned and
        // the caller falls back to segments.
        if (arc.InitializeFromThreePointsAndRadius(startPoint, halfWayPoint, endPoint, radius, true)) return arc;

        return null;
    }

    protected DxfEntity GenerateCAD_Circle(DxfLayer layer, UnitLinear unitLinear,
        BravaFen.BravodexCircleFixedPointsResult arcResult, EntityColor colour)
    {
        // An open arc passed here is redrawn as an arc, so the PathType tag and FlagFullCircle may
        // disagree without harm.
        if (!arcResult.FlagFullCircle)
        {
            Logger.Singleton.Warn("BaseCadExporter.GenerateCAD_Circle", "Circle is an Arc");
            return GenerateCAD_Arc(layer, unitLinear, arcResult, colour);
        }

        // The circle is always placed at the projected centre, because circles are built only in
        // plan mode.
        var xy = arcResult.CentrePoint.ProjXYZ;
        var point = Generate3D_Point(unitLinear, xy);
        var radius = unitLinear.ConvertDouble(arcResult.Radius);

        var circle = new DxfCircle(point, radius);
        circle.Layer = layer;
        circle.LineWeight = -1;
        circle.Color = colour;
        return circle;
    }

    /// <summary>
    /// Draws one radius from the centre CP to point P on the radii layer. It uses 3D coordinates
    /// when `flag3D` is set, otherwise the plan projection.
    /// </summary>
    protected DxfLine GenerateCAD_RadiusLine(DxfLayer layer, UnitLinear unit, BravaFen.BravodexPoint CP, BravaFen.BravodexPoint P,
        bool flag3D)
    {
        var xy = flag3D ? CP.XYZ : CP.ProjXYZ;
        var xy2 = flag3D ? P.XYZ : P.ProjXYZ;

        DxfLine line;
        if (flag3D)
            line = new DxfLine(Generate3D_Point(unit, xy), Generate3D_Point(unit, xy2));
        else
            line = new DxfLine(Generate2D_Point(unit, xy), Generate2D_Point(unit, xy2));

        line.Color = ArcRadiiColor;
        line.Layer = layer;
        line.LineWeight = -1;
        return line;
    }

    protected static Point2D Generate2D_Point(UnitLinear unit, double[] xy)
    {
        // Uses only the first two coordinates, each converted separately into the export unit.
        return new Point2D(unit.ConvertDouble(xy[0]), unit.ConvertDouble(xy[1]));
    }

    protected static Point3D Generate3D_Point(UnitLinear unit, params double[] xyz)
    {
        // `xyz` must hold at least three values. Each axis is converted separately, including Z.
        return new Point3D(unit.ConvertDouble(xyz[0]), unit.ConvertDouble(xyz[1]), unit.ConvertDouble(xyz[2]));
    }

    protected DxfModel GenerateCadModel(UnitLinear unit, BravaFen.BravodexResult result = null, bool flag3D = false)
    {
        var model = new DxfModel();
        // The header's English/Metric flag and InsUnits both come from the chosen export unit.
        model.Header.MeasurementUnits = unit.IsImperial ? MeasurementUnits.English : MeasurementUnits.Metric;
        model.Header.CreateUtcDateTime = _dateTimeService.UtcNow;
        model.Header.InsUnits = (DrawingUnits)(short)unit.DXFLengthUnit;


        var defaultView = DxfVPort.CreateActiveVPort();
        defaultView.Direction = new Vector3D(0, 0, 1);
        // Plan output looks straight down the Z axis, while 3D output uses an oblique direction so
        // depth is visible.
        if (flag3D) defaultView.Direction = new Vector3D(2, -1, 1);

        if (result != null)
        {
            float center_x;
            float center_y;
            float center_z;
            float viewer_height;
            float width;
            float height;
            
            if (flag3D)
            {
                // In 3D the view centres on the full box. In plan it centres on the 2D extent,
                // with Z fixed at 0.
                var bounds = result.GetBounds(MeasurementMode.MultiPath);

                center_x = bounds.X + bounds.Width / 2;
                center_y = bounds.Y + bounds.Height / 2;
                center_z = bounds.Z + bounds.Depth / 2;
                width = bounds.Width;
                height = bounds.Height;
                viewer_height = Math.Max(bounds.Width, Math.Max(bounds.Height, bounds.Depth));
            }
            else
            {
                var bounds = result.GetPlanBounds(MeasurementMode.MultiPath);
                
                center_x = bounds.X + bounds.Width / 2;
                center_y = bounds.Y + bounds.Height / 2;
                center_z = 0;
                width = bounds.Width;
                height = bounds.Height;
                viewer_height = Math.Max(bounds.Width, bounds.Height);
            }
            
            // The centre and view height are converted into export units. Width and height are
            // left unconverted because they are used only as a ratio.
            center_x = (float)unit.ConvertDouble(center_x);
            center_y = (float)unit.ConvertDouble(center_y);
            center_z = (float)unit.ConvertDouble(center_z);
            viewer_height = (float)unit.ConvertDouble(viewer_height);

            // Clamping to 0.001 stops a zero-size side from producing a zero or infinite ratio.
            // For example, a width of 0 against a height of 10 gives 0.001 / 10 = 0.0001.
            if (width < 0.001) width = 0.001f;
            if (height < 0.001) height = 0.001f;

            defaultView.Target = new Point3D(center_x, center_y, center_z);
            // The 1.5 factor leaves margin around the drawing. For example, a plan 20 × 10 has a
            // largest extent of 20, giving a view height of 30 after conversion.
            defaultView.Height = viewer_height * 1.5f;
            defaultView.AspectRatio = width / height;
            defaultView.ShowGrid = true;
            defaultView.GridDisplayBeyondLimits = true;
            defaultView.RenderMode = flag3D ? RenderMode.Wireframe : RenderMode.Classic2D;

            // The visual styles are registered in the model's dictionary only when a result is
            // supplied, and the viewport references whichever matches the mode.
            var basic = new DxfVisualStyle { Name = "Basic", Type = VisualStyleType.Basic };
            var hidden = new DxfVisualStyle { Name = "Wireframe", Type = VisualStyleType.Wireframe };
            model.DictionaryVisualStyle.Entries.Add(new DxfDictionaryEntry(basic.Name, basic));
            model.DictionaryVisualStyle.Entries.Add(new DxfDictionaryEntry(hidden.Name, hidden));
            defaultView.VisualStyle = flag3D ? hidden : basic;
        }

        // Clearing the ports first leaves this viewport as the model's only one.
        model.VPorts.Clear();
        model.VPorts.Add(defaultView);
        // The pattern uses DXF dash values: a 0.02 dash, a 0 dot and a -0.02 gap.
        model.LineTypes.Add(new DxfLineType(DOTTED_LINE, "Dotted .  .  .  .  .  .  .  .  .  .  .  .  .  .  .  .",
            new[] { 0.02, 0.0, -0.02 }));

        return model;
    }

    protected string SaveCadFileForExport(DxfModel model, string filename)
    {
        // `_fileSystem` comes from the base exporter. The file lands in its export folder under
        // the given name.
        var filePath = Path.Combine(_fileSystem.ExportPath, filename);

        // FileMode.Create overwrites any existing file with the same name. The using block closes
        // the stream before the path is returned.
        using (var fileStream = new FileStream(filePath, FileMode.Create))
        {
            if (ExportDXF)
                DxfWriter.Write(fileStream, model);
            else
                DwgWriter.Write(fileStream, model);
        }

        return filePath;
    }

    /// <summary>
    /// Holds no unmanaged resources. The only file stream is opened and closed inside
    /// SaveCadFileForExport.
    /// </summary>
    public override void Dispose()
    {
    }
}
