using System;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Runs one animation at a time on the platform's display-rate timer.
    /// </summary>
    public class SkiaAnimator : ISkiaAnimator
    {
        private readonly ISkiaDisplaySync _displaySync;
        private Action<SkiaAnimationEventArgs> _onAnimate;
        private Action _onComplete;

        public SkiaAnimator(ISkiaDisplaySync displaySync)
        {
            _displaySync = displaySync;
            _displaySync.OnAnimationUpdate += OnUpdate;
            _displaySync.OnAnimationStopped += OnStopped;
        }

        public EventHandler? OnAnimationTick { get; set; }

        public void Animate(TimeSpan duration, EasingFunction easing, Action<SkiaAnimationEventArgs> onAnimate, Action onComplete)
        {
            _onAnimate = onAnimate;
            _onComplete = onComplete;
            _displaySync.Easing = easing;
            _displaySync.Animate(duration);
        }

        public void Cancel()
        {
            _onAnimate = null;
            _onComplete = null;
            _displaySync.Cancel();
        }

        public void Dispose()
        {
            Cancel();
            _displaySync.OnAnimationUpdate -= OnUpdate;
            _displaySync.OnAnimationStopped -= OnStopped;
            _displaySync.Dispose();
        }

        private void OnUpdate(object sender, SkiaAnimationEventArgs args)
        {
            _onAnimate?.Invoke(args);
            OnAnimationTick?.Invoke(this, EventArgs.Empty);
        }

        // The callbacks are cleared before onComplete runs, so it may start the next animation.
        private void OnStopped(object sender, EventArgs args)
        {
            var onComplete = _onComplete;
            _onAnimate = null;
            _onComplete = null;
            onComplete?.Invoke();
            OnAnimationTick?.Invoke(this, EventArgs.Empty);
        }
    }
}
