/*
 * Where a decoration draws relative to paths; see IRendererDecoration.RenderAt.
 */
namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public enum DetailLayer
{
    Behind,
    InFront
}
