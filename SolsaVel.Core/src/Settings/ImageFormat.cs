/*
 * Image formats PNG, JPG or SVG, with None meaning unset.
 */
namespace SolsaVel.Core.Settings
{
    public enum ImageFormat
    {
        None,
        PNG,
        JPG,
        SVG
    }
}
