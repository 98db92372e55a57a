/*
 * Steps of adding a room, from two anchors to a room point, then Done.
 */
namespace SolsaVel.Core.SkiaLib.Floorplan;

public enum AddRoomState
{
    None,
    WaitingOnFirstAnchor,
    WaitingOnSecondAnchor,
    SecondAnchorMatched,
    WaitingOnFirstRoomPoint,
    FirstRoomPointSampled,
    Done
}
