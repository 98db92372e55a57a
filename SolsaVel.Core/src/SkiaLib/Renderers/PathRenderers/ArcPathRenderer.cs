/*
 * Renders arc-shaped paths by sending the projected arc points into two BezierPath builders: one
 * for the ground trace and one for the edge, which also carries the edge label. Process resets the
 * edge builder, fills it with the arc point projections, reports each projected segment to the
 * visibility controller, and then runs a callback that either appends the curve to a caller's
 * SKPath or draws it. Because _edgePath is a single shared builder, each call replaces the curve
 * left by the previous one. The ground-line method adds vertical rise lines at alternate arc
 * points and appends a smoothed ground curve.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;
using System;
using System.Linq;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers
{
    public class ArcPathRenderer : PathRenderer
    {
        /// <summary>
        /// This builder is created without a label controller, so appending the ground curve adds
        /// no edge labels.
        /// </summary>
        private readonly BezierPath _groundPath;
        private readonly BezierPath _edgePath;
        private readonly IColorController _colorController;

        public ArcPathRenderer(IProjectionController projectionController, IColorController colorController, IEdgeLabelController edgeLabelController, ISkiaVisibiltyController visibilityController)
            : base(projectionController, colorController, edgeLabelController, visibilityController)
        {
            _groundPath = new BezierPath();
            _edgePath = new BezierPath(edgeLabelController);
            _colorController = colorController;
        }

        public override void AppendRiseAndGroundLines(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path)
        {
            // Paths without an arc result add nothing to the SKPath.
            if (path.ArcResult == null) return;

            // The toggle alternates, so only the second, fourth and later even-numbered arc points
            // get a rise line. The ground curve still receives every point.
            bool toggle = false;
            // The current end of the SKPath is saved so the cursor can go back to it after the
            // rise lines are added as separate contours.
            SKPoint point = skPath.LastPoint;

            _groundPath.ResetBezierCache();
            foreach (BravodexPoint source in path.ArcResult.ArcPoints)
            {
                Vector2 projection1 = ProjectionController.GetProjection(source, camera);
                Vector2 projection2 = ProjectionController.GetProjection(source, camera, groundPoint: true);
                _groundPath.AddPointToBezierCache(source, projection2);

                if (!toggle)
                {
                    toggle = true;
                    continue;
                }

                toggle = false;
                skPath.MoveTo(projection1.X, projection1.Y);
                skPath.LineTo(projection2.X, projection2.Y);
            }
            // Moving back to the saved point means whatever the caller adds next continues from
            // where the path stood before the rise lines.
            skPath.MoveTo(point);

            _groundPath.BuildBezier(smooth: true);
            _groundPath.AppendTo(skPath, layer);
        }
        public override void RenderEdges(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            Process(path, camera, layer.LayerIndex, onFinish: () =>
            {
                SKColor color = _colorController.GetColor(path, layer);
                _edgePath.Render(theme, layer, canvas, color);
            });
        }
        public override void AppendEdges(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path, BravodexPoint pendingIgnorePoint)
        {
            // Nothing is appended when the pending ignore point is one of the path's paused
            // points.
            if (path.m_PointsPause?.Contains(pendingIgnorePoint) ?? false) return;
            Process(path, camera, layer.LayerIndex, onFinish: () =>
            {
                _edgePath.AppendTo(skPath, layer);
            });
        }
        public void RenderSingleEdge(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, BravodexEdge edge)
        {
            // A null edge gives a null path, which Process rejects without running the callback.
            // The layer index -1 is used only in that case.
            Process(edge?.Path, camera, edge?.Layer ?? -1, onFinish: () =>
            {
                // The curve is built directly instead of through Render or AppendTo, so no edge
                // label is produced. The cached points also remain until the next Process call
                // resets them.
                _edgePath.BuildBezier(true);
                canvas.DrawPath(_edgePath.Path, theme.LinePaint);
            });
        }

        private void Process(BravodexPath path, SkiaCamera camera, int layerIndex, Action onFinish)
        {
            // A null path, a missing arc result or an empty point list returns here without
            // invoking onFinish.
            if (path?.ArcResult?.ArcPoints?.Any() != true) return;
            // Path length is measured in perspective form while the camera is transitioning, has
            // no fixed projection, or is in Free3D mode.
            bool isPerspective = camera.ActiveCamera is CameraTransition || !camera.Projection.HasValue || camera.Projection == ProjectionModeEnum.Free3D;
          
            Vector2? prevProjection = null;
            _lastPoint = null;
            _edgePath.ResetBezierCache();
            // The length must be set after ResetBezierCache, because that reset sets
            // BezierDistance back to zero.
            _edgePath.BezierDistance = path.GetPathLength(isPerspective);

            foreach (BravodexPoint source in path.ArcResult.ArcPoints)
            {
                Vector2 projection = ProjectionController.GetProjection(source, camera, layerIndex: layerIndex);
                
                _edgePath.AddPointToBezierCache(source, projection);
                // The first point has no predecessor. Each later point reports the segment from
                // the previous projection to its own.
                if (prevProjection != null) VisibilityController?.CheckEdge(prevProjection.Value, projection);

                prevProjection = projection;
            }
            
            onFinish?.Invoke();
        }

        public override void RenderNodes(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            // A node is drawn at each ignore or default point, and then at the arc centre when the
            // result has one.
            foreach (BravodexPoint point in path.m_Points.Where(point => point?.IsIgnoreOrDefaultPoint() ?? true))
                RenderNode(theme, camera, layer, path, canvas, point, theme.PointPaint);

            if (path.ArcResult?.CentrePoint != null)
                RenderNode(theme, camera, layer, path, canvas, path.ArcResult.CentrePoint, theme.PointPaint);
            return;
        }

        /// <summary>
        /// Radius lines are drawn as ordinary edges using the theme's thin dashed paint.
        /// </summary>
        public void RenderRadiiEdge(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path, BravodexEdge edge)
            => RenderEdge(theme, camera, layer, path, canvas, edge, theme.DashedLineThinPaint);
    }
}
