/*
 * Base for onboarding renderers that draw a single layer. It exposes the first layer, owns a
 * camera whose canvas size follows each new image info, and offers an empty Reset hook that
 * subclasses can override.
 */
using System.Linq;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers;
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.OnBoardingTutorials;
public abstract class BaseOnBoardingSkiaRenderer : SingleLayerSkiaRenderer
{
    /// <summary>
    /// Null when Layers is null or empty.
    /// </summary>
    protected SkiaLayerData BaseLayer => Layers?.FirstOrDefault();

    protected readonly SkiaCamera _camera = new SkiaCamera();
    protected BaseOnBoardingSkiaRenderer()
    {
        _camera = new SkiaCamera();
    }

    protected BaseOnBoardingSkiaRenderer(SkiaTheme theme) : base(theme)
    {
        _camera = new SkiaCamera();
    }

    public override void OnImageInfoSet()
    {
        // The camera is resized before the base handler runs.
        _camera?.SetCanvasSize(ImageInfo);
        base.OnImageInfoSet();
    }

    public virtual void Reset()
    {
    }
}
