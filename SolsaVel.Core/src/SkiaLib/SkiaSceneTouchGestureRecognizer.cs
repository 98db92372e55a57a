using SkiaScene.TouchManipulation;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// The gesture recogniser the surface view feeds with touch events.
    /// </summary>
    public class SkiaSceneTouchGestureRecognizer : TouchGestureRecognizer
    {
    }
}
