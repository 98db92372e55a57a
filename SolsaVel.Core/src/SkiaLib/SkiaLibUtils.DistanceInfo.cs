/*
 * Formatted run, rise, gradient and angle strings for one measured distance.
 */
namespace SolsaVel.Core.SkiaLib
{
    public class DistanceInformation
    {
        public string RunText;
        public string RiseText;
        public string GradientText;
        public string AngleText;
    }
}
