namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// An animation timer to allow <see cref="ISkiaAnimator"/> to update at a display-rate per-interval. 
    /// </summary>
    public interface ISkiaDisplaySync : IDisposable
    {
        /// <summary>
        /// The <see cref="EasingFunction"/> to use and apply when animating.
        /// <para/>
        /// See also <seealso cref="SkiaApi"/>
        /// </summary>
        EasingFunction Easing { get; set; }

        /// <summary>
        /// A subscribable event for when the per-interval timer is ticking. Useful for hooking in animation events.
        /// </summary>
        EventHandler<SkiaAnimationEventArgs>? OnAnimationUpdate { get; set; }

        /// <summary>
        /// A subscribable event for when the per-interval timer stops.
        /// </summary>
        EventHandler? OnAnimationStopped { get; set; }

        /// <summary>
        /// Starts the per-interval timer.
        /// </summary>
        /// <param name="duration"></param>
        void Animate(TimeSpan duration);

        /// <summary>
        /// Cancels this timer.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Stops the per-interval timer.
        /// </summary>
        void Stop();
    }
}
