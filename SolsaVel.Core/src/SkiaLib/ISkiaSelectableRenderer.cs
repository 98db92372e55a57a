/*
 * Selection contract for path drawings, addressed by integer indices for layer, path, edge and
 * point. Flags can block edge selection or all selection. Each index kind steps forward or back,
 * taps arrive in canvas coordinates, and the current selection is described as a title plus data
 * lines.
 */
using System.Numerics;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib;

public interface ISkiaSelectableRenderer
{
    public int SelectedPoint { get; set; }
    public int SelectedEdge { get; set; }
    public int SelectedPath { get; set; }
    public int SelectedLayer { get; set; }
    
    public bool BlockEdgeSelection { get; set; }
    public bool BlockAllSelection { get; set; }
    
    public BravodexEdge SelectedBravodexEdge { get; }
    /// <summary>
    /// Settable so a caller can mark one point to be left out; IPathRenderer.AppendEdges takes a
    /// point of the same kind.
    /// </summary>
    public BravodexPoint PendingIgnorePoint { get; set; }
    
    public void IncrementSelectedPath(bool forward);
    public void IncrementSelectedEdge(bool forward);
    public void IncrementSelectedPoint(bool forward);
    public string GetSelectedTitle();
    public string[] GetSelectedData();
    public void OnDrawingTapped(SKPoint canvasPoint);
}
