/*
 * Lists DXF export variants, and None is the zero default.
 */
namespace SolsaVel.Core.Services
{
    public enum DXFFormat
    {
        None,
        DXF_2D,
        DXF_3D,
        DXF_Contour,
        DXF_Surface
    }
}
