/*
 * Image sizes named width x height; the underscore allows each name to start with a digit.
 */
namespace SolsaVel.Core.Settings
{
    public enum ImageSize
    {
        None,
        _512x512,
        _600x800,
        _800x600,
        _1080x1080,
        _1200x1800,
        _1500x2100,
        _1800x1200,
        _2100x1500,
        _2400x2400,
        _4800x4800
    }
}
