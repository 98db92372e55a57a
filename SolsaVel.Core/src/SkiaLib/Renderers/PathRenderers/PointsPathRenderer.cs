/*
 * Renders a path as standalone point markers: nodes are equilateral triangles instead of circles.
 * Edges between consecutive default points are drawn with the theme's thick dotted paint, but only
 * when the supplied callback allows it. The same callback decides whether AppendRiseAndGroundLines
 * emits rise lines or only moves the pen to the last point's ground projection. RenderNodes
 * rebuilds the triangle from the current theme, and the RenderNode override then reuses it for
 * every point, so RenderNodes must run before that override is used.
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
    public class PointsPathRenderer : PathRenderer
    {

        /// <summary>
        /// Queried on every call rather than read once, so the edge setting can change between
        /// calls.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Func<bool> _shouldRenderEdges; 
        private readonly SKPath _trianglePath;
        private readonly double _rootThree;

        public PointsPathRenderer(
            IProjectionController projectionController,
            IColorController colorController,
            IEdgeLabelController edgeLabelController,
            ISkiaVisibiltyController visibiltyController,
            Func<bool> shouldRenderEdges)
            : base(projectionController, colorController, edgeLabelController, visibiltyController)
        {
            _shouldRenderEdges = shouldRenderEdges;
            _trianglePath = new SKPath();
            _rootThree = Math.Sqrt(3);
        }

        public override void Dispose()
        {
            _trianglePath?.Dispose();
            base.Dispose();
        }

        public override void AppendRiseAndGroundLines(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path)
        {
            if (!_shouldRenderEdges())
            {
                // With edges hidden, no segment is added; the pen only moves to the last point's
                // ground projection.
                var to = ProjectionController.GetProjection(path.LastPoint, camera, true);
                skPath.MoveTo(to.X, to.Y);
                return;
            }
            foreach (var point in path.m_PointsPause)
            {
                var projection = ProjectionController.GetProjection(point, camera);
                var ground = ProjectionController.GetProjection(point, camera, true);
                skPath.MoveTo(projection.X, projection.Y);
                skPath.LineTo(ground.X, ground.Y);
            }
        }

        public override void RenderEdges(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            if (!_shouldRenderEdges()) return;

            // Clearing the chain means the first matching point starts the walk without producing
            // an edge.
            _lastPoint = null;

            foreach (var point in path.m_PointsPause.Where(point => point == null || point.IsDefaultPoint()))
            {
                var edge = AddEdgeToPoint(point, layer.LayerIndex, path);
                if (edge == null) continue;

                RenderEdge(theme, camera, layer, path, canvas, edge, theme.DottedLineThickPaint);
                var id = point.ID;

                // The check runs after the point's edge is drawn, so the edge ending at RenderTo
                // is included.
                if (id == RenderTo)
                    break;
            }
        }

        public override void AppendEdges(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path, BravodexPoint pendingIgnorePoint)
        {
            // Only the pen position changes and no segment is added. Nothing happens at all when
            // the last point is the pending ignore point.
            if (path.LastPoint == pendingIgnorePoint) return;
            var to = ProjectionController.GetProjection(path.LastPoint, camera);
            skPath.MoveTo(to.X, to.Y);
        }

        public override void RenderNodes(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            // Builds an equilateral triangle with side 2 × NodeRadius and height √3/2 × side,
            // centred on its bounding box. NodeRadius 5 gives side 10 and height ≈ 8.66, with the
            // apex at (0, -4.33) and base corners at (±5, 4.33).
            float sideLength = theme.NodeRadius * 2;
            float height = 0.5f * (float)_rootThree * sideLength;
            float a = height / 2;
            float b = sideLength / 2;

            // Resetting first keeps repeated calls from adding a second triangle to the same path.
            _trianglePath.Reset();
            _trianglePath.MoveTo(0, -a);
            _trianglePath.LineTo(-b, a);
            _trianglePath.LineTo(b, a);
            _trianglePath.Close();

            // Every node is passed with asIgnorePoint true when the color controller picks its
            // color.
            foreach (var point in path.m_Points.Where(point => point == null || point.IsIgnoreOrDefaultPoint()))
                RenderNode(theme, camera, layer, path, canvas, point, theme.PointPaint, true);
        }

        /// <summary>
        /// The radius argument is ignored, because the triangle's size was fixed in RenderNodes.
        /// SKAutoCanvasRestore undoes the translation when the block ends.
        /// </summary>
        public override void RenderNode(SKCanvas canvas, float x, float y, float radius, SKPaint paint)
        {
            using (new SKAutoCanvasRestore(canvas))
            {
                canvas.Translate(x, y);
                canvas.DrawPath(_trianglePath, paint);
            }
        }

    }
}
