/*
 * Lists DWG and DXF export variants, with None as the default zero value.
 */
namespace SolsaVel.Core.Services
{
    public enum DWGFormat
    {
        None,
        DWG_2D,
        DWG_3D,
        DWG_Contour,
        DWG_Surface,

        DXF_NEW,
        DXF_2D_NEW,
        DXF_Contour_NEW,
        DXF_Surface_NEW,

        DXF_2D_Arc_NEW
    }
}
