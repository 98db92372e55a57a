/*
 * Converts a measurement and its visible sub-layers into a DXF drawing, writes it to the export
 * folder and returns the saved path. GenerateDXF picks the export unit and builds an empty file
 * with one active viewport fitted to the result's bounds. It then calls GenerateDXF_Layer once per
 * visible layer, which walks the paths in order and turns each into lines, native arcs or circles,
 * radius lines, text labels and point entities. The 3D flag is passed through every helper and
 * selects full XYZ coordinates over projected ProjXYZ ones. Every coordinate passes through the
 * unit conversion before it reaches an entity, and subclasses only supply the public export entry
 * point and the flag.
 */
using System;
using System.Linq;

using System.IO;

using BravaFen;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Services;
using WW.Math;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Strings;
using IxMilia.Dxf;
using SolsaVel.Core.GarneRio.Models;
using IxMilia.Dxf.Tables;
using IxMilia.Dxf.Entities;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Utilities;
using ZalleVik;

namespace SolsaVel.Core.Exporters.DXF
{
    public abstract class BaseDxfExporter : BaseExporter
    {
        protected virtual bool Is2D => false;
        
        /// <summary>
        /// Lineweight passed to EnsureLayerExists for the main layers; LineWeight_Slim is used for
        /// the radii and POI layers. Both start at zero.
        /// </summary>
        protected short LineWeight = 0;
        private short LineWeight_Slim = 0;
        
        
        /// <summary>
        /// 24-bit RGB values assigned to Color24Bit. POIColor marks tagged points and their labels.
        /// IgnorePointColor marks ignore points and non-wall points on wall paths. DefaultColor is
        /// used when a layer has no usable colour, and ArcRadiiColor is used for radius lines.
        /// </summary>
        protected int POIColor = 0xFFFFA5;
        protected int IgnorePointColor = 0xA3D1BE;
        protected int DefaultColor = 0x0DD7B5;
        protected int ArcRadiiColor = 0x6070FF;

        /// <summary>
        /// Supplies the UTC creation timestamp written into the DXF header.
        /// </summary>
        private readonly IDateTimeService _dateTimeService;

        protected BaseDxfExporter(IFileSystem fileSystem, IDateTimeService dateTimeService) : base(fileSystem)
        {
            _dateTimeService = dateTimeService;
        }

        public override string MimeType => "image/vnd.dxf";

        public override string FileExtension => ".dxf";

        /// <summary>
        /// Returns the saved file path, or an empty string when there is nothing to draw; the
        /// subclasses treat the empty string as a failed export. flag3D selects full XYZ
        /// coordinates instead of projected ones in every helper.
        /// </summary>
        protected virtual string GenerateDXF(MeasurementResult result, bool flag3D, string filename)
        {
            
            // A single point cannot form a line, so fewer than two points produces no file at all.
            if (result is null || result.Result is null || result.Result.Points is null || result.Result.Points.Count < 2)
                return string.Empty;
            
            // Falls back to the first listed linear unit when the configured export unit id is not
            // found.
            var unit = Units.FindLinearWithID(MeasuringUnitsSettings.ExportId) ??
                           Units.ListLinearUnits.FirstOrDefault();
            
            var dxfFile = GenerateDxfFile( unit, result.Result, flag3D);
            
            // The top-level result is its own layer with index 0 and is skipped when hidden; its
            // sub-layers are still exported either way.
            if (result.Visible) {
                var baseLayerName = string.IsNullOrEmpty(result.Name) ? Localisation.Measurement_Layer_Base_Layer_Name_Default : result.Name;

                GenerateDXF_Layer(result.Result, dxfFile, unit, flag3D,
                    DxfExtensions.SanitiseLayerName(baseLayerName, 0), result.LayerColour);
            }

            if (result?.Layers?.Count > 0)
            {
                for (int i = 0; i < result.Layers.Count; i++)
                {
                    if (!result.Layers[i].Visible) continue;

                    // Unnamed sub-layers get a numbered default name starting at 1. For example,
                    // the third entry (i = 2) is formatted with 3, which matches the index passed
                    // to SanitiseLayerName.
                    var layerName = string.IsNullOrEmpty(result.Layers[i].Name)
                        ? string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, i + 1)
                        : result.Layers[i].Name;
                    
                    GenerateDXF_Layer(result.Layers[i].Result, dxfFile, unit, flag3D,
                        DxfExtensions.SanitiseLayerName(layerName, i+1), result.Layers[i].LayerColour);
                }
            }

