/*
 * Four door orientations that combine start or end with out or in.
 */
namespace SolsaVel.Core.GarneRio.Post;

public enum DoorOrientation
{
    StartOut,
    StartIn,
    EndOut,
    EndIn
}
