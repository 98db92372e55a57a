/*
 * Tests projected points and edges against a clip region to decide whether the drawing is visible,
 * and exposes a read-only intersection collection.
 */
using SolsaVel.Core.SkiaLib.Camera;
using BravaFen;
using SkiaSharp;
using System;
using System.Collections.ObjectModel;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.State;


public interface ISkiaVisibiltyController : IDisposable
{
    public bool IsDrawingVisible { get; }
    public SKRect ClipRegion { get; }
    public ReadOnlyCollection<object> ReadOnlyIntersection { get; }

    public void PrerenderSetup();
    public void CheckPoint(Vector2 point);
    public void CheckEdge(Vector2 start, Vector2 end);
    public void CheckEdgeAndPoints(Vector2 start, Vector2 end);
    /// <summary>
    /// Unlike the Vector2 overloads, this one takes raw path points and projects them itself with
    /// the given controller and camera.
    /// </summary>
    public void CheckEdge(BravodexPoint start, BravodexPoint end, IProjectionController projectionController, SkiaCamera camera);
}
