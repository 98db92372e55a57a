/*
 * CAD file types DWG, DXF and legacy DXF, after None.
 */
namespace SolsaVel.Core.Settings
{
    public enum CadFileType
    {
        None,
        DWG,
        DXF,
        DXF_Legacy
    }
}
