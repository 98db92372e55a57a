/*
 * Stair orientations numbered 0 to 3, with UpLeft as the default.
 */
namespace SolsaVel.Core.GarneRio.Post
{
    public enum StairsOrientation
    {
        UpLeft = 0,
        DownLeft,
        UpRight,
        DownRight
    }
}
