/*
 * Draws lines, points and text in white over a fixed parsed background, leaves other layers
 * undimmed, and uses 5-wide lines and 22-size points.
 */
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Themeing
{
    public class TargetPreviewTheme : AppSkiaTheme
    {
        public override SKColor? BackgroundColor { get => SKColor.Parse("#0DD7B5"); }

        public override SKColor SkiaColor => SKColors.White;
        public override SKColor TextColor => SKColors.White;

        public override bool DimUnselectedLayers => false;

        public override float LineWidth { get; set; } = 5;
        public override float PointSize { get; set; } = 22;
    }
}
