/*
 * Provides a base for animated single-layer example drawings. Each constructor builds the points
 * under PointsLock. StartCycling can start a repeating timer whose ticks let the subclass advance
 * its state, rebuild the points and raise OnExampleChanged so a host can redraw. The camera is
 * sized from the image info and is fitted to the layer bounds when points are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Timers;
using Timer = System.Timers.Timer;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.SkiaLib.WarningExamples;
using SolsaVel.Core.Utilities;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.WarningExamples
{
    public abstract class BaseWarningExampleRenderer : SingleLayerSkiaRenderer
    {
        protected Timer _cycleTimer;

        protected abstract bool HasCycle { get; }
        protected abstract void BuildPoints();

        protected virtual double CycleDuration => 2000;
        protected SkiaLayerData BaseLayer => Layers?.FirstOrDefault();
        protected List<BravodexPoint> Points => BaseLayer?.Points;
        
        public event EventHandler OnExampleChanged;

        protected readonly SkiaCamera _camera = new SkiaCamera();

        /// <summary>
        /// BuildPoints is called from here, before any subclass constructor body runs, so
        /// subclasses may rely only on their field initializers.
        /// </summary>
        public BaseWarningExampleRenderer() : base() 
        {
            _camera = new SkiaCamera();

            BuildDrawingData();
        }

        public BaseWarningExampleRenderer(SkiaTheme theme) : base(theme) 
        {
            _camera = new SkiaCamera();

            BuildDrawingData();
        }

        private void BuildDrawingData()
        {
            // Rebuilding inside PointsLock keeps other code that takes the same lock from seeing
            // the layer list part way through a rebuild.
            lock (PointsLock)
            {
                BuildPoints();
            }
        }

        public override void Dispose()
        {
            // The timer is stopped before the camera that rebuilds use is disposed.
            StopCycling();
            _camera?.Dispose();
            base.Dispose();
        }

        public override void OnImageInfoSet()
        {
            _camera?.SetCanvasSize(ImageInfo);

            base.OnImageInfoSet();
        }

        /// <summary>
        /// An alternative to hand-built points: wraps the result as a multipath measurement in one
        /// layer at index 0 and fits a free 3D projection to its bounds.
        /// </summary>
        protected void BuildPointsFromBravodexResult(BravodexResult result)
        {
            // Build Layers
            var layerData = new MeasurementResult(result, null, MeasurementMode.MultiPath);
            SkiaLayerData layer = new SkiaLayerData(0, layerData);

            Layers.Clear();
            Layers.Add(layer);

            BoxF bounds = Layers.GetBounds();
            _camera?.OnDataSet(Layers?.FirstOrDefault()?.Result, MeasurementMode.MultiPath);
            _camera?.SetProjection(ProjectionModeEnum.Free3D, bounds);
        }

        public void StartCycling()
        {
            if (HasCycle)
            {
                // With AutoReset the timer fires every CycleDuration milliseconds until stopped;
                // when HasCycle is false, nothing starts.
                _cycleTimer = new Timer(CycleDuration);
                _cycleTimer.Elapsed += OnCycleElapsed;
                _cycleTimer.AutoReset = true;
                _cycleTimer.Start();
            }
        }

        public void StopCycling()
        {
            if (_cycleTimer != null)
            {
                // Unhooking the handler and nulling the field lets StopCycling be called again
                // without effect and lets StartCycling create a fresh timer.
                _cycleTimer.Elapsed -= OnCycleElapsed;
                _cycleTimer.Stop();
                _cycleTimer.Dispose();
                _cycleTimer = null;
            }
        }

        /// <summary>
        /// A System.Timers.Timer with no synchronizing object raises this on a thread pool thread.
        /// The order is subclass state first, then the rebuild, then the notification.
        /// </summary>
        private void OnCycleElapsed(object sender, ElapsedEventArgs e)
        {
            OnCycleElapsed();
            BuildDrawingData();
            OnExampleChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnCycleElapsed() {}

        protected virtual void RenderNodes(SKCanvas canvas)
        {
            foreach (var layer in Layers.Where(layer => layer?.Points?.Any() == true))
            {
                foreach (var pt in layer.Points)
                {
                    RenderNode(layer, pt, canvas);
                }
            }
        }

        private void RenderNode(SkiaLayerData layer, BravodexPoint point, SKCanvas canvas)
        {
            // Only ignore or default points are drawn; null points and every other type are
            // skipped.
            if (point == null || point?.IsIgnoreOrDefaultPoint() == false) return;
            var color = point.IsIgnorePoint() ? Theme.IgnoreColor : Theme.SkiaColor;

            // The shared PointPaint color is swapped for this draw and then restored, so other
            // users keep the theme color.
            var origColor = Theme.PointPaint.Color;

            Theme.PointPaint.Color = color;

            float x = (float)point.ProjXYZ_Display[0];
            float y = -(float)point.ProjXYZ_Display[1];
            canvas.DrawCircle(x, y, Theme.NodeRadius, Theme.PointPaint);

            Theme.PointPaint.Color = origColor;
        }
    }
}
