/*
 * Matches the default theme except that rise lines take the error color.
 */
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Themeing
{
    public class WarningExampleSkiaTheme : AppSkiaTheme
    {
        public override SKColor RiseLineColor => ErrorColor;
    }
}
