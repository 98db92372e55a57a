/*
 * Rectangle helpers for stepping one rectangle toward another and for reading a rectangle's centre
 * and extent.
 */
using System;
using System.Drawing;
using System.Numerics;
using SolsaVel.Core.Utilities;

namespace SolsaVel.Core.Extensions;

public static class RectangleFExtensions
{
    public static RectangleF Delta(this RectangleF source, RectangleF target)
    {
        return new RectangleF(target.ToVector4() - source.ToVector4());
    }

    /// <summary>
    /// Steps along a delta produced by Delta, treating the rectangle as one four-component vector.
    /// Alpha 0 returns source, and alpha 1 returns source plus delta, which is the target when
    /// delta is source.Delta(target).
    /// </summary>
    public static RectangleF TransitionBy(this RectangleF source, RectangleF delta, float alpha)
    {
        return new RectangleF(source.ToVector4() + (delta.ToVector4() * alpha));
    }

    public static Vector2 Center(this RectangleF source)
    {
        float centerX = source.Left + (source.Width / 2.0f);
        float centerY = source.Top + (source.Height / 2.0f);
        return new Vector2(centerX, centerY);
    }

    /// <summary>
    /// Returns the larger of width and height, for example 40 for a 40 by 25 rectangle.
    /// </summary>
    public static float Size(this RectangleF source)
    {
        return source.Size.Max();
    }

    public static float Max(this SizeF source)
    {
        return MathF.Max(source.Width, source.Height);
    }

    public static float Min(this SizeF source)
    {
        return MathF.Min(source.Width, source.Height);
    }

    public static BoxF ToBoxF(this RectangleF source)
    {
        return new BoxF(source);
    }
}
