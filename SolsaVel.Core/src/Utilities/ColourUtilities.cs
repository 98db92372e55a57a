/*
 * Blends two three-channel colours linearly by amount, giving the background for negative amounts
 * and the main array unchanged when either input isn't three elements.
 */
namespace SolsaVel.Core.Utilities
{
    public static class ColourUtilities
    {
        public static float[] Blend(float[] mainRGB, float[] backRGB, float amount)
        {
            if (amount < 0)
                return backRGB;
            if (mainRGB != null && mainRGB.Length == 3 && backRGB != null && backRGB.Length == 3)
            {
                // The amount is not clamped above 1: an amount of 0.25 with channels 1 and 0 gives
                // 0.25.
                var r = ((mainRGB[0] * amount) + (backRGB[0] * (1f - amount)));
                var g = ((mainRGB[1] * amount) + (backRGB[1] * (1f - amount)));
                var b = ((mainRGB[2] * amount) + (backRGB[2] * (1f - amount)));
                return new[] { r, g, b };
            }

            return mainRGB;
        }
    }
}
