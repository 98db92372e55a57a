/*
 * Font point sizes whose underlying values equal the size, so (int)_12 gives 12; None is zero.
 */
namespace SolsaVel.Core.Settings
{
    public enum PdfExportFontPointSize
    {
        None,
        _6  = 6,
        _7  = 7,
        _8  = 8,
        _9  = 9,
        _10 = 10,
        _11 = 11,
        _12 = 12,
        _14 = 14,
        _16 = 16,
        _18 = 18,
        _20 = 20,
        _22 = 22,
        _24 = 24
    };
}
