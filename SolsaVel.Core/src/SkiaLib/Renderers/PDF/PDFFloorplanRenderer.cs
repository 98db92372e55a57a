/*
 * Wraps a floor-plan renderer for a PDF measurement page: the base page renderer receives it for
 * drawing, and this class keeps its own typed reference so floor-plan change events pass straight
 * through.
 */
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;
using System.Diagnostics;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.SkiaLib.Renderers.PDF
{
    public class PDFFloorplanRenderer : PDFMeasurementPageRenderer
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FloorPlanRenderer floorPlanRenderer;

        public PDFFloorplanRenderer(FloorPlanRenderer floorPlanRenderer, SkiaTheme theme) : base(floorPlanRenderer, theme)
        {
            // Kept as the concrete type because the base receives it only as a general renderer,
            // and OnFloorPlanChanged needs the floor-plan method.
            this.floorPlanRenderer = floorPlanRenderer;
        }

        /// <summary>
        /// Forwards the change. Nothing happens while floorPlanRenderer is null.
        /// </summary>
        public void OnFloorPlanChanged(FloorPlanEventArgs e)
        {
            floorPlanRenderer?.OnFloorPlanChanged(e);
        }
    }
}
