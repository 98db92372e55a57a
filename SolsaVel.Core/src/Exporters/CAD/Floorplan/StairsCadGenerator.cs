/*
 * Draws the stair openings of a floorplan into a DXF model as a three-tread symbol with a
 * direction arrow, on a light blue "Stairs" layer. RestoreFromBundle must run before Build for
 * stored orientations and feature types to apply. It clears two per-id caches and refills them
 * from the bundle data for every stair opening found in the plan's rooms. Build then walks the
 * plan's walls, adds feature mitres for each stair, and draws it through GenerateStaircase. A
 * stair with no cached orientation defaults to UpLeft, and every feature type draws the default
 * staircase.
 */
using SolsaVel.Core.Exporters.CAD;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Utilities;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Math;
using Vector2 = System.Numerics.Vector2;

namespace SolsaVel.Core.Exporters.CAD.Floorplan
{
    public class StairsCadGenerator : FloorDetailCadGenerator
    {
        /// <summary>
        /// Orientation per stair id, filled only by RestoreFromBundle; ids with no stored
        /// orientation are absent.
        /// </summary>
        private readonly Dictionary<int, StairsOrientation> _stairOrientations = new Dictionary<int, StairsOrientation>();
        private readonly Dictionary<int, FloorPlanFeatureType> _stairTypes = new Dictionary<int, FloorPlanFeatureType>();

        private static EntityColor StairsColor = EntityColors.LightBlue;
        
        public override void RestoreFromBundle(FloorplanInformation data, FloorPlan plan)
        {
            // Clearing first keeps entries from a previously restored plan out of this one.
            _stairOrientations.Clear();
            _stairTypes.Clear();
            
            // A null plan, null room list or null wall list yields an empty sequence instead of
            // throwing.
            var allStairs = plan?.Rooms?.SelectMany(room => room?.Walls?.OfType<StairOpening>() ?? Enumerable.Empty<StairOpening>())
                            ?? Enumerable.Empty<StairOpening>();
            foreach (var stairs in allStairs)
            {
                // When data is null the result is null, so nothing is cached for this stair.
                var orientation = data?.GetStairOrientation(stairs);
                if (orientation.HasValue) 
                    _stairOrientations.Update(stairs.Id, orientation.Value);
                var stairsType = data?.GetWallType(stairs);
                if (stairsType.HasValue) 
                    _stairTypes.Update(stairs.Id, stairsType.Value);
            }
        }

        public override void Build(FloorPlan floorPlan, FloorplanInformation information, DxfModel model)
        {
            base.Build(floorPlan, information, model);
            
            var allStairs = floorPlan.Walls.OfType<StairOpening>().ToList();
            if (!allStairs.Any()) return;

            var layer = model.EnsureLayerExists("Stairs", LineWeight);
            layer.Color = StairsColor.ToColor();
            
            foreach (var stairs in allStairs)
            {
                AddFeatureMitres(model, layer, stairs);
                
                // Every type, including an unknown one, falls through to the default staircase
                // drawing.
                switch (GetStairsType(stairs))
                {
                    case FloorPlanFeatureType.Stairs_Default:
                    default: GenerateStaircase(model, layer, stairs); break;
                }
            }
        }
        
        private FloorPlanFeatureType? GetStairsType(StairOpening stairs)
        {
            if (stairs == null) return null;
            if (_stairTypes.TryGetValue(stairs.Id, out var type))
                return type;
            // A stair with no cached type counts as the default type.
            return FloorPlanFeatureType.Stairs_Default;
        }

        private void GenerateStaircase(DxfModel model, DxfLayer layer, StairOpening stairs)
        {
            // Openings without a start position are not drawn.
            if (!stairs.StartXy.HasValue) return;
            float width  = stairs.Thickness;
            // The symbol spans half the thickness on one side of the start-end line and three
            // thicknesses on the other.
            float height = stairs.Thickness * 3;
            
            short weight = -1;
            var orientation = _stairOrientations.GetValueOrDefault(stairs.Id, StairsOrientation.UpLeft);
            var flip = orientation is StairsOrientation.DownLeft or StairsOrientation.DownRight;
            
            var start = GetStart(stairs);
            var end = GetEnd(stairs);
            var delta = end - start;

            // This is a unit vector at right angles to the run. p1 and p3 lie width/2 along it,
            // and p2 and p4 lie 3*width against it. For example, a thickness of 0.2 gives points
            // 0.1 to one side and 0.6 to the other.
            var perp = Vector2.Normalize(-delta.Perpendicular());

            var p1 = start + perp * width / 2;
            var p2 = start - perp * height;
            AddLine(p1, p2, model, layer, StairsColor, weight, "");

            var p3 = end + perp * width / 2;
            var p4 = end - perp * height;
            AddLine(p3, p4, model, layer, StairsColor, weight, "");

            // p5/p6 and p7/p8 split the side lines into thirds, so with the two end lines four
            // parallel tread lines are drawn.
            var p5 = p1 + (p2 - p1) / 3;
            var p6 = p3 + (p4 - p3) / 3;
            
            var p7 = p1 + 2 * (p2 - p1) / 3;
            var p8 = p3 + 2 * (p4 - p3) / 3;
            
            AddLine(p1, p3, model, layer, StairsColor, weight, "");
            AddLine(p5, p6, model, layer, StairsColor, weight, "");
            AddLine(p7, p8, model, layer, StairsColor, weight, "");
            AddLine(p2, p4, model, layer, StairsColor, weight, "");
            
            // The arrow ends start at the midpoints of the first and last tread lines, and each is
            // moved a quarter width inward toward the other.
            var arrowLocation1 = p1 + (p3 - p1) / 2;
            var arrowLocation2 = p2 + (p4 - p2) / 2;
            
            arrowLocation1 -= perp * width / 4;
            arrowLocation2 += perp * width / 4;
            
            // DownLeft and DownRight swap the two ends, reversing the arrow direction.
            AddArrow(flip ? arrowLocation2 : arrowLocation1,
                     flip ? arrowLocation1 : arrowLocation2,
                     model, layer, StairsColor, 20);
        }
    }
}