            return SaveDxfFileForExport(dxfFile, filename);
        }

        
        /// <summary>
        /// Appends the entities for one result to dxfFile on the named layer. prevPointXYZ carries
        /// the last drawn point from one path to the next, so consecutive arc, wall and trace paths
        /// join into one continuous run of separate DxfLine entities. A Null path clears it, so the
        /// next path starts an unconnected run.
        /// </summary>
        protected void GenerateDXF_Layer(BravodexResult result, DxfFile dxfFile, UnitLinear unit, bool flag3D, string layerName, string layerColor = null)
        {
            // Create layer
            var layer = dxfFile.EnsureLayerExists(layerName, LineWeight);
            // Uses DefaultColor when layerColor is null or TryParseToColor yields no value.
            int layerColourInt = layerColor?.TryParseToColor() ?? DefaultColor; 
            
            // Loop through each path

            double[] prevPointXYZ = null;
            foreach (var path in result.Paths)
            {
               
                switch (path.PathType)
                {
                      
                    // ARC / CIRCLE: Arc is composed of many points, we cant use a simple line for 3d. Need to calculate radius, etc.
                    case BravodexPath.BravodexPathType.Arc:
                    case BravodexPath.BravodexPathType.Circle:

                        DxfEntity newArc = null;
                        // Native arcs and circles are only built in 2D, since those builders read
                        // projected coordinates. In 3D newArc stays null and the arc is always
                        // drawn as segments through its points.
                        if (!flag3D)
                        {
                            
                            if (path.PathType == BravodexPath.BravodexPathType.Arc)
                                newArc = GenerateDXF_Arc(layer, unit, path.ArcResult, layerColourInt );
                            else
                                newArc = GenerateDXF_Circle(layer, unit, path.ArcResult, layerColourInt );
                        }
                        
                        // GenerateDXF_Arc and GenerateDXF_Circle return null when an arc has fewer
                        // than three points or the three-point fit fails, which leads to the
                        // segment fallback below.
                        if (newArc != null) dxfFile.Entities.Add(newArc);
                        else
                        {
                            // could not generate a native arc, so to be safe we generate lines for the arc 
                            foreach (var arcPoint in path.ArcResult.ArcPoints)
                            {
                                // The first arc point joins to the end of the previous path when
                                // there is one; otherwise it only seeds prevPointXYZ.
                                if (prevPointXYZ != null)
                                {
                                    var pointXYZ = flag3D ? arcPoint.XYZ : arcPoint.ProjXYZ;
                                    var nextLine = new DxfLine(GenerateDXF_Point(unit, prevPointXYZ), GenerateDXF_Point(unit, pointXYZ))
                                        { Color24Bit = layerColourInt, Layer = layer.Name, LineweightEnumValue = -2};
                                    dxfFile.Entities.Add(nextLine);
                                    prevPointXYZ = pointXYZ;
                                }
                                else
                                    prevPointXYZ = flag3D ? arcPoint.XYZ : arcPoint.ProjXYZ;
                            }
                        }
                        // Radius lines go on a separate thin layer whose name is derived from the
                        // layer name.
                        var radiusLayer = dxfFile.EnsureLayerExists(layerName.RadiiLayerName(), LineWeight_Slim);
                        
                        // Draw the radius lines
                        var firstRadiusLine = GenerateDXF_RadiusLine(radiusLayer, unit, path.ArcResult.CentrePoint, path.ArcResult.ArcPoints.First(), flag3D);
                        // First and Last throw on an empty sequence, so ArcPoints must hold at
                        // least one point here. A circle gets one radius line, while an arc gets
                        // lines to both of its ends.
                        var lastRadiusLine = GenerateDXF_RadiusLine(radiusLayer, unit, path.ArcResult.CentrePoint, path.ArcResult.ArcPoints.Last(), flag3D);
                        
                        dxfFile.Entities.Add(firstRadiusLine);
                        if (path.PathType == BravodexPath.BravodexPathType.Arc)
                            dxfFile.Entities.Add(lastRadiusLine);
                        
                        // Update PrevPoint with XYZ info
                       prevPointXYZ = flag3D ? path.LastPoint.XYZ : path.LastPoint.ProjXYZ;
                        break;
                        
                    // SLOPE, REMOTES, HORIZONTAL: Points exist along a path in a single plane
                    case BravodexPath.BravodexPathType.StraightLine:
                    // StraightLine and LastLeg draw one line from the path's first point to its
                    // last and do not join to the previous path's end. They still leave
                    // prevPointXYZ at their end for the next path.
                    case BravodexPath.BravodexPathType.LastLeg:
                        prevPointXYZ = flag3D ? path.FirstPoint.XYZ : path.FirstPoint.ProjXYZ;
                       
                        var endXYZ = flag3D ? path.LastPoint.XYZ : path.LastPoint.ProjXYZ;
                        var line = new DxfLine(GenerateDXF_Point(unit, prevPointXYZ), GenerateDXF_Point(unit, endXYZ))
                            { Color24Bit = layerColourInt, Layer = layer.Name, LineweightEnumValue = -2};
                        dxfFile.Entities.Add(line);
                        
                        prevPointXYZ = endXYZ;
                        break;
                        
                    case BravodexPath.BravodexPathType.Wall:
                        // Wall points are chained in order, and the first one joins to the end of
                        // the previous path when one exists.
                        foreach (var wallPoint in path.WallPoints)
                        {
                            if (prevPointXYZ != null)
                            {
                                var pointXYZ = flag3D ? wallPoint.XYZ : wallPoint.ProjXYZ;
                                var nextLine = new DxfLine(GenerateDXF_Point(unit, prevPointXYZ), GenerateDXF_Point(unit, pointXYZ))
                                        { Color24Bit = layerColourInt, Layer = layer.Name, LineweightEnumValue = -2};
                                    dxfFile.Entities.Add(nextLine);
                                    prevPointXYZ = pointXYZ;
                            }
                            else
                                prevPointXYZ = flag3D ? wallPoint.XYZ : wallPoint.ProjXYZ;

                        }

                        break;
                   
                    case BravodexPath.BravodexPathType.Dot2Dot:
                    case BravodexPath.BravodexPathType.Trace:
                    case BravodexPath.BravodexPathType.SmoothTrace:

                        // Points that fail the test below are skipped without breaking the chain,
                        // so the line runs from the last accepted point to the next accepted one.
                        foreach (BravodexPoint point in path.m_Points)
                        {
                            // Operator precedence makes this IsDefaultPoint() || (IsFlightPoint()
                            // && the path is Trace or SmoothTrace). Default points count on all
                            // three path types, but flight points only on traces, so a flight
                            // point on a Dot2Dot path is skipped.
                            if ((point.IsDefaultPoint() == true || point.IsFlightPoint() && (path.PathType==BravodexPath.BravodexPathType.Trace || path.PathType==BravodexPath.BravodexPathType.SmoothTrace)))
                            {
                                if (prevPointXYZ != null)
                                {
                                    var pointXYZ = flag3D ? point.XYZ : point.ProjXYZ;
                                    var nextLine = new DxfLine(GenerateDXF_Point(unit, prevPointXYZ), GenerateDXF_Point(unit, pointXYZ))
                                        { Color24Bit = layerColourInt, Layer = layer.Name, LineweightEnumValue = -2};
                                    dxfFile.Entities.Add(nextLine);
                                    prevPointXYZ = pointXYZ;
                                }
                                else
                                    prevPointXYZ = flag3D ? point.XYZ : point.ProjXYZ;
                            }
                            
                            else continue;
                        }
                       
                        break;
                       
                    case BravodexPath.BravodexPathType.Null:
                    default:
                        prevPointXYZ = null;  // break "linked" path into pieces
                        break;
                }

                // Labels and point markers are added after each path's geometry, for every path
                // type including Null.
                AddPOILabels(result, dxfFile, unit, flag3D, path, layerName);
                
                // Ignore, default and wall points each get a point entity; GenerateCADPoint may
                // still drop ignore points depending on settings.
                var specialPoints = from x in path.m_Points where (x.IsIgnoreOrDefaultOrWallPoint()) select x;
                foreach (var specialPoint in specialPoints)
                       GenerateCADPoint(layerName, path, dxfFile, unit, specialPoint, flag3D, layerColourInt);
                    
            }
        }

