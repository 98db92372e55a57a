using System.Drawing;
using System.Numerics;
using SkiaSharp;

namespace SolsaVel.Core.Extensions;

public static class MathExtensions
{
    public static float Clamp(this float self, float min, float max)
    {
        // Max is applied last, so when min > max the result is min. Clamp(5, 10, 0) gives 10.
        return MathF.Max(min, MathF.Min(max, self));
    }

    public static List<double[]> Round(this List<double[]> self, int numDigits = 0)
    {
        foreach (var arr in self)
        {
            for (var i = 0; i < arr.Length; i++)
            {
                // The arrays are rounded in place and the same list is returned. Math.Round
                // defaults to rounding half to even, so 2.5 becomes 2.
                arr[i] = Math.Round(arr[i], numDigits);
            }
        }

        return self;
    }

    /// <summary>
    /// Returns a float corresponding to the angle of rotation from the matrix in radians.
    /// </summary>
    /// <param name="matrix">the matrix</param>
    /// <returns>angle in radians</returns>
    public static float GetAngleInRadians(this SKMatrix matrix)
    {
        var skewY = matrix.SkewY;
        var scaleY = matrix.ScaleY;

        // Atan2 takes the sine term (SkewY) and the cosine term (ScaleY), giving a result from -π
        // to π.
        var radians = (float) Math.Atan2(skewY, scaleY);

        return radians;
    }

    /// <summary>
    /// Returns the scaling factor from the matrix.
    /// </summary>
    /// <param name="matrix">the matrix</param>
    /// <returns>scaling factor</returns>
    public static float GetScale(this SKMatrix matrix)
    {
        var scaleX = matrix.ScaleX;
        // SkewY supplies the sine part of the scaled rotation. Scale 2 rotated by 90° has ScaleX 0
        // and SkewY 2, which gives 2.
        var scaleY = matrix.SkewY;
        return (float) Math.Sqrt(scaleX * scaleX + scaleY * scaleY);
    }

    /// <summary>
    /// Returns the position from the matrix.
    /// </summary>
    /// <param name="matrix">the matrix</param>
    /// <returns>position</returns>
    public static SKPoint GetPosition(this SKMatrix matrix)
    {
        return new SKPoint(matrix.TransX, matrix.TransY);
    }

    public static bool Approx(this float a, float b)
    {
        return Math.Abs(a - b) <= 1e-5f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
    }

    public static Vector2 MidPoint(this SizeF size)
    {
        return new Vector2(size.Width / 2, size.Height / 2);
    }
}
