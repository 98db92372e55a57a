/*
 * Window orientation, where Out (0) is the default and In is 1.
 */
namespace SolsaVel.Core.GarneRio.Post
{
    public enum WindowOrientation
    {
        Out = 0,
        In
    }
}
