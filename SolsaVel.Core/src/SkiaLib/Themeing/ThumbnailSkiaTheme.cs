/*
 * Gives small thumbnail renders light mode, a transparent background and no grid, scale marker,
 * text, axis, layer dimming, warning or last-point highlighting, or target completion. Geometry is
 * drawn in white with thin lines and small points, and the theme opts into screen density
 * independence.
 */
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Themeing
{
    public class ThumbnailSkiaTheme : AppSkiaTheme
    {
		public override DarkLightMode OverrideDarkLightMode => DarkLightMode.Light;
        public override bool RenderGrid { get; set; } = false;
		public override bool RenderScaleMarker { get; set; } = false;
        public override SKColor? BackgroundColor { get => SKColors.Transparent; }

        public override bool RenderText => false;
        public override bool RenderAxis => false;
        public override bool ScreenDensityIndependent => true;
        public override bool DimUnselectedLayers => false;
		public override bool HighlightWarnings => false;

		/// <summary>
		/// This has no initializer, so labels stay off until a caller sets it.
		/// </summary>
		public override bool ShowPOILabels { get; set; }
		public override bool ShowTargetComplete => false;

		public override SKColor SkiaColor => SKColors.White;
		public override SKColor GridColor => SKColors.White;
		public override SKColor RiseLineColor => SKColors.White;
		public override SKColor LastPointColor => SKColors.White;
		public override bool HighlightLastPoints { get; set; } = false;

        public override float LineWidth { get; set; } = 3;
        public override float PointSize { get; set; } = 6;
        public override float SelectedPointSize { get; set; } = 12;
    }
}
