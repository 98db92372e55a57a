/*
 * Fills each coloured room of a floorplan with a solid hatch on a "RoomColors" layer of a DXF
 * model. Build runs the base generator, then stops unless the CAD room-colour setting is On and
 * the information holds at least one colour. Rooms with no entry for their id in the colour map
 * are skipped. Each hatch uses the room outline as a closed polyline boundary and sits slightly
 * below zero elevation.
 */
using SolsaVel.Core.Exporters.CAD;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Settings;
using SytaRia.Model.Outputs;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Math;
using Vector2 = System.Numerics.Vector2;
using DxfModel = WW.Cad.Model.DxfModel;
using SkiaSharp;

namespace SolsaVel.Core.Exporters.CAD.Floorplan
{
    public class RoomOutlineCadGenerator : FloorDetailCadGenerator
    {
        public override void Build(SytaRia.Model.Outputs.FloorPlan floorPlan, FloorplanInformation information, DxfModel model)
        {
            base.Build(floorPlan, information, model);

            if (ConfigureCADSettings.CadRoomColors != CadRoomColors.On) return;
            var colors = information.RoomColours;
            if (!colors.Any()) return;
            var layer = model.EnsureLayerExists("RoomColors", LineWeight);
            foreach (var room in floorPlan.Rooms)
                GenerateOutline(room, model, layer, colors);
        }
        
        private void GenerateOutline(Room room, DxfModel model, DxfLayer layer, Dictionary<int, string> colors)
        {
            // Comparing the null-conditional result with true skips the room both when the map is
            // null and when it lacks this room's id.
            if (colors?.ContainsKey(room.Id) != true) return;
            var colorString = colors[room.Id];
            var color = SKColor.Parse(colorString);
            // Only red, green and blue are passed on, so any alpha in the parsed colour string is
            // dropped.
            var entityColor = EntityColor.CreateFromRgb(color.Red, color.Green, color.Blue);
            // The elevation is -0.25 in metric units, converted to the export unit, which places
            // the fills just below zero height.
            var hatch = new DxfHatch { Color = entityColor, Layer = layer, ElevationPoint = new Point3D(0, 0, Unit.ConvertDouble(-0.25)) };
            var path = new DxfHatch.BoundaryPath(BoundaryPathType.Polyline)
            {
                IsNotClosed = false,
                PolylineData = new DxfHatch.BoundaryPath.Polyline(true, room.Outline.Select(p => p.ToPoint2D(Unit)).ToArray())
            };
            hatch.BoundaryPaths.Add(path);
            model.Entities.Add(hatch);
        }
    }
}