        /// <summary>
        /// Adds one point entity for point, choosing its layer and colour by priority: an ignore
        /// point first, then a tagged point when labelling is on, then the base layer.
        /// </summary>
        protected void GenerateCADPoint(string layerName, BravodexPath path, DxfFile dxfFile, UnitLinear unit, BravodexPoint point, bool flag3D, int colour)
        {
            // Skip Ignore points?
            if (point.IsIgnorePoint() && ConfigureCADSettings.CadIgnorePoints != CadIgnorePoints.On) return;
            
            // With labelling off, tagged points stay on the base layer and keep the normal colour.
            string adjustedLayerName = point.IsIgnorePoint() ? layerName.IgnorePointsLayerName() : 
                (!string.IsNullOrEmpty(point.UserTag) && ConfigureCADSettings.CadLabelPoints == CadLabelPoints.On) ? layerName.PoiLayerName() :
                layerName;

            // Example: an untagged default point on a Wall path is not a wall point, so it stays
            // on the base layer but takes IgnorePointColor. The same point on a trace path takes
            // the layer colour.
            int adjustedColor = point.IsIgnorePoint() ? IgnorePointColor :
                (!string.IsNullOrEmpty(point.UserTag) && ConfigureCADSettings.CadLabelPoints == CadLabelPoints.On) ? POIColor :
                path?.PathType == BravodexPath.BravodexPathType.Wall && !point.IsWallPoint() ? IgnorePointColor :
                colour;
            
                
                double[] nextPointXYZ =  flag3D ? point.XYZ : point.ProjXYZ;
                var specialPoint = new DXFLegacyPoint(GenerateDXF_Point(unit, nextPointXYZ))
                {
                    Layer = adjustedLayerName,
                    Color24Bit = adjustedColor
                };
                dxfFile.Entities.Add(specialPoint);
        }
        
