namespace SolsaVel.Core.SkiaLib.Themeing
{
    /// <summary>
    /// PDF pages draw their own header, footer, grid and page number; sizes follow the page set by
    /// SetThemeFixedScaleValues.
    /// </summary>
    public class ExportPDFSkiaTheme : ExportSkiaTheme
    {
        public bool InPreviewMode { get; set; }
        public override bool RenderBanner => false;
        public override bool RenderModules => false;
        public override bool RenderPDFOverlay => true;
        public override bool RenderPageNumber => true;
    }
}
