/*
 * Plays a Lottie animation, read as JSON from an embedded resource in the SolsaVel.Core assembly,
 * on a SkiaSharp canvas inside an MvvmCross frame control. Setting AnimationName reloads the
 * animation, and while the view is attached a looping ValueAnimator drives it. Each animator tick
 * maps progress from 0 to 1 onto the animation's timeline, seeks there and invalidates the canvas.
 * The canvas paint handler then draws the current frame. The animator is created again on attach
 * and disposed on detach or reload.
 */
using System;
using System.IO;
using System.Reflection;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using MvvmCross.Platforms.Android.Binding.Views;
using SkiaSharp;
using SkiaSharp.Skottie;
using SkiaSharp.Views.Android;
using SolsaVel.Core.Logging;

namespace SolsaVel.Droid.Controls
{
    [Register("SolsaVel.Droid.Controls.LottieView")]
    public class LottieView : MvxFrameControl
    {
        private View _root;
        private SKCanvasView _skiaCanvas;
        private SkiaSharp.Skottie.Animation _lottieAnimation;
        private ValueAnimator _animator;
        private string _animationName;
        public string AnimationName
        {
            get { return _animationName; }
            set
            {
                _animationName = value;
                // Reloads on every assignment, even when the name is unchanged.
                Load();
            }
        }

        private ITimeInterpolator _interpolator = new LinearInterpolator();

        public LottieView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialise(attrs);
        }

        private void Initialise(IAttributeSet attrs)
        {
            _root = View.Inflate(Context, Resource.Layout.Fragment_Composed_Canvas, this);
            _root.SetBackgroundColor(Android.Graphics.Color.Transparent);

            _skiaCanvas = new SKCanvasView(Context)
            {LayoutParameters = new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent)};
            // Index 0 places the canvas before the inflated children, so it is drawn beneath them.
            AddView(_skiaCanvas, 0);
        }

        private void Load()
        {
            try
            {
                // Drops the old animator and animation first, so a failed load leaves nothing
                // running or drawn.
                DisposeAnimator();
                _lottieAnimation?.Dispose();
                _lottieAnimation = null;
                var assembly = Assembly.Load("SolsaVel.Core");
                using Stream stream =
                    assembly.GetManifestResourceStream($"SolsaVel.Core.Assets.Lottie.{AnimationName}.json");
                if (stream != null) SkiaSharp.Skottie.Animation.TryCreate(stream, out _lottieAnimation);
                // An unknown name gives a null stream, so the animation stays null and the view
                // stays blank.
                if (_lottieAnimation == null) return;
                SetupAnimator();
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(LottieView),
                    $"Error trying to load lottie animation {AnimationName} -> {ex.Message}");
                Logger.Singleton.LogException(ex);
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Removing the handler before adding it keeps repeated attaches from adding duplicate
            // handlers.
            _skiaCanvas.PaintSurface -= OnPaintSurface;
            _skiaCanvas.PaintSurface += OnPaintSurface;
            SetupAnimator();
        }

        protected override void OnDetachedFromWindow()
        {
            _skiaCanvas.PaintSurface -= OnPaintSurface;
            DisposeAnimator();
            base.OnDetachedFromWindow();
        }

        private void SetupAnimator()
        {
            DisposeAnimator();
            if (_lottieAnimation != null)
            {
                _animator = ValueAnimator.OfFloat(0, 1);
                _animator.RepeatCount = ValueAnimator.Infinite;
                _animator.RepeatMode = ValueAnimatorRepeatMode.Restart;
                // The animator's cycle length equals the animation's duration, so the value 0 to 1
                // spans the whole timeline once per loop.
                _animator.SetDuration((long) _lottieAnimation.Duration.TotalMilliseconds);
                _animator.SetInterpolator(_interpolator);
                _animator.Update += OnAnimatorUpdate;
                _animator.Start();
            }
        }

        private void DisposeAnimator()
        {
            if (_animator != null)
            {
                // Cancels before removing the handler; clearing the field makes later calls do
                // nothing.
                _animator.Cancel();
                _animator.Update -= OnAnimatorUpdate;
                _animator.Dispose();
                _animator = null;
            }
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            if (canvas != null)
            {
                // Clearing to transparent removes the previous frame before the next one is drawn.
                canvas.Clear(SKColors.Transparent);
                // Render scales the animation to the whole surface rectangle.
                _lottieAnimation?.Render(canvas, e.Info.Rect);
            }
        }

        private void OnAnimatorUpdate(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
        {
            if (_lottieAnimation == null) return;
            var progress = (float)e.Animation.AnimatedValue;
            var frameTime = _lottieAnimation.Duration;
            // For a 2-second animation at progress 0.25, this seeks to 0.5 seconds.
            _lottieAnimation.SeekFrameTime(frameTime * progress);

            _skiaCanvas?.Invalidate();
        }
    }
}
