/*
 * Renders a path as one straight segment from its first point to its last, and the points in
 * between produce no edges. Rise lines are drawn for intermediate pause points, and a single
 * ground line joins the first and last ground projections. An optional paint selector overrides
 * the theme's line paint. Nodes for the first, last and finish points are colored as regular
 * points, and the rest are passed as ignore points.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;
using System;
using System.Diagnostics;
using System.Linq;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers
{
    public class StraightLinePathRenderer : PathRenderer
    {

        /// <summary>
        /// When this is null, or when it returns null, theme.LinePaint is used.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Func<SkiaTheme, SKPaint> _linePaint; 

        public StraightLinePathRenderer(
            IProjectionController projectionController,
            IColorController colorController,
            IEdgeLabelController edgeLabelController,
            ISkiaVisibiltyController visibiltyController,
            Func<SkiaTheme, SKPaint> linePaint = null)
            : base(projectionController, colorController, edgeLabelController, visibiltyController) =>
            _linePaint = linePaint;

        public override void AppendRiseAndGroundLines(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path)
        {
            foreach (var point in path.m_PointsPause)
            {
                // The first and last points, matched by ID, get no rise line; only intermediate
                // pause points do.
                if (point.ID == path.FirstPoint.ID || point.ID == path.LastPoint.ID)
                    continue;
                var projection = ProjectionController.GetProjection(point, camera);
                var ground = ProjectionController.GetProjection(point, camera, true);
                skPath.MoveTo(projection.X, projection.Y);
                skPath.LineTo(ground.X, ground.Y);
            }
            var firstPoint = ProjectionController.GetProjection(path.FirstPoint, camera, true);
            var lastPoint = ProjectionController.GetProjection(path.LastPoint, camera, true);
            skPath.MoveTo(firstPoint.X, firstPoint.Y);
            skPath.LineTo(lastPoint.X, lastPoint.Y);
        }

        public override void RenderEdges(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            // Seeding _lastPoint with the first point makes AddEdgeToPoint return exactly one
            // edge, from first to last. A null first point leaves the edge null, and RenderEdge
            // then does nothing.
            _lastPoint = path.FirstPoint;
            var edge = AddEdgeToPoint(path.LastPoint, layer.LayerIndex, path);
            RenderEdge(theme, camera, layer, path, canvas, edge, _linePaint?.Invoke(theme) ?? theme.LinePaint);
        }

        public override void AppendEdges(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path, BravodexPoint pendingIgnorePoint)
        {
            if (path.LastPoint == pendingIgnorePoint) return;
            var to = ProjectionController.GetProjection(path.LastPoint, camera);
            // LineTo connects from whatever point skPath currently ends at.
            skPath.LineTo(to.X, to.Y);

            // The length label is added only when the segment is actually appended.
            AddEdgeLength(path.FirstPoint, path.LastPoint, layer, camera);
        }

        public override void RenderNodes(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            foreach (var point in path.m_Points.Where(point => point == null || point.IsIgnoreOrDefaultPoint()))
            {
                var isFirst = point == path.FirstPoint;
                var isLast = point == path.LastPoint;
                var id = point.ID;
                // The finish point is matched by ID against the layer result, while first and last
                // use reference equality.
                var isFinish =
                    layer?.Result?.FinishPoint != null
                    && id == layer.Result.FinishPoint.ID;
                // Only intermediate points that are not the finish point are drawn as ignore
                // points.
                RenderNode(theme, camera, layer, path, canvas, point, theme.PointPaint, !isFirst && !isLast && !isFinish);
            }
        }

    }
}
