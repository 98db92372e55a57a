/*
 * Converts colours between SkiaSharp and MAUI and offers alpha and blending helpers.
 */
using Microsoft.Maui.Graphics;
using SkiaSharp;

namespace SolsaVel.Core.Extensions;

public static class SKColorExtensions
{
    /// <summary>
    /// Maps alpha from the 0 to 1 range onto 0 to 255, truncating, so 0.5 becomes 127.
    /// </summary>
    public static SKColor WithAlpha(this SKColor col, float alpha) => col.WithAlpha((byte)(255f * alpha));

    public static SKColor ResetAlpha(this SKColor col) => col.WithAlpha(255);

    public static SKColorF ToSKColorF(this Color col) => new SKColorF(col.Red, col.Green, col.Blue, col.Alpha);

    public static Color ToColor(this SKColorF col) => new Color(col.Red, col.Green, col.Blue, col.Alpha);

    /// <summary>
    /// Mixes each channel linearly: red 200 over 100 at alpha 0.25 gives 50 + 75 = 125. Results are
    /// truncated, and the returned colour is fully opaque, ignoring both inputs' alpha.
    /// </summary>
    public static SKColor BlendWith(this SKColor col, SKColor background, float alpha)
    {
        // Calculate the blended RGB values
        float blendedRed = (col.Red * alpha) + (background.Red * (1 - alpha));
        float blendedGreen = (col.Green * alpha) + (background.Green * (1 - alpha));
        float blendedBlue = (col.Blue * alpha) + (background.Blue * (1 - alpha));

        return new SKColor((byte)blendedRed, (byte)blendedGreen, (byte)blendedBlue);
    }
}
