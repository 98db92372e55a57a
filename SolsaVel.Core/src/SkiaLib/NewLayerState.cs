/*
 * Stages of new layer setup, declared as SetOrigin, SetDatum, then Done.
 */
namespace SolsaVel.Core.SkiaLib
{
    public enum NewLayerState
    {
        SetOrigin,
        SetDatum,
        Done
    }
}
