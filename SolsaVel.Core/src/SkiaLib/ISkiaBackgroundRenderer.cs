using SkiaScene;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Describes a type of renderer that can have a <see cref="BackgroundImage"/> 
    /// </summary>
    public interface ISkiaBackgroundRenderer : ISkiaRenderer, ISKSceneRenderer, IDisposable
    {
        /// <summary>
        /// The current image for this renderer
        /// </summary>
        BackgroundImage? Background { get; set; }
        
        /// <summary>
        /// Settable independently of Background, which may be null.
        /// </summary>
        bool ShowMeasurementBox { get; set; }
    }
}
