/*
 * Lets a component be told when a touch interruption starts or stops.
 */
namespace SolsaVel.Core.SkiaLib
{
    public interface ITouchInterrupter
    {
        public void TouchInterrupt(TouchInterruptState touchInterruptState);
    }

    public enum TouchInterruptState
    {
        Start,Stop
    }
}
