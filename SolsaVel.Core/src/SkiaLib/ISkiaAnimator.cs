namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Manages per-element animations:
    /// <list type="bullet">
    /// <item><see cref="ISubCanvasRenderer"/></item>
    /// </list>
    /// <para/>
    /// PerChannelAnimator extends PerFrameSchedule which extends PerFrameScheduleBase, which is specific to a
    /// particular platform (Android, iOS) and creates a native frame loop directly linked to the hardware.
    /// </summary>
    public interface ISkiaAnimator : IDisposable
    {
        /// <summary>
        /// Invoked on each native frame that said element should redraw itself.
        /// </summary>
        EventHandler? OnAnimationTick { get; set; }

        /// <summary>
        /// Cancels any current animations and similar.
        /// </summary>
        public void Cancel();

        /// <summary>
        /// An animation function so renderers can invoke repetative native rendering and action transition without having to deal with platform specifics.
        /// </summary>
        /// <param name="duration">Whole period of time of this animation</param>
        /// <param name="easing">Animation curve function</param>
        /// <param name="onAnimate">Per-frame callback, containing current time elapsed and total duration of said period, with animation functions feeding off this event</param>
        /// <param name="onComplete">Per animate sequential completion callback</param>
        public void Animate(TimeSpan duration, EasingFunction easing, Action<SkiaAnimationEventArgs> onAnimate, Action onComplete);
    }
}
