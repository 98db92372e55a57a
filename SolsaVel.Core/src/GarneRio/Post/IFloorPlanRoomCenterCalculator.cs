/*
 * Maps a room outline of 2D points to a RectangleF result.
 */
using System.Drawing;
using System.Numerics;

namespace SolsaVel.Core.GarneRio.Post
{
    public interface IFloorPlanRoomCenterCalculator
    {
        RectangleF GetCenterPoint(List<Vector2> outline);
    }
}
