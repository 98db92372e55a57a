// Stand-in for Android.Graphics and Android.Graphics.Drawables: colours, rectangles, paths and drawables hold values; nothing is drawn.
using System;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { A = (byte)(argb >> 24); R = (byte)(argb >> 16); G = (byte)(argb >> 8); B = (byte)argb; }
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;
        public static implicit operator int(Color c) => c.ToArgb();
        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
    }

    [Flags] public enum PaintFlags { UnderlineText = 8 }

    public class Rect : Java.Lang.Object
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public void Offset(int dx, int dy) { Left += dx; Right += dx; Top += dy; Bottom += dy; }
        public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
    }

    public class RectF : Java.Lang.Object
    {
        public RectF() { }
        public RectF(float left, float top, float right, float bottom) => Set(left, top, right, bottom);
        public float Left, Top, Right, Bottom;
        public void Set(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public class Insets : Java.Lang.Object
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }
    }

    public class Matrix : Java.Lang.Object
    {
        public void SetRotate(float degrees, float px, float py) { }
    }

    public class Path : Java.Lang.Object
    {
        public void Reset() { }
        public void MoveTo(float x, float y) { }
        public void ArcTo(RectF oval, float startAngle, float sweepAngle) { }
        public void Close() { }
        public void Transform(Matrix matrix) { }
    }

    public class Paint : Java.Lang.Object
    {
        public sealed class Style : Java.Lang.Object { public static readonly Style Fill = new Style(); }
        public bool AntiAlias { get; set; }
        public Color Color { get; set; }
        public void SetStyle(Style style) { }
    }

    public class Canvas : Java.Lang.Object
    {
        public void DrawPath(Path path, Paint paint) { }
    }

    public class Outline : Java.Lang.Object
    {
        public Rect Rect { get; } = new Rect();
        public float Radius { get; private set; }
        public void SetRect(Rect rect) { Rect.Set(rect.Left, rect.Top, rect.Right, rect.Bottom); Radius = 0; }
        public void SetRoundRect(Rect rect, float radius) { SetRect(rect); Radius = radius; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect();
        public void CopyBounds(Rect bounds) => bounds.Set(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom);
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public int StrokeWidth { get; private set; }
        public int StrokeColor { get; private set; }
        public void SetColor(int argb) => Color = argb;
        public void SetStroke(int width, int color) { StrokeWidth = width; StrokeColor = color; }
    }
}
