/*
 * Page orientation for PDF output, Portrait or Landscape, with None unset.
 */
namespace SolsaVel.Core.Settings
{
    public enum PdfOrientation
    {
        None,
        Portrait,
        Landscape
    }
}
