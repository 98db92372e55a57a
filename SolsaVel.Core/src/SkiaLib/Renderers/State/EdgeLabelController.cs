/*
 * Holds edge labels between frames. Invalidate marks them stale, PrerenderSetup then empties the
 * list, the render pass refills it, and RenderPassComplete keeps that result for later frames.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SolsaVel.Core.SkiaLib.Renderers.State;

public class EdgeLabelController : IEdgeLabelController
{
    /// <summary>
    /// Null except during an invalidated pass, so labels can only be added while regenerating.
    /// </summary>
    public List<SkiaEdgeLabel> EdgeLabels => _edgeLengthsNeedGenerating ? _edgeLabels : null;

    public ReadOnlyCollection<SkiaEdgeLabel> ReadOnlyEdgeLabels => _edgeLabels.AsReadOnly();

    private readonly List<SkiaEdgeLabel> _edgeLabels = new();
    private bool _edgeLengthsNeedGenerating = false;
    
    public void Dispose()
    {
        _edgeLabels?.Clear();
    }

    public void RenderPassComplete()
    {
        _edgeLengthsNeedGenerating = false;
    }

    public void PrerenderSetup()
    {
        if (_edgeLengthsNeedGenerating)
            _edgeLabels?.Clear();
    }

    public void Invalidate()
    {
        _edgeLengthsNeedGenerating = true;
    }
}