        /// <summary>
        /// Writes a text label for each tagged point of path, but only when labelling is enabled.
        /// </summary>
        private void AddPOILabels(BravodexResult result, DxfFile dxfFile, UnitLinear unit, bool flag3D, BravodexPath path, string layerName)
        {
            if (ConfigureCADSettings.CadLabelPoints != CadLabelPoints.On) return;
            
            
            var bounds = result.GetPlanBounds();
            // Text height is one fiftieth of the whole result's plan height, so a plan 10 tall
            // gives 0.2 before unit conversion. Labels therefore scale with the drawing rather
            // than the path, and the plan bounds are used in 3D as well.
            var stringHeight = (float) bounds.Height / 50;
            var textHeight = unit.ConvertDouble(stringHeight);
            var poiLayerName = layerName.PoiLayerName();

            foreach (var point in path.m_Points.Where(x => !String.IsNullOrEmpty(x.UserTag)))
            {
                // Requested inside the loop, so the POI layer is only requested when the path has
                // at least one tagged point.
                var targetLayer = dxfFile.EnsureLayerExists(poiLayerName, LineWeight_Slim);
                var dxfPOI = GenerateDXF_POI(targetLayer, point.UserTag, textHeight, point, unit, flag3D);

                dxfFile.Entities.Add(dxfPOI);
            }
        }

        /// <summary>
        /// Draws a line from the arc centre CP to point P in ArcRadiiColor on the given layer.
        /// </summary>
        protected DxfLine GenerateDXF_RadiusLine(DxfLayer layer, UnitLinear unit, BravodexPoint CP, BravodexPoint P, bool flag3D)
        {
            var ptC = flag3D ? CP.XYZ : CP.ProjXYZ;
            var ptP = flag3D ? P.XYZ : P.ProjXYZ;
            
            var line = new DxfLine(GenerateDXF_Point(unit, ptC), GenerateDXF_Point(unit, ptP))
            {
                Layer = layer.Name, Color24Bit = ArcRadiiColor,
                LineweightEnumValue = -2
            };

            return line;
        }
        
        /// <summary>
        /// Places the label one text height below the point and centres it horizontally on it.
        /// </summary>
        protected DxfText GenerateDXF_POI(DxfLayer layer, string poiName, double textHeight, BravodexPoint point, UnitLinear unitLinear, bool flag3d)
        {
            
            double[] pointXYZ = flag3d ? point.XYZ : point.ProjXYZ;
            var pointLocation = GenerateDXF_Point(unitLinear, pointXYZ);
            pointLocation += new DxfPoint(0,-textHeight,0);

            // Location and SecondAlignmentPoint get the same point because DXF text that is not
            // left-justified is positioned by its second alignment point.
            var dxfString = new DxfText()
            {
                Location = pointLocation,
                SecondAlignmentPoint = pointLocation,
                Value = poiName,
                Layer = layer.Name,
                Color24Bit = POIColor,
                LineweightEnumValue = -2,
                HorizontalTextJustification = DxfHorizontalTextJustification.Middle,
                TextHeight = textHeight
            };

            return dxfString;
        }
        
