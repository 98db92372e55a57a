/*
 * Scale systems: Metric, ImperialArch or ImperialEng, with Metric as zero.
 */
namespace SolsaVel.Core.Settings
{
    public enum PdfExportScaleType
    {
        Metric,
        ImperialArch,
        ImperialEng
    }
}
