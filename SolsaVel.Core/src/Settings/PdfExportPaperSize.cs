/*
 * Paper sizes for PDF export, covering US, A-series and ANSI sheets, with None unset.
 */
namespace SolsaVel.Core.Settings
{
    public enum PdfExportPaperSize
    {
        None,
        Letter,
        Legal,
        Tabloid,
        LargePoster,
        A0,
        A1,
        A2,
        A3,
        A4,
        A5,
        ANSIC,
        ANSID,
        ANSIE
    }
}
