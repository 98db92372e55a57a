/*
 * Sets alpha on colors and paints from three shared static levels, chosen by selection or
 * in-progress state. The paint overloads overwrite the paint's Color and return the same paint for
 * chaining. The color overloads return a WithAlpha copy, or the input unchanged when it already
 * has the target alpha. The levels are public mutable statics, so changing one affects every later
 * call.
 */
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Themeing
{
    public static class SKPaintExtensions
    {
        public static byte AlphaUnselected = 64; // 25%
        public static byte AlphaLayerSelected = 100; // 39%
        public static byte AlphaSelected = 255; // 100%

        public static SKPaint AlphaPaintForSelectedUI(this SKPaint paint, bool isUnselected,
                                                      byte? unselectedAlpha = null,
                                                      byte? selectedAlpha = null)
        {
            // An explicit override wins; otherwise unselected gets 64 and selected gets 255,
            // whatever the current alpha is.
            paint.Color = isUnselected ? paint.Color.WithAlpha(unselectedAlpha ?? AlphaUnselected)
                                       : paint.Color.WithAlpha(selectedAlpha ?? AlphaSelected);

            return paint;
        }

        /// <summary>
        /// By default the layer is not in progress, so the color is dimmed to AlphaUnselected.
        /// </summary>
        public static SKPaint AlphaColorForInProgressLayer(this SKPaint paint, bool layerInProgress = false)
        {
            paint.Color = AlphaColorForInProgressLayer(paint.Color, layerInProgress);

            return paint;
        }

        public static SKColor AlphaColorForOtherLayerSelectedUI(this SKColor color, bool hasSelection)
        {
            if (color.Alpha != AlphaLayerSelected && hasSelection) return color.WithAlpha(AlphaLayerSelected);
            else if (color.Alpha != AlphaSelected && !hasSelection) return color.WithAlpha(AlphaSelected);

            return color;
        }

        public static SKColor AlphaColorForInProgressLayer(this SKColor color, bool layerInProgress)
        {
            if (layerInProgress) return color;
            else if (color.Alpha != AlphaUnselected) return color.WithAlpha(AlphaUnselected);

            return color;
        }

        public static SKColor AlphaColorForSelectedUI(this SKColor color, bool hasSelection)
        {
            // Here hasSelection true dims to 64, and false restores 255.
            if (color.Alpha != AlphaUnselected && hasSelection) return color.WithAlpha(AlphaUnselected);
            else if (color.Alpha != AlphaSelected && !hasSelection) return color.WithAlpha(AlphaSelected);

            return color;
        }
    }
}
