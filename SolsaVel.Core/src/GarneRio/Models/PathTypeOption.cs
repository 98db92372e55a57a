/*
 * Path type choices. LastUsed is -1, so Null is 0 and Points is 9.
 */
namespace SolsaVel.Core.GarneRio.Models
{
    public enum PathTypeOption
    {
        LastUsed = -1,
        Null,
        Dot2Dot,
        StraightLine,
        Trace,
        SmoothTrace,
        Arc,
        Wall,
        Circle,
        LastLeg,
        Points
    }
}
