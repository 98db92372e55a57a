using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Themeing
{
    /// <summary>
    /// Black and white PDF: the drawing is black and bitmaps are turned grey.
    /// </summary>
    public class ExportBWPDFSkiaTheme : ExportPDFSkiaTheme
    {
        public override SKColor PrimaryColor => SKColors.Black;
        public override SKColor SelectedColor => SKColors.Black;
        public override SKColor[] MultiPathColors => null;
        public override bool GreyscaleBitmaps => true;
    }
}
