/*
 * Draws a traced path as curves. Flight points between two default points are collected in a
 * Bezier cache and flushed as one segment when the next default point arrives; that default point
 * is then cached again to start the following segment. One cache holds the ground projections used
 * by rise and ground lines, and the other holds the edges and also accumulates 3D length. Process
 * performs the shared edge walk and hands each finished segment to a callback, which either
 * renders it or appends it to an SKPath. Smoothing applies to smooth-trace paths or when the
 * global trace-smoothing setting is on.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;
using System.Linq;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers
{
    public class TracePathRenderer : PathRenderer
    {

        /// <summary>
        /// Cache for ground curves, created without a label controller.
        /// </summary>
        private readonly BezierPath _groundPath;
        private readonly BezierPath _edgePath;
        /// <summary>
        /// The same controller that is passed to the base class, held here because the base field
        /// is private.
        /// </summary>
        private readonly IColorController _colorController;

        public TracePathRenderer(
            IProjectionController projectionController,
            IColorController colorController,
            IEdgeLabelController edgeLabelController,
            ISkiaVisibiltyController visibilityController)
            : base(projectionController, colorController, edgeLabelController, visibilityController)
        {
            _groundPath = new BezierPath(null);
            _edgePath = new BezierPath(edgeLabelController);
            _colorController = colorController;
        }

        public override void Dispose()
        {
            _groundPath?.Dispose();
            _edgePath?.Dispose();
            base.Dispose();
        }

        public override void AppendRiseAndGroundLines(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path)
        {
            bool flag = MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve;
            _groundPath.ResetBezierCache();
            // Start of the next ground segment, initially wherever the caller's path already ends.
            SKPoint m_LastPoint = skPath.LastPoint;
            foreach (BravodexPoint point in path.m_Points)
            {
                Vector2 projection = ProjectionController.GetProjection(point, camera);
                Vector2 ground = ProjectionController.GetProjection(point, camera, true);
                // Rise lines go to points that are neither default nor ignore points, plus any
                // point flagged TracerRiserLine.
                if (!point.IsDefaultPoint() && !point.IsIgnorePoint() || point.TracerRiserLine)
                {
                    skPath.MoveTo(projection.X, projection.Y);
                    skPath.LineTo(ground.X, ground.Y);
                }
                if (point.IsFlightPoint())
                {
                    _groundPath.AddPointToBezierCache(point, ground);
                }
                else if (point.IsDefaultPoint())
                {
                    // Trace D1, F1, F2, D2. At D1 the cache is empty, so a straight ground line
                    // runs from the path's end to D1's ground projection, and D1 is cached. F1 and
                    // F2 join the cache. At D2 the cache holds three points, so D2 is added and
                    // the curve from D1 to D2 is appended.
                    switch (_groundPath.BezierLength)
                    {
                        case 0:
                            skPath.MoveTo(m_LastPoint);
                            skPath.LineTo(ground.X, ground.Y);
                            break;
                        case > 0:
                            _groundPath.AddPointToBezierCache(point, ground);
                            _groundPath.BuildBezier(flag);
                            skPath.MoveTo(m_LastPoint);
                            _groundPath.AppendTo(skPath, layer, flag);
                            break;
                    }
                    m_LastPoint = skPath.LastPoint;
                    // Caching the default point again makes it the first point of the next ground
                    // segment.
                    _groundPath.AddPointToBezierCache(point, ground);
                }
            }
        }

        public override void RenderEdges(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            bool smooth = path.PathType == BravodexPath.BravodexPathType.SmoothTrace || MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve;
            Process(path: path, camera: camera, layerIndex: layer.LayerIndex,
                pendingIgnorePoint: null, // We don't have one in here
                onFinish: () =>
                {
                    // The color is looked up for each segment at the moment that segment is
                    // rendered.
                    SKColor color = _colorController.GetColor(path, layer);
                    _edgePath.Render(theme, layer, canvas, color, smooth);
                });
        }


        public override void AppendEdges(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path, BravodexPoint pendingIgnorePoint)
        {

            bool smooth = path.PathType == BravodexPath.BravodexPathType.SmoothTrace || MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve;
            // The walk stops before pendingIgnorePoint, and each finished segment is appended to
            // skPath.
            Process(path: path,
                camera: camera,
                layerIndex: layer.LayerIndex,
                pendingIgnorePoint: pendingIgnorePoint,
                onFinish: () => _edgePath.AppendTo(skPath, layer, smooth));

        }

        public void RenderSingleEdge(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, BravodexEdge edge)
        {
            bool smooth = edge.Path.PathType == BravodexPath.BravodexPathType.SmoothTrace || MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve;
            _lastPoint = null;
            _edgePath.ResetBezierCache();

            var found = false;

            foreach (var point in edge.Path.m_Points.Where(point => point == null || point.IsFlightOrDefaultPoint()))
            {
                // Points before the edge's start are skipped, and the walk stops once the end
                // point is cached.
                found |= point.ID == edge.Start.ID;
                if (!found) continue;

                // The projection uses the edge's own layer index.
                Vector2 projection = ProjectionController.GetProjection(point, camera, layerIndex: edge.Layer);

                _edgePath.AddPointToBezierCache(point, projection);
                if (point.ID == edge.End.ID) break;
            }

            // The whole span is built once after the walk and drawn with theme.LinePaint, without
            // asking the color controller.
            _edgePath.BuildBezier(smooth);
            canvas.DrawPath(_edgePath.Path, theme.LinePaint);
        }

        /// <summary>
        /// Walks flight and default points and ends at pendingIgnorePoint, which is not cached, or
        /// at RenderTo.
        /// </summary>
        private void Process(BravodexPath path, SkiaCamera camera, int layerIndex, BravodexPoint pendingIgnorePoint, System.Action onFinish)
        {
            _edgePath.ResetBezierCache();
            Vector2? prevProjection = null;
            Vector3? prevPosition = null;
            int? startID = null;

            foreach (BravodexPoint point in path.m_Points.Where(point => point == null || point.IsFlightOrDefaultPoint()))
            {
                if (point == pendingIgnorePoint) break;
                startID ??= point.ID;

                Vector3 position3D = point.Position(camera);
                // BezierDistance grows by the 3D distance between consecutive points, independent
                // of the projection.
                if (prevPosition.HasValue)
                    _edgePath.BezierDistance += SkiaLibUtils.Distance(prevPosition.Value, position3D);
                prevPosition = point.Position(camera);
                Vector2 projection = ProjectionController.GetProjection(point, camera, layerIndex: layerIndex);
                _edgePath.AddPointToBezierCache(point, projection);
                
                // Visibility is checked for each projected step between consecutive points.
                if (prevProjection.HasValue)
                    VisibilityController?.CheckEdge(prevProjection.Value, projection);
                
                prevProjection = projection;

                // Flight points only extend the segment; a default point flushes it once the cache
                // holds at least two points. For D1, F1, D2: D1 alone is too short, F1 is a flight
                // point, and D2 flushes D1–F1–D2.
                if (point.IsFlightPoint() || _edgePath.BezierLength < 2) continue;

                onFinish?.Invoke();

                // Restart Edge
                startID = point.ID;
                prevPosition = position3D;
                _edgePath.AddPointToBezierCache(point, projection);

                // RenderTo is tested only after a segment is flushed, so the walk stops after
                // drawing the segment that ends at that point.
                var id = point.ID;
                if (id == RenderTo)
                    break;
            }
        }

        public override void RenderNodes(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            // Nodes use the base circle drawing with asIgnorePoint false.
            foreach (var point in path.m_Points.Where(point => point == null || point.IsIgnoreOrDefaultPoint()))
            {
                RenderNode(theme, camera, layer, path, canvas, point, theme.PointPaint);
            }
        }
    }
}
