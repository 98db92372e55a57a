/*
 * Output formats a deep link can request, from Default to DWG floor plans.
 */
namespace SolsaVel.Core.DeepLink.Models;

public enum DeepLinkOutputFormat
{
    Default,
    EnhancedCSV,
    FloorplanBasic,
    FloorplanAdvanced,
    FloorplanDXF,
    FloorplanDWG
}
