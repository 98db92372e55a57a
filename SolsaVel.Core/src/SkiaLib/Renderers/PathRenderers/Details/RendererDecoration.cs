/*
 * Base for path-renderer decorations. It holds the selection, projection and colour controllers
 * passed in through SetControllers, declares the drawing layer and render hook, and provides
 * on-screen tests against the camera's normalised half extents. The controllers are null before
 * SetControllers is called and after Dispose, so subclasses that use them depend on SetControllers
 * running first.
 */
using System.Numerics;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public abstract class RendererDecoration : IRendererDecoration, IDisposable
{
    protected ISelectionController SelectionController { get; private set; }
    protected IProjectionController ProjectionController { get; private set; }
    protected IColorController ColourController { get; private set; }
    
    public void SetControllers(ISelectionController selectionController, IProjectionController projectionController, IColorController colorController)
    {
        this.SelectionController = selectionController;
        this.ProjectionController = projectionController;
        this.ColourController = colorController;
    }
    
    public abstract DetailLayer RenderAt { get; }
    public abstract void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera);
    
    /// <summary>
    /// Called with the new data bounds; subclasses override it to rebuild geometry that depends on
    /// the data.
    /// </summary>
    public virtual void OnDataUpdated(BoxF bounds)
    {
        // No Op
    }
    
    public virtual void Dispose()
    {
        this.SelectionController = null;
        this.ProjectionController = null;
        this.ColourController = null;
    }

    /// <summary>
    /// The bounds are inclusive and centred on the origin: with a half width of 1, X must lie in
    /// [-1, 1].
    /// </summary>
    protected bool PointOnScreen(Vector2 v, SkiaCamera camera)
    {
        return
            v.X >= -camera.NormalisedHalfWidth &&
            v.X <= camera.NormalisedHalfWidth &&
            v.Y >= -camera.NormalisedHalfHeight &&
            v.Y <= camera.NormalisedHalfHeight;
    }

    /// <summary>
    /// Rejects an edge only when both endpoints lie beyond the same side. An edge such as (-2, 0.9)
    /// to (-0.9, 2), with half extents of 1, returns true even though it passes outside the corner.
    /// </summary>
    protected bool EdgeOnScreen(Vector2 start, Vector2 end, SkiaCamera camera)
    {
        return 
            !(start.X < -camera.NormalisedHalfWidth && end.X < -camera.NormalisedHalfWidth) &&
            !(start.X > camera.NormalisedHalfWidth && end.X > camera.NormalisedHalfWidth) &&
            !(start.Y < -camera.NormalisedHalfHeight && end.Y < -camera.NormalisedHalfHeight) &&
            !(start.Y > camera.NormalisedHalfHeight && end.Y > camera.NormalisedHalfHeight);
    }
}