        /// <summary>
        /// Builds a native DXF arc from the first, second and last projected arc points and the
        /// converted radius. It returns null when the fit fails, so the caller draws segments
        /// instead.
        /// </summary>
        protected DxfEntity GenerateDXF_Arc(DxfLayer layer, UnitLinear unitLinear, BravodexCircleFixedPointsResult arcResult, int colour)
        {
            
            // Three points are the minimum needed to define an arc.
            if (arcResult.ArcPoints.Count < 3)
            {
                Logger.Singleton.Error("BaseDxfExporter.GenerateDXF_Arc", $"Arc does not have at least 3 points");
                return null;
            }
            
            // A full circle has no start or end angle, so it is drawn as a circle.
            // GenerateDXF_Circle only sends work back here when this flag is false, so the two
            // methods cannot call each other in a loop.
            if (arcResult.FlagFullCircle)
            {
                Logger.Singleton.Warn("BaseDxfExporter.GenerateDXF_Arc", $"Arc is a full circle");
                return GenerateDXF_Circle(layer, unitLinear, arcResult, colour);
            }
            
            var firstXYZ = arcResult.ArcPoints.First().ProjXYZ;
            var lastXYZ = arcResult.ArcPoints.Last().ProjXYZ;
            var secondXYZ = arcResult.ArcPoints.Skip(1).First().ProjXYZ;

            Point3D arc_pointA = GenerateWW_Point(unitLinear, firstXYZ);
            Point3D arc_pointW = GenerateWW_Point(unitLinear, lastXYZ);
            Point3D arc_pointB = GenerateWW_Point(unitLinear, secondXYZ);
            // Points and radius are converted with the same unit, so the fitted centre and radius
            // are already in export units.
            var radius = unitLinear.ConvertDouble(arcResult.Radius);
                             
            var newArc = new DxfArc()
            {
                Layer = layer.Name,
                LineweightEnumValue = -2,
                Color24Bit = colour,
            };

            var buildArc = new WW.Cad.Model.Entities.DxfArc();

            if (buildArc.InitializeFromThreePointsAndRadius(arc_pointA, arc_pointB, arc_pointW, radius,true))
            {
                // Converts the builder's angles from radians to degrees for the DXF arc; for
                // example, π/2 becomes 90.
                newArc.StartAngle = buildArc.StartAngle * (180.0 / Math.PI);
                newArc.EndAngle = buildArc.EndAngle * (180.0 / Math.PI);
                newArc.Center = new DxfPoint(buildArc.Center.X, buildArc.Center.Y, buildArc.Center.Z);
                newArc.Radius = buildArc.Radius;
                
                return newArc;
            }
            else
                return null; // Default to draw the arc with points
        }
        
         /// <summary>
         /// Builds a native circle around the projected centre point with the converted radius, and
         /// passes anything that is not a full circle to GenerateDXF_Arc.
         /// </summary>
         protected DxfEntity GenerateDXF_Circle(DxfLayer layer, UnitLinear unitLinear, BravodexCircleFixedPointsResult arcResult, int colour)
        {
            if (arcResult.FlagFullCircle == false)
            {
                // It's not a circle
                Logger.Singleton.Warn("BaseDxfExporter.GenerateDXF_Circle", $"Circle is an Arc");
                return GenerateDXF_Arc(layer, unitLinear, arcResult, colour);
            }
            
            var centerXYZ = arcResult.CentrePoint.ProjXYZ;
            DxfPoint centerPoint = GenerateDXF_Point(unitLinear, centerXYZ);
           
            var radius = unitLinear.ConvertDouble(arcResult.Radius);
            
            return new DxfCircle(centerPoint, radius)
            {
                Layer = layer.Name,
                LineweightEnumValue = -2,
                Color24Bit = colour
            };
        }
        

