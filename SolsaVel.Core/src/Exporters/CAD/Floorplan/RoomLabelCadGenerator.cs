/*
 * Writes each room label from the floorplan information into a DXF model as a centred text entity
 * on a shared "RoomLabels" layer. Build first runs the base generator and returns before asking
 * for the layer when there are no labels. Otherwise it hands each label to GenerateLabel, which
 * converts the label's metric height and location into the exporter's unit.
 */
using SolsaVel.Core.Exporters.CAD;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib.Floorplan;
using System.Linq;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;
using WW.Math;

namespace SolsaVel.Core.Exporters.CAD.Floorplan
{
    public class RoomLabelCadGenerator : FloorDetailCadGenerator
    {
        /// <summary>
        /// Pale yellow, used both as the layer colour and as each text entity's own colour.
        /// </summary>
        private EntityColor DefaultColor = EntityColor.CreateFromRgb(255, 255, 165);

        public override void Build(SytaRia.Model.Outputs.FloorPlan floorPlan, FloorplanInformation information, DxfModel model)
        {
            base.Build(floorPlan, information, model);

            var labels = information.LabelInformation;
            if (!labels.Any()) return;
            var layer = model.EnsureLayerExists("RoomLabels", LineWeight);
            layer.Color = DefaultColor.ToColor();
            
            foreach (var label in labels)
                GenerateLabel(label, model, layer);
        }

        private void GenerateLabel(IRoomLabelController.LabelInformation label, DxfModel model, DxfLayer layer)
        {
            float metricHeight = label.MetricHeight;
            double height = Unit.ConvertDouble(metricHeight);
            Point3D point = label.Location.ToPoint3D(this.Unit);

            // Both alignment points are the label location, so middle alignment centres the text
            // on it. The drawn height is 75% of the converted height: a converted height of 0.2
            // gives 0.15. The glyph width factor is also narrowed to 75%.
            DxfText text = new DxfText
            {
                AlignmentPoint1 = point, AlignmentPoint2 = point, Text = label.Text,
                Layer = layer, Color = DefaultColor, LineWeight = -1,
                HorizontalAlignment = TextHorizontalAlignment.Middle,
                Rotation = label.Angle,
                Height = height * 0.75, WidthFactor = 0.75
            };
            model.Entities.Add(text);
        }
    }
}
