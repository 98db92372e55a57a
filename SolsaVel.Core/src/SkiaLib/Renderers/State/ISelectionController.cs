/*
 * Holds selection state for path drawings: enable flags per kind, selected layer, path, edge and
 * point indices, and the selected edge data. It also keeps an edit start layer and point. Taps are
 * resolved through the camera and indices step forward or back. Getters return the selected or
 * edit-start objects, plus text lines for display. It is disposable.
 */
using SolsaVel.Core.SkiaLib.Camera;
using BravaFen;
using SkiaSharp;
using System;

namespace SolsaVel.Core.SkiaLib.Renderers.State;

public interface ISelectionController : IDisposable
{
    /// <summary>
    /// CanSelect and HasSelection are read-only; the enable flags and indices are what callers set.
    /// </summary>
    public bool CanSelect { get; }
    public bool HasSelection { get; }
    public bool LayerSelectionEnabled { get; set; }
    public bool PointSelectionEnabled { get; set; }
    public bool EdgeSelectionEnabled { get; set; }
    public bool PathSelectionEnabled { get; set; }

    public int SelectedLayer { get; set; }
    public int SelectedPath { get; set; }
    public int SelectedEdge { get; set; }
    public int SelectedPoint { get; set; }

    public BravodexEdge SelectedEdgeData { get; set; }

    /// <summary>
    /// The edit start indices are kept apart from the selection, and GetEditStartLayer and
    /// GetEditStartPoint return the objects they point to.
    /// </summary>
    public int EditStartLayer { get; set; }    
    public int EditStartPoint { get; set; }    
    
    public void HandleTap(SKPoint canvasPoint, SkiaCamera camera);
    public void IncrementSelectedPoint(bool forward);
    public void IncrementSelectedEdge(bool forward);
    public void IncrementSelectedPath(bool forward);

    public string[] GetSelectedData();
    public SkiaLayerData GetEditStartLayer();
    public SkiaLayerData GetSelectedLayer();
    public BravodexPoint GetSelectedPoint();
    public BravodexPath GetSelectedPath();
    public BravodexPoint GetEditStartPoint();
}
