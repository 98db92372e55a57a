// Stand-in for SkiaSharp.Views.Android (SKCanvasView) and SkiaSharp.Skottie (Animation), which have no net10.0 build served
// here. The canvas view raises PaintSurface only when a host asks; Animation reads a Lottie file's timing and draws nothing.
using System;
using System.IO;
using System.Text.Json;
using Android.Content;

namespace SkiaSharp.Views.Android
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) { Surface = surface; Info = info; }
        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : global::Android.Views.View
    {
        public SKCanvasView(Context context) : base(context) { }
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);
    }
}

namespace SkiaSharp.Skottie
{
    public class Animation : IDisposable
    {
        public TimeSpan Duration { get; private set; }
        public TimeSpan FrameTime { get; private set; }

        // A Lottie file gives its in/out points in frames ("ip", "op") and its frame rate ("fr").
        public static bool TryCreate(Stream stream, out Animation animation)
        {
            animation = null;
            try
            {
                var root = JsonDocument.Parse(stream).RootElement;
                var frames = root.GetProperty("op").GetDouble() - root.GetProperty("ip").GetDouble();
                animation = new Animation { Duration = TimeSpan.FromSeconds(frames / root.GetProperty("fr").GetDouble()) };
                return true;
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is System.Collections.Generic.KeyNotFoundException)
            {
                return false;
            }
        }

        public void SeekFrameTime(TimeSpan time) => FrameTime = time;
        public void Render(SKCanvas canvas, SKRect dst) { }
        public void Dispose() { }
    }
}
