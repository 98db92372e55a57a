/*
 * Contract for extra drawings placed around path data. Each decoration is told the data bounds
 * when data updates and names the layer it draws at. It renders with a theme, canvas and camera,
 * and is handed the selection, projection and colour controllers.
 */
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Utilities;
using SkiaSharp;
using System;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;

public interface IRendererDecoration : IDisposable
{
    /// <summary>
    /// After origin and datum are set, all decorations will be rerendered
    /// </summary>
    public void OnDataUpdated(BoxF bounds);
    public DetailLayer RenderAt { get; }
    public void Render(SkiaTheme theme, SKCanvas canvas, SkiaCamera camera);
    /// <summary>
    /// Controllers arrive here instead of in Render, so an implementation must keep them between
    /// calls.
    /// </summary>
    public void SetControllers(ISelectionController selectionController, IProjectionController projectionController, IColorController colorController);
}