        /// <summary>
        /// Each coordinate array must hold at least X, Y and Z, and each of these is converted
        /// separately into the export unit.
        /// </summary>
        protected static DxfPoint GenerateDXF_Point(UnitLinear unit, double[] xyz) => new(unit.ConvertDouble(xyz[0]), unit.ConvertDouble(xyz[1]), unit.ConvertDouble(xyz[2]));
        protected static DxfVertex GenerateDXF_Vertex(UnitLinear unit, double[] xyz) => new(GenerateDXF_Point(unit, xyz));
        protected static Point3D GenerateWW_Point(UnitLinear unit, double[] xyz) => new(unit.ConvertDouble(xyz[0]), unit.ConvertDouble(xyz[1]), unit.ConvertDouble(xyz[2]));

        /// <summary>
        /// Creates an empty R2004 DXF file whose header units match unit and whose single *ACTIVE
        /// viewport looks at result. Without a result, the viewport keeps its default target and
        /// height.
        /// </summary>
        protected DxfFile GenerateDxfFile(UnitLinear unit, BravodexResult result = null, bool flag3D = false)
        {
            DxfFile dxfFile = new DxfFile();

            // Remove Default Entities
            dxfFile.Layers.Clear();  
            dxfFile.Header.SetDefaults();
            
            dxfFile.Header.Version = DxfAcadVersion.R2004;
            dxfFile.Header.DrawingUnits = unit.IsImperial ? DxfDrawingUnits.English : DxfDrawingUnits.Metric;
            dxfFile.Header.CreationDateUniversal = _dateTimeService.UtcNow;
            dxfFile.Header.DefaultDrawingUnits = unit.DXFLengthUnit;
            
            // Clean up default entities
            dxfFile.ViewPorts.Clear();
            
            // Create viewport
            DxfViewPort activeViewPort = new DxfViewPort("*ACTIVE");
            // 2D looks straight down the Z axis, while 3D uses an oblique direction so that depth
            // is visible.
            activeViewPort.ViewDirection = new DxfVector(0.0, 0.0, 1.0);
            if (flag3D)
            {
                activeViewPort.ViewDirection = new DxfVector(2.0, 1.0, 1.0);
            }

            // The view is centred on the result's bounds: in 3D on the full box, and in 2D on the
            // plan with Z set to zero.
            if (result != null)
            {
                float centerX = 0;
                float centerY = 0;
                float centerZ = 0;
                float maxD = 1;
                
                if (flag3D)
                {
                    var bounds = result.GetBounds();
                    
                    centerX = bounds.X + bounds.Width / 2;
                    centerY = bounds.Y + bounds.Height / 2;
                    centerZ = bounds.Z + bounds.Depth / 2;
                    maxD = Math.Max(bounds.Width, Math.Max(bounds.Height, bounds.Depth));
                }
                else
                {
                    var bounds = result.GetPlanBounds();
                    centerX = bounds.X + bounds.Width / 2;
                    centerY = bounds.Y + bounds.Height / 2;
                    centerZ = 0;
                    maxD = Math.Max(bounds.Height, bounds.Width);
                }
                
                // Adjust units to match bounding box
                centerX = (float) unit.ConvertDouble(centerX);
                centerY = (float) unit.ConvertDouble(centerY);
                centerZ = (float) unit.ConvertDouble(centerZ);
                maxD = (float) unit.ConvertDouble(maxD);

                activeViewPort.GridOn = true;   
                activeViewPort.TargetViewPoint = new DxfPoint(centerX, centerY, centerZ);
                // The view height is 1.4 times the largest extent, leaving a margin. For example,
                // a plan 20 wide and 10 tall gives maxD 20 and a view height of 28, both after
                // conversion into export units.
                activeViewPort.ViewHeight = maxD * 1.4f;
                activeViewPort.RenderMode = flag3D ? DxfViewRenderMode.Wireframe : DxfViewRenderMode.Classic2D;
            }
            
            dxfFile.ViewPorts.Add(activeViewPort);
            return dxfFile;
        }

        /// <summary>
        /// Writes file into the export folder under filename, replacing any existing file there,
        /// and returns the full path.
        /// </summary>
        protected string SaveDxfFileForExport(DxfFile file, string filename)
        {
            
            var location = Path.Combine(_fileSystem.ExportPath, filename);
            using (FileStream fs = new FileStream(location, FileMode.Create))
            {
                file.Save(fs, true);
            }

            return location;
        }
    }
}
