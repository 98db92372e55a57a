namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Describes a renderer that can tick over time.
    /// <para/>
    /// <see cref="ISkiaMeasureRenderer"/> implements this interface.
    /// </summary>
    public interface ISkiaAnimateableRenderer
    {
        /// <summary>
        /// Triggers when this animatable renderer has animated over time. Always hook this event.
        /// </summary>
        EventHandler? OnAnimationTick { get; set; }
    }
}
