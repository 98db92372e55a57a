namespace SolsaVel.Core.SkiaLib.Themeing
{
    /// <summary>
    /// SVG drawings are plain vector output: no footer, logo or density scaling.
    /// </summary>
    public class ExportSVGSkiaTheme : ExportSkiaTheme
    {
        public override bool RenderBanner => false;
        public override bool RenderLogo => false;
        public override bool ScreenDensityIndependent => true;
    }
}
