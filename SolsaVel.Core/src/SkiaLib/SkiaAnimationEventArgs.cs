using System;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// One animation frame: Progress runs 0 to 1 over the duration, shaped by the easing.
    /// </summary>
    public class SkiaAnimationEventArgs : EventArgs
    {
        public SkiaAnimationEventArgs(TimeSpan elapsed, TimeSpan duration, EasingFunction easing)
        {
            Elapsed = elapsed;
            Duration = duration;
            var t = duration <= TimeSpan.Zero ? 1f : Math.Clamp((float)(elapsed / duration), 0f, 1f);
            Progress = easing == EasingFunction.EaseInOut ? t * t * (3 - 2 * t) : t;
        }

        public TimeSpan Elapsed { get; }
        public TimeSpan Duration { get; }
        public float Progress { get; }
    }
}
