/*
 * Provides the shared drawing machinery for path renderers. Subclasses decide which points become
 * edges, nodes and rise lines, then call the protected helpers here. The helpers project points
 * through the projection controller, drop geometry outside the normalised camera rectangle, draw
 * with colors from the color controller, and report drawn edges and points to the visibility
 * controller. Edges are chained through the shared _lastPoint, so a subclass must clear or seed it
 * before each walk. RenderEdgesUpTo sets RenderTo only for one RenderEdges call, and subclasses
 * compare point IDs against it to stop early.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;
using System;
using System.Diagnostics;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers
{
    public abstract class PathRenderer : IPathRenderer, IDisposable
    {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IProjectionController _projectionController; 
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IColorController _colorController; 
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IEdgeLabelController _edgeLabelController; 
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ISkiaVisibiltyController _visibilityController; 
        /// <summary>
        /// Previous point of the edge walk in progress. AddEdgeToPoint reads and replaces it, so it
        /// carries state between calls on the same renderer instance.
        /// </summary>
        protected BravodexPoint _lastPoint;

        public abstract void AppendRiseAndGroundLines(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path);
        public abstract void RenderEdges(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path);
        public abstract void AppendEdges(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path, BravodexPoint pendingIgnorePoint);
        public abstract void RenderNodes(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path);

        protected PathRenderer(
            IProjectionController projectionController,
            IColorController colorController,
            IEdgeLabelController edgeLabelController,
            ISkiaVisibiltyController visibilityController)
        {
            _projectionController = projectionController;
            _colorController = colorController;
            _edgeLabelController = edgeLabelController;
            _visibilityController = visibilityController;
        }

        protected IProjectionController ProjectionController => _projectionController;
        protected ISkiaVisibiltyController VisibilityController => _visibilityController;

        /// <summary>
        /// Point ID at which an edge walk stops; null means the whole path is rendered. While it
        /// has a value, RenderEdge keeps the caller's paint color instead of asking the color
        /// controller for one.
        /// </summary>
        protected int? RenderTo { get; private set; }

        public virtual void Dispose() { }

        /// <summary>
        /// Renders edges up to and including the point whose ID equals to. The value is exposed
        /// through RenderTo and cleared afterwards, so later full renders are unaffected.
        /// </summary>
        public virtual void RenderEdgesUpTo(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path, int to)
        {
            RenderTo = to;
            RenderEdges(theme, camera, canvas, layer, path);
            RenderTo = null;
        }

        /// <summary>
        /// Inclusive test against the camera rectangle, which is centred on the origin in
        /// normalised coordinates. A point lying exactly on the border counts as on screen.
        /// </summary>
        protected bool PointOnScreen(Vector2 v, SkiaCamera camera) =>
            v.X >= -camera.NormalisedHalfWidth && v.X <= camera.NormalisedHalfWidth
                && v.Y >= -camera.NormalisedHalfHeight && v.Y <= camera.NormalisedHalfHeight;

        /// <summary>
        /// Rejection is conservative: an edge is off screen only when both ends lie beyond the same
        /// side. With half-width 1, an edge from (-2, 0) to (2, 0) is kept because its ends are on
        /// opposite sides. A diagonal that passes outside a corner is also kept.
        /// </summary>
        protected bool EdgeOnScreen(Vector2 start, Vector2 end, SkiaCamera camera) =>
            !((start.X < -camera.NormalisedHalfWidth && end.X < -camera.NormalisedHalfWidth)
                || (start.X > camera.NormalisedHalfWidth && end.X > camera.NormalisedHalfWidth)
                || (start.Y < -camera.NormalisedHalfHeight && end.Y < -camera.NormalisedHalfHeight)
                || (start.Y > camera.NormalisedHalfHeight && end.Y > camera.NormalisedHalfHeight));

        /// <summary>
        /// Chains successive points into edges. While _lastPoint is null, the first call returns
        /// null, and each later call returns an edge from the previous point. Feeding A, B, C
        /// yields null, A→B, then B→C.
        /// </summary>
        protected BravodexEdge AddEdgeToPoint(BravodexPoint p,
                                             int layerIndex,
                                             BravodexPath path = null,
                                             bool? traceStart = null,
                                             bool? traceEnd = null)
        {
            BravodexEdge edge = null;
            if (_lastPoint != null)
            {
                edge = new BravodexEdge
                {
                    Start = _lastPoint,
                    End = p,
                    Path = path,
                    Layer = layerIndex,
                };
            }
            _lastPoint = p;
            return edge;
        }

        protected void RenderEdge(SkiaTheme theme, SkiaCamera camera, SkiaLayerData layer, BravodexPath path, SKCanvas canvas, BravodexEdge edge, SKPaint paint)
        {
            if (edge == null) return;

            var from = ProjectionController.GetProjection(edge.Start, camera);
            var to = ProjectionController.GetProjection(edge.End, camera);

            // The length label and the edge visibility check are recorded before the screen test,
            // so edges outside the camera still get labels.
            AddEdgeLength(edge.Start, edge.End, layer, camera);

            if (!EdgeOnScreen(from, to, camera))
            {
                // We can safely skip this edge - it is not visible within our camera perspective
                return;
            }

            // The paint comes from the theme and is reused, so its color and blend mode are saved
            // here and restored after drawing. Src blend replaces the destination pixels instead
            // of blending over them.
            SKColor color = paint.Color;
            SKBlendMode blendMode = paint.BlendMode;
            paint.BlendMode = SKBlendMode.Src;
            // During a partial render the caller's paint color is kept; otherwise the color
            // controller picks a color for this path and layer.
            if (!RenderTo.HasValue) paint.Color = _colorController.GetColor(path, layer);
            canvas.DrawLine(from.X, from.Y, to.X, to.Y, paint);
            VisibilityController?.CheckEdge(from, to);
            paint.Color = color;
            paint.BlendMode = blendMode;
        }

        protected void RenderNode(SkiaTheme theme, SkiaCamera camera, SkiaLayerData layer, BravodexPath path, SKCanvas canvas, BravodexPoint point, SKPaint paint, bool asIgnorePoint = false)
        {
            if (point == null)
                return;
            Vector2 projection = ProjectionController.GetProjection(point, camera);
            if (!PointOnScreen(projection, camera))
                return;

            SKColor color = paint.Color;
            SKBlendMode blendMode = paint.BlendMode;
            paint.BlendMode = SKBlendMode.Src;
            paint.Color = _colorController.GetColor(point, path, layer, asIgnorePoint);

            float x = projection.X, y = projection.Y;
            // Tagged points use the selected radius minus half the selection stroke width. For
            // example, a selected radius of 10 and a stroke width of 4 give 8.
            float radius = (point.UserTag == null) ? theme.NodeRadius : theme.NodeSelectedRadius - theme.SelectedLinePaint.StrokeWidth / 2;

            // Dispatches to the virtual overload, so a subclass can replace the circle with
            // another shape.
            RenderNode(canvas, x, y, radius, paint);

            paint.Color = color;
            paint.BlendMode = blendMode;
            VisibilityController?.CheckPoint(projection);
        }

        public virtual void RenderNode(SKCanvas canvas, float x, float y, float radius, SKPaint paint)
        {
            canvas.DrawCircle(x, y, radius, paint);
        }

        public void RenderRiseLineAndGroundDot(BravodexPoint point, SKCanvas canvas, SkiaTheme theme, SkiaCamera camera)
        {
            Vector2 projection = ProjectionController.GetProjection(point, camera);
            // The extra true argument requests the ground projection. The rise line joins the two
            // projections, and the ground dot is drawn at half the node radius.
            Vector2 ground = ProjectionController.GetProjection(point, camera, true);
            RenderRiseLine(projection, ground, canvas, theme, camera);
            RenderGroundPoint(ground, canvas, theme, camera);
        }

        protected void RenderRiseLine(Vector2 point, Vector2 ground, SKCanvas canvas, SkiaTheme theme, SkiaCamera camera)
        {
            if (!EdgeOnScreen(point, ground, camera))
            {
                // We can safely skip this rise line - it is not visible within our camera perspective
                return;
            }

            canvas.DrawLine(point.X, point.Y, ground.X, ground.Y, theme.DottedLinePaint);
        }

        private void RenderGroundPoint(Vector2 ground, SKCanvas canvas, SkiaTheme theme, SkiaCamera camera)
        {
            if (!PointOnScreen(ground, camera))
            {
                // We can skip this ground point, if it is not within our screen
                return;
            }

            canvas.DrawCircle(ground.X, ground.Y, theme.NodeRadius / 2, theme.IgnorePointPaint);
        }

        protected void AddEdgeLength(BravodexPoint from, BravodexPoint to, SkiaLayerData layer, SkiaCamera camera)
        {
            // A null end produces neither a visibility check nor a label.
            if (from == null || to == null) return;

            VisibilityController?.CheckEdge(from, to, ProjectionController, camera);

            // Labels are collected only when the label controller exposes a list.
            if (_edgeLabelController?.EdgeLabels == null) return;

            Vector3 startPos = from.Position(camera);
            Vector3 endPos = to.Position(camera);
            // The label text comes from the distance between the two points' Position(camera)
            // vectors, not from the projected screen coordinates.
            float distance = SkiaLibUtils.Distance(startPos, endPos);

            string text = SkiaLibUtils.GetLengthText(distance, false, false, 0, null);
            _edgeLabelController?.EdgeLabels?.Add(new SkiaEdgeLabel
            {
                Text = text,
                Start = SkiaLibUtils.ToVector3(from),
                End = SkiaLibUtils.ToVector3(to),
                StartID = from.ID,
                EndID = to.ID,
                LayerIndex = layer.LayerIndex,
            });
        }

    }
}
