/*
 * Wall styles for CAD floorplans, Filled or Outline, with None unset.
 */
namespace SolsaVel.Core.Settings
{
    public enum CadFloorplanWallFormat
    {
        None,
        Filled,
        Outline
    }
}
