/*
 * Exports the plain walls of every room in a floorplan into a DXF model on a "Walls" layer, as
 * either a filled hatch or a closed outline depending on the CAD wall-format setting. Build runs
 * the base generator and gathers the walls that IsJustAWall accepts across all rooms. It passes
 * each one to AddWall, which converts the outline points to the export unit and picks the entity
 * type. The two static builders take ready-made points and a layer, so they can be called without
 * an instance.
 */
using SolsaVel.Core.Exporters.CAD;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Settings;
using SytaRia.Model.Outputs;
using System.Linq;
using System.Numerics;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Math;
using SytaRia.Model.Outputs.Walls;

namespace SolsaVel.Core.Exporters.CAD.Floorplan
{
    public class WallCadGenerator : FloorDetailCadGenerator
    {
        public override void Build(SytaRia.Model.Outputs.FloorPlan floorPlan, FloorplanInformation information, DxfModel model)
        {
            base.Build(floorPlan, information, model);

            var layer = model.EnsureLayerExists("Walls", LineWeight);
            layer.Color = DefaultColor.ToColor();

            var walls = floorPlan.Rooms.SelectMany(room => 
                                                       room.Walls.Where(w => w.IsJustAWall())
                                                          );

            foreach (var wall in walls) AddWall(wall, layer, model);
        }
        
        private void AddWall(Wall wall, DxfLayer layer, DxfModel model)
        {
            if (wall == null) return;
            
            var points = wall.Outline.Select(p => p.ToPoint2D(Unit)).ToArray();
            // Any format other than Filled or Outline yields null, and nothing is added for that
            // wall.
            var entity = ConfigureCADSettings.CadFloorplanWallFormat switch
                             {
                                 CadFloorplanWallFormat.Filled => GenerateSolidWall(points, layer),
                                 CadFloorplanWallFormat.Outline => GenerateOutlineWall(points, layer),
                                 _ => null,
                             };
            if (entity != null) model.Entities.Add(entity);
        }
        
        public static DxfEntity GenerateSolidWall(Point2D[] points, DxfLayer layer)
        {
            var hatch = new DxfHatch { Color = DefaultColor, Layer = layer };
            // The polyline is flagged closed, so the hatch edge runs from the last point back to
            // the first.
            var path = new DxfHatch.BoundaryPath(BoundaryPathType.Polyline)
            {
                IsNotClosed = false,
                PolylineData = new DxfHatch.BoundaryPath.Polyline(true, points)
            };
            hatch.BoundaryPaths.Add(path);
            return hatch;
        }
        
        public static DxfEntity GenerateOutlineWall(Point2D[] points, DxfLayer layer)
        {
            // Outline mode draws only the wall perimeter, as a closed 2D polyline in the default
            // colour.
            return new DxfPolyline2D(points)
            {
                Color = DefaultColor, Layer = layer, LineWeight = -1, Closed = true,
            };
        }
    }
}
