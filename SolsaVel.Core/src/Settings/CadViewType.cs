/*
 * CAD view kinds; the underscore lets names such as _2D start with a digit.
 */
namespace SolsaVel.Core.Settings
{
    public enum CadViewType
    {
        None,
        _2D,
        _3D,
        Contour,
        Surface
    }
}
