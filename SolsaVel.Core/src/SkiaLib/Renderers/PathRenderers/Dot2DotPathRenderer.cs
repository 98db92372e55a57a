/*
 * Renders straight-line paths whose points are joined in order. The ground-line method draws a
 * vertical line from each paused point down to its ground projection and, for default points,
 * links successive ground projections into a ground trace. Edges are either drawn one at a time
 * through the base class's AddEdgeToPoint and RenderEdge, or appended to a caller's SKPath with
 * each segment length recorded.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers
{
    public class Dot2DotPathRenderer : PathRenderer
    {
        public Dot2DotPathRenderer(IProjectionController projectionController, IColorController colorController, IEdgeLabelController edgeLabelController, ISkiaVisibiltyController visibilityController)
            : base(projectionController, colorController, edgeLabelController, visibilityController)
        {
        }
        public override void AppendRiseAndGroundLines(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path)
        {
            foreach (BravodexPoint point in path.m_PointsPause)
            {
                // Each point starts again from the path's current end. After a default point's
                // ground line, that end is its ground projection. After any other point,
                // MoveTo(start) leaves it unchanged, so the ground trace joins only default
                // points.
                SKPoint start = skPath.LastPoint;
                Vector2 groundProjection = ProjectionController.GetProjection(point, camera, groundPoint: true);
                Vector2 projection = ProjectionController.GetProjection(point, camera);

                skPath.MoveTo(projection.X, projection.Y);
                skPath.LineTo(groundProjection.X, groundProjection.Y);
                skPath.MoveTo(start);

                if (point.IsDefaultPoint())
                    skPath.LineTo(groundProjection.X, groundProjection.Y); // draw ground
            }
        }
        public override void RenderEdges(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            _lastPoint = null;
            // Null entries also pass this filter.
            IEnumerable<BravodexPoint> defaultPoints = path.m_PointsPause.Where(point => point?.IsDefaultPoint() ?? true);
            foreach (BravodexPoint point in defaultPoints)
            {
                // Points for which the base class builds no edge are skipped without drawing.
                BravodexEdge edge = AddEdgeToPoint(point, layer.LayerIndex, path);
                if (edge == null) continue;

                RenderEdge(theme, camera, layer, path, canvas, edge, theme.LinePaint);
                // Drawing stops once the edge ending at the RenderTo point has been drawn.
                if (point.ID == RenderTo) break; // render till point ID
            }
        }

        public override void AppendEdges(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path, BravodexPoint pendingIgnorePoint)
        {
            // Clearing _lastPoint means the first appended point is recorded with a null
            // predecessor.
            _lastPoint = null;
            IEnumerable<BravodexPoint> defaultPoints = path.m_PointsPause.Where(point => point?.IsDefaultPoint() ?? true);
            foreach (BravodexPoint point in defaultPoints)
            {
                // Returning here drops the pending ignore point and every default point after it
                // from the SKPath.
                if (point == pendingIgnorePoint) return; // drawing until pending "ignore" point
                
                Vector2 next = ProjectionController.GetProjection(point, camera);
                // LineTo starts from the SKPath's current point, so the first segment joins from
                // wherever the caller left the path.
                skPath.LineTo(next.X, next.Y);
                
                AddEdgeLength(_lastPoint, point, layer, camera);
                _lastPoint = point;
            }

            return;
        }

        public override void RenderNodes(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            foreach (BravodexPoint point in path.m_Points.Where(point => point?.IsIgnoreOrDefaultPoint() ?? true))
            {
                RenderNode(theme, camera, layer, path, canvas, point, theme.PointPaint);
            }
        }
    }
}
