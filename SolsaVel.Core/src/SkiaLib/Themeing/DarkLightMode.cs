/*
 * Theme choice between Default, Light and Dark.
 */
namespace SolsaVel.Core.SkiaLib.Themeing;

public enum DarkLightMode
{
    Default,
    Light,
    Dark
}
