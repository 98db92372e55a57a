/*
 * Keeps the edge label list used for drawing, with a read-only view, setup before a render pass, a
 * call once the pass completes, and invalidation.
 */
using SolsaVel.Core.SkiaLib.Camera;
using BravaFen;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SolsaVel.Core.SkiaLib.Renderers.State;

public interface IEdgeLabelController : IDisposable
{
    public List<SkiaEdgeLabel> EdgeLabels { get; }
    /// <summary>
    /// Wraps the list for readers; callers cannot change it through this view.
    /// </summary>
    public ReadOnlyCollection<SkiaEdgeLabel> ReadOnlyEdgeLabels { get; }

    public void RenderPassComplete();
    public void PrerenderSetup();
    public void Invalidate();
}
