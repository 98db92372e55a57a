// Stands in for SkiaScene's SKScene and ISKSceneRenderer: a camera (matrix) over a renderer, with zoom, rotation and view-to-canvas mapping.
using System;
using SkiaSharp;

namespace SkiaScene
{
    public interface ISKSceneRenderer
    {
        void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale);
    }

    public class SKScene
    {
        private readonly ISKSceneRenderer _renderer;

        public SKScene(ISKSceneRenderer renderer) => _renderer = renderer;

        /// <summary>Maps canvas (drawing) coordinates to view coordinates.</summary>
        public SKMatrix Matrix { get; set; } = SKMatrix.Identity;
        public float MaxScale { get; set; } = float.MaxValue;
        public float MinScale { get; set; } = 0;
        public float Scale => (float)Math.Sqrt(Matrix.ScaleX * Matrix.ScaleX + Matrix.SkewY * Matrix.SkewY);
        public float AngleInRadians => (float)Math.Atan2(Matrix.SkewY, Matrix.ScaleX);

        /// <summary>Draws the renderer through the matrix; center is the canvas point at the middle of the view.</summary>
        public virtual void Render(SKCanvas canvas)
        {
            canvas.Save();
            var matrix = Matrix;
            canvas.Concat(ref matrix);
            var bounds = canvas.LocalClipBounds;
            _renderer.Render(canvas, AngleInRadians, new SKPoint(bounds.MidX, bounds.MidY), Scale);
            canvas.Restore();
        }

        /// <summary>Zooms to the given scale about a canvas point, keeping it within MinScale..MaxScale.</summary>
        public void Zoom(SKPoint point, float zoom)
        {
            var scale = Scale;
            var target = Math.Clamp(zoom, MinScale, MaxScale);
            if (scale == 0 || target == scale) return;
            Matrix = Matrix.PreConcat(SKMatrix.CreateScale(target / scale, target / scale, point.X, point.Y));
        }

        /// <summary>Rotates by radians about a canvas point.</summary>
        public void RotateByRadiansDelta(SKPoint point, float radians) =>
            Matrix = Matrix.PreConcat(SKMatrix.CreateRotation(radians, point.X, point.Y));

        public SKPoint GetCanvasPointFromViewPoint(SKPoint viewPoint) =>
            Matrix.TryInvert(out var inverse) ? inverse.MapPoint(viewPoint) : viewPoint;
    }
}
