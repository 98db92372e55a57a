/*
 * Floor plan modes. None is -1, so default(FloorPlanMode) is Wall (0).
 */
namespace SolsaVel.Core.GarneRio.Post
{
    public enum FloorPlanMode
    {
        None = -1,
        Wall,
        Door,
        Window,
        Stairs,
    }
}
