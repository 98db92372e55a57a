/*
 * Scale options whose underlying value is the number in the name, so (int)PdfExportScale._50 gives
 * 50, and None is 0. Every member has an explicit value, which allows gaps between members. A
 * member added after _6000 without its own value would become 6001.
 */
namespace SolsaVel.Core.Settings
{
    public enum PdfExportScale
    {
        None,
        _1 = 1,
        _2 = 2,
        _4 = 4,
        _5 = 5,
        _8 = 8,
        _10 = 10,
        _12 = 12,
        _16 = 16,
        _20 = 20,
        _24 = 24,
        _25 = 25,
        _32 = 32,
        _48 = 48,
        _50 = 50,
        _64 = 64,
        _96 = 96,
        _100 = 100,
        _120 = 120,
        _128 = 128,
        _150 = 150,
        _192 = 192,
        _200 = 200,
        _240 = 240,
        _250 = 250,
        _360 = 360,
        _384 = 384,
        _480 = 480,
        _500 = 500,
        _600 = 600,
        _720 = 720,
        _768 = 768,
        _840 = 840,
        _960 = 960,
        _1080 = 1080,
        _1200 = 1200,
        _1536 = 1536,
        _1800 = 1800,
        _2400 = 2400,
        _3600 = 3600,
        _4800 = 4800,
        _6000 = 6000
    }
}
