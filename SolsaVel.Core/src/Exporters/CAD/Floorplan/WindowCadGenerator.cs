/*
 * Draws the windows of a floorplan into a DXF model as a double-line pane symbol on a light blue
 * "Windows" layer. RestoreFromBundle should run before Build: it clears two per-id caches and
 * refills them with orientation and feature type from the bundle data for every window in the
 * plan's rooms. Build adds feature mitres for each window and draws it through
 * GenerateDoubleWindow. That method applies the cached orientation, or Out when none is stored,
 * and delegates to GenerateWindowPane. The pane method is public and takes explicit endpoints and
 * an orientation, so it never reads the caches.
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
using Window = SytaRia.Model.Outputs.Walls.Window;

namespace SolsaVel.Core.Exporters.CAD.Floorplan
{
    public class WindowCadGenerator : FloorDetailCadGenerator
    {
        /// <summary>
        /// Orientation per window id; windows with no stored orientation are drawn as Out.
        /// </summary>
        private readonly Dictionary<int, WindowOrientation> _windowOrientations = new Dictionary<int, WindowOrientation>();
        private readonly Dictionary<int, FloorPlanFeatureType> _windowTypes = new Dictionary<int, FloorPlanFeatureType>();

        private static EntityColor WindowColor = EntityColors.LightBlue;

        public override void RestoreFromBundle(FloorplanInformation data, FloorPlan plan)
        {
            // The caches are cleared before refilling so values from an earlier plan do not carry
            // over.
            _windowOrientations.Clear();
            _windowTypes.Clear();
            
            // A null plan, null room list or null wall list produces an empty sequence rather than
            // an exception.
            var allWindows = plan?.Rooms?.SelectMany(room => room?.Walls?.OfType<SytaRia.Model.Outputs.Walls.Window>() ?? Enumerable.Empty<SytaRia.Model.Outputs.Walls.Window>())
                             ?? Enumerable.Empty<SytaRia.Model.Outputs.Walls.Window>();
            foreach (var window in allWindows)
            {
                var orientation = data?.GetWindowOrientation(window);
                if (orientation.HasValue) 
                    _windowOrientations.Update(window.Id, orientation.Value);
                var windowType = data?.GetWallType(window);
                if (windowType.HasValue) 
                    _windowTypes.Update(window.Id, windowType.Value);
            }
        }

        public override void Build(FloorPlan floorPlan, FloorplanInformation information, DxfModel model)
        {
            base.Build(floorPlan, information, model);
            
            var allWindows = floorPlan.Walls.OfType<Window>().ToList();
            if (!allWindows.Any()) return;

            var layer = model.EnsureLayerExists("Windows", LineWeight);
            layer.Color = WindowColor.ToColor();
            
            foreach (var window in allWindows)
            {
                AddFeatureMitres(model, layer, window);
                // Every feature type, including an unknown one, ends in the default double-window
                // drawing.
                switch (GetWindowType(window))
                {
                    case FloorPlanFeatureType.Window_DoubleOpening:
                    default: GenerateDoubleWindow(model, layer, window); break;
                }
            }
        }
        
        private FloorPlanFeatureType? GetWindowType(Window window)
        {
            if (window == null) return null;
            if (_windowTypes.TryGetValue(window.Id, out var type))
                return type;
            return FloorPlanFeatureType.Window_DoubleOpening;
        }

        private void GenerateDoubleWindow(DxfModel model, DxfLayer layer, Window window)
        {
            // Windows without a start position are not drawn.
            if (!window.StartXy.HasValue) return;
            var start = GetStart(window);
            var end = GetEnd(window);
            var orientation = _windowOrientations.GetValueOrDefault(window.Id, WindowOrientation.Out);
            GenerateWindowPane(model, layer, window,  start, end, orientation);
        }

        public void GenerateWindowPane(DxfModel model, DxfLayer layer, Wall window, Vector2 startPoint, Vector2 endPoint, WindowOrientation orientation)
        {
            float width  = window.Thickness;
            short weight = -1;

            var delta = endPoint - startPoint;
            // Unit normal to the window run, used to offset lines across the wall thickness.
            var perp = Vector2.Normalize(delta.Perpendicular());

            // These are end caps drawn across the thickness at both ends. For example, a thickness
            // of 0.3 gives caps reaching 0.15 to either side of the run.
            var p1 = startPoint - perp * width / 2;
            var p2 = startPoint + perp * width / 2;
            AddLine(p1, p2, model, layer, WindowColor, weight);
                
            var p3 = endPoint - perp * width / 2;
            var p4 = endPoint + perp * width / 2;
            AddLine(p3, p4, model, layer, WindowColor, weight);
                
            // Two long lines along the wall faces, at -width/2 and +width/2, join the cap ends
            // into a rectangle.
            var p5 = startPoint - perp * (width / 2);
            var p6 = endPoint - perp * (width / 2);
            AddLine(p5, p6, model, layer, WindowColor, weight);
                
            var p7 = startPoint + perp * (width / 2);
            var p8 = endPoint + perp * (width / 2);
            AddLine(p7, p8, model, layer, WindowColor, weight);
            
            // The pane line sits an eighth of the thickness off the centre line: toward +perp for
            // Out and toward -perp for In, and any other value acts like Out. For example, a
            // thickness of 0.4 puts it 0.05 off centre.
            var offset = perp * (width / 8);
            var pf = orientation switch
                     {
                         WindowOrientation.Out => offset,
                         WindowOrientation.In => -offset,
                         _ => offset,
                     };
            
            var p9  = startPoint + pf;
            var p10 = endPoint + pf;
            AddLine(p9, p10, model, layer, WindowColor, weight);
        }
    }
}
