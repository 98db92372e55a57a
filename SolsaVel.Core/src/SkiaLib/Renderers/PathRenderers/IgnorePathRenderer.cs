/*
 * Renders ignore paths, whose edges are shown only while the supplied callback returns true. When
 * edges are shown, each paused point gets a rise line and default points get thick dotted edges.
 * When they are hidden, the ground and edge methods only move the SKPath cursor to the path's last
 * point, so whatever follows starts there without any line being drawn. Nodes are drawn at ignore
 * and default points, with the first point skipped for every path except the first one in its
 * layer.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers
{
    public class IgnorePathRenderer : PathRenderer
    {
        /// <summary>
        /// The callback is queried on every call, so its answer can change between frames.
        /// </summary>
        private readonly Func<bool> _shouldRenderEdges;

        public IgnorePathRenderer(IProjectionController projectionController, IColorController colorController, IEdgeLabelController edgeLabelController, ISkiaVisibiltyController visibiltyController, Func<bool> shouldRenderEdges)
            : base(projectionController, colorController, edgeLabelController, visibiltyController)
            => _shouldRenderEdges = shouldRenderEdges;

        public override void AppendRiseAndGroundLines(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path)
        {
            if (_shouldRenderEdges())
            {
                foreach (BravodexPoint point in path.m_PointsPause)
                {
                    Vector2 projection = ProjectionController.GetProjection(point, camera);
                    Vector2 groundProjection = ProjectionController.GetProjection(point, camera, groundPoint: true);

                    skPath.MoveTo(projection.X, projection.Y);
                    skPath.LineTo(groundProjection.X, groundProjection.Y);
                }
            }
            else
            {
                // Only the cursor moves, to the last point's ground projection, so the next ground
                // drawing continues from there.
                Vector2 vector = ProjectionController.GetProjection(path.LastPoint, camera, groundPoint: true);
                skPath.MoveTo(vector.X, vector.Y);
            }
        }
        public override void RenderEdges(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            if (!_shouldRenderEdges()) return;

            _lastPoint = null;
            IEnumerable<BravodexPoint> defaultPoints = path.m_PointsPause.Where(point => point?.IsDefaultPoint() ?? true);
            foreach (BravodexPoint point in defaultPoints)
            {
                BravodexEdge edge = AddEdgeToPoint(point, layer.LayerIndex, path);
                if (edge == null) continue;

                RenderEdge(theme, camera, layer, path, canvas, edge, theme.DottedLineThickPaint);
                // Drawing stops once the edge ending at the RenderTo point has been drawn.
                if (point.ID == RenderTo) break; // render till point ID
            }
        }
        public override void AppendEdges(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path, BravodexPoint pendingIgnorePoint)
        {
            // When the last point is the pending ignore point, the cursor stays where it is.
            // Otherwise it jumps without drawing to the last point's projection.
            if (path.LastPoint == pendingIgnorePoint) return;
            Vector2 vector = ProjectionController.GetProjection(path.LastPoint, camera);
            skPath.MoveTo(vector.X, vector.Y);
            return;
        }
        public override void RenderNodes(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
        {
            foreach (BravodexPoint point in path.m_Points.Where(point => point?.IsIgnoreOrDefaultPoint() ?? true))
            {
                // The first point is skipped unless this path is at index 0 of its layer. A null
                // layer, or a path not found in the layer, gives -1 and so also skips it.
                if (point == path.FirstPoint && (layer?.Paths?.IndexOf(path) ?? -1) != 0) continue;
                RenderNode(theme, camera, layer, path, canvas, point, theme.PointPaint, true);
            }
        }
    }
}
