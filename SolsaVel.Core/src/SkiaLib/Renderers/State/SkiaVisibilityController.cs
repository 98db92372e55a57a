/*
 * Decides, frame by frame, whether any projected point or edge falls inside a clip rectangle.
 * PrerenderSetup must run first each frame: it clears the visible flag and the collected hits,
 * then fetches the clip rectangle. The check methods afterwards OR their results into
 * IsDrawingVisible. Once the flag is true, further checks return at once, unless
 * DeveloperSettings.ShowClipRegion is on; in that case checking continues and every point or edge
 * that hits the clip region is recorded in the intersection list.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Camera;
using BravaFen;
using MvvmCross.Base;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace SolsaVel.Core.SkiaLib.Renderers.State
{
    public class SkiaVisibilityController : ISkiaVisibiltyController, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Func<SKRect> _getClipRect;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Func<SkiaCamera> _getCamera;

        private readonly List<object> _intersectionObjects;

        private SKRect _localClipRect;

        public SkiaVisibilityController(Func<SKRect> getClipRect = null, Func<SkiaCamera> getCamera = null)
        {
            _getClipRect = getClipRect;
            _getCamera = getCamera;
            _intersectionObjects = new List<object>();
            _localClipRect = SKRect.Empty;
        }

        public bool IsDrawingVisible { get; private set; }
        public SKRect ClipRegion => _localClipRect;
        public ReadOnlyCollection<object> ReadOnlyIntersection => _intersectionObjects.AsReadOnly();

        public void Dispose()
        {
            // Each collected item is disposed when it is disposable, and then the list is emptied.
            foreach (object current in _intersectionObjects)
            {
                current.DisposeIfDisposable();
            }

            _intersectionObjects.Clear();
        }

        public void PrerenderSetup()
        {
            IsDrawingVisible = false;
            _intersectionObjects.Clear();
            // With no provider, or an empty rectangle, every check returns immediately, so
            // IsDrawingVisible stays false for the whole frame.
            _localClipRect = _getClipRect?.Invoke() ?? SKRect.Empty;
        }

        public void CheckPoint(Vector2 point)
        {
            if (_localClipRect.IsEmpty) return;
            // This is a shortcut once visibility is established. It is bypassed while hits are
            // being collected for display.
            if (IsDrawingVisible && !DeveloperSettings.ShowClipRegion) return;

            bool isInside = SkiaLibUtils.FastPointInsideLocalClipRegion(_localClipRect, point.X, point.Y);
            if (DeveloperSettings.ShowClipRegion && isInside) _intersectionObjects.Add(point);

            IsDrawingVisible |= isInside;
            // An active camera transition counts as visible even when the point lies outside the
            // clip. This applies only in CheckPoint, not in the edge checks.
            IsDrawingVisible |= _getCamera?.Invoke()?.ActiveCamera is CameraTransition;

            return;
        }

        public void CheckEdge(Vector2 start, Vector2 end)
        {
            if (_localClipRect.IsEmpty) return;
            if (IsDrawingVisible && !DeveloperSettings.ShowClipRegion) return;

            bool intersects = SkiaLibUtils.FastEdgeIntersectWithLocalClipRegion(_localClipRect, start.X, start.Y, end.X, end.Y);
            // The start and end points are stored together as a single tuple object.
            if (DeveloperSettings.ShowClipRegion && intersects) _intersectionObjects.Add((start, end));

            IsDrawingVisible |= intersects;

            return;
        }

        public void CheckEdgeAndPoints(Vector2 start, Vector2 end)
        {
            CheckPoint(start);
            CheckPoint(end);
            CheckEdge(start, end);
            return;
        }

        public void CheckEdge(BravodexPoint from, BravodexPoint to, IProjectionController projectionController, SkiaCamera camera)
        {
            // A null endpoint is ignored and leaves the flag unchanged.
            if (from == null || to == null) return;

            Vector2 projection1 = projectionController.GetProjection(from, camera);
            Vector2 projection2 = projectionController.GetProjection(to, camera);
            CheckEdge(projection1, projection2);

            return;
        }
    }
}
