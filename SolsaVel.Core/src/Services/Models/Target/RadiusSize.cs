/*
 * Target radius sizes, with None as the zero default.
 */
namespace SolsaVel.Core.Services.Models.Target
{
    public enum RadiusSize
    {
        None, Small, Medium, Large
    };
}
