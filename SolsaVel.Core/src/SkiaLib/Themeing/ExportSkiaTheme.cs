using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Themeing
{
    /// <summary>
    /// Exported images: always light on white, with the logo and result footer, and no on-screen
    /// visibility checks.
    /// </summary>
    public class ExportSkiaTheme : AppSkiaTheme
    {
        public override DarkLightMode OverrideDarkLightMode => DarkLightMode.Light;
        public override SKColor? BackgroundColor => SKColors.White;
        public override bool RenderBanner => true;
        public override bool RenderLogo => true;
        public override bool CheckEdgeIntersectionsForVisibility => false;
        protected override float LabelFontSize => 14;
    }
}
