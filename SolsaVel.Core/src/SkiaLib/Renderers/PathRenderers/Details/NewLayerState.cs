/*
 * Steps for placing a new layer: origin, then datum, then Done.
 */
namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public enum NewLayerState
{
    SetOrigin,
    SetDatum,
    Done
}
