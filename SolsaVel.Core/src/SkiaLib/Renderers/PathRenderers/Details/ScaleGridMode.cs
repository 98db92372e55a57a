/*
 * Scale grid setting: Off, or one of Ground, Major and Minor.
 */
namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public enum ScaleGridMode
{
    Off,
    Ground,
    Major,
    Minor
}
