/*
 * Picks colours for paths and points from layer data and selection state.
 */
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib.Renderers.State;

public interface IColorController
{
    public bool SelectionActive { get; set; }

    public void PrerenderSetup();
    /// <summary>
    /// Both Apply methods change the colour passed by ref in place instead of returning a new one.
    /// </summary>
    public void ApplyAlphaStates(ref SKColor color, SkiaLayerData layer);
    public void ApplyMultiPathColour(ref SKColor lineColor, BravodexPath path);

    public SKColor GetColor(BravodexPath path, SkiaLayerData layer);
    public SKColor GetColor(BravodexPoint point, BravodexPath path, SkiaLayerData layer, bool asIgnorePoint = false);
}
