// The head's display-rate animation timer (Android's frame callback): a timer ticking at about 60 frames a second raises
// each frame's progress until the duration has passed, then stops.
using System;
using System.Diagnostics;
using System.Threading;
using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Droid.Services
{
    public class SkiaDisplaySync : ISkiaDisplaySync
    {
        Timer _timer;

        public EasingFunction Easing { get; set; }
        public EventHandler<SkiaAnimationEventArgs> OnAnimationUpdate { get; set; }
        public EventHandler OnAnimationStopped { get; set; }

        public void Animate(TimeSpan duration)
        {
            Cancel();
            var clock = Stopwatch.StartNew();
            Timer timer = null;
            timer = _timer = new Timer(_ =>
            {
                if (_timer != timer) return;
                var elapsed = clock.Elapsed < duration ? clock.Elapsed : duration;
                OnAnimationUpdate?.Invoke(this, new SkiaAnimationEventArgs(elapsed, duration, Easing));
                if (elapsed >= duration) Stop();
            }, null, 0, 16);
        }

        public void Cancel() => Interlocked.Exchange(ref _timer, null)?.Dispose();

        public void Stop()
        {
            if (Interlocked.Exchange(ref _timer, null) is not { } timer) return;
            timer.Dispose();
            OnAnimationStopped?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose() => Cancel();
    }
}
