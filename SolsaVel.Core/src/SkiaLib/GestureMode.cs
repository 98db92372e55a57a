/*
 * Whether gestures act on the canvas or the camera, or are off.
 */
namespace SolsaVel.Core.SkiaLib
{
    public enum GestureMode
    {
        Canvas,
        Camera,
        Off
    }
}
