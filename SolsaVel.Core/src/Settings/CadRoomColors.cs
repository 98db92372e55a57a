/*
 * A tri-state setting in which None is distinct from explicit On and Off.
 */
namespace SolsaVel.Core.Settings
{
    public enum CadRoomColors
    {
        None,
        On,
        Off
    }
}
