using SkiaScene;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// A scene that knows its view size: Reset puts the canvas origin at the view centre and makes one
    /// canvas unit the shorter view side (the unit the cameras' screen bounds and the exporters' scales
    /// take), as fitted on screen and in exports alike.
    /// </summary>
    public class SkiaSceneExtended : SKScene
    {
        public SkiaSceneExtended(ISKSceneRenderer renderer) : base(renderer) { }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public GestureMode SkiaGestureMode { get; set; }

        public void Reset(int width, int height, bool fitToView = true)
        {
            Width = width;
            Height = height;
            var matrix = SKMatrix.CreateTranslation(width / 2f, height / 2f);
            if (width > 0 && height > 0)
            {
                var scale = System.Math.Clamp(System.Math.Min(width, height), MinScale, MaxScale);
                matrix = matrix.PreConcat(SKMatrix.CreateScale(scale, scale));
            }
            Matrix = matrix;
        }

        /// <summary>Turns the drawing about the view centre to the given angle.</summary>
        public void Rotate(float radians) =>
            RotateByRadiansDelta(GetCanvasPointFromViewPoint(new SKPoint(Width / 2f, Height / 2f)), radians - AngleInRadians);
    }
}
