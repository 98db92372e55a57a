/*
 * Draws wall paths from two point lists. Each point in m_PointsPause is projected with the
 * GetProjection flag off and on, and a line joins the two projections. WallPoints form the wall's
 * edges and outline. Edge rendering and edge appending both track the previous point in the shared
 * _lastPoint field, which each pass resets before it starts.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using SkiaSharp;
using System.Numerics;
using BravaFen;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers;

public class WallPathRenderer : PathRenderer
{
    public WallPathRenderer(IProjectionController projectionController, IColorController colorController, IEdgeLabelController edgeLabelController, ISkiaVisibiltyController visibiltyController)
        : base(projectionController, colorController, edgeLabelController, visibiltyController)
    {
    }

    public override void AppendRiseAndGroundLines(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path)
    {
        // The path's current end is saved so that, after the joining lines move the pen away, the
        // WallPoints outline continues from where the path left off.
        SKPoint lastPoint = skPath.LastPoint;

        foreach (BravodexPoint bravodexPoint in path.m_PointsPause)
        {
            Vector2 lineEnd;
            Vector2 lineStart = this.ProjectionController.GetProjection(bravodexPoint, camera, false);
            lineEnd = this.ProjectionController.GetProjection(bravodexPoint, camera, true);

            // MoveTo starts a separate contour for each point, so the joining lines are not
            // connected to each other.
            skPath.MoveTo(lineStart.X, lineStart.Y);
            skPath.LineTo(lineEnd.X, lineEnd.Y);
        }

        skPath.MoveTo(lastPoint);

        foreach (BravodexPoint bravodexPoint in path.WallPoints)
        {
            Vector2 projection = this.ProjectionController.GetProjection(bravodexPoint, camera, true);
            skPath.LineTo(projection.X, projection.Y);
        }
    }

    public override void RenderEdges(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
    {
        // Reset so the first wall point does not pair with a point from an earlier pass; a null
        // edge is skipped.
        _lastPoint = null;

        foreach (BravodexPoint bravodexPoint in path.WallPoints)
        {
            var edge = this.AddEdgeToPoint(bravodexPoint, layer.LayerIndex, path);
            if (edge is null)
                continue;
            this.RenderEdge(theme, camera, layer, path, canvas, edge, theme.LinePaint);
            // Stops after the point whose ID equals RenderTo, so edges are drawn only up to that
            // point.
            if (bravodexPoint.ID == this.RenderTo)
                break;
        }
    }

    public override void AppendEdges(SKPath skPath, SkiaCamera camera, SkiaLayerData layer, BravodexPath path, BravodexPoint pendingIgnorePoint)
    {
        _lastPoint = null;

        foreach (BravodexPoint bravodexPoint in path.WallPoints)
        {
            // Reaching the pending point ends the method. That point and every later wall point
            // are left out of both the path and the edge lengths.
            if (bravodexPoint == pendingIgnorePoint)
                return; 

            Vector2 projection = this.ProjectionController.GetProjection(bravodexPoint, camera, false);
            skPath.LineTo(projection.X, projection.Y);

            // Passed the previous point, which is null for the first wall point.
            this.AddEdgeLength(_lastPoint, bravodexPoint, layer, camera);
            _lastPoint = bravodexPoint;
        }
    }

    public override void RenderNodes(SkiaTheme theme, SkiaCamera camera, SKCanvas canvas, SkiaLayerData layer, BravodexPath path)
    {
        // Points from m_Points are drawn, with the final flag true, only where
        // IsIgnoreOrDefaultPoint does not return false. Every wall point is then drawn with the
        // flag false.
        foreach (BravodexPoint bravodexPoint in path.m_Points.Where(point => point?.IsIgnoreOrDefaultPoint() is not false))
            this.RenderNode(theme, camera, layer, path, canvas, bravodexPoint, theme.PointPaint, true);

        foreach (BravodexPoint bravodexPoint in path.WallPoints)
            this.RenderNode(theme, camera, layer, path, canvas, bravodexPoint, theme.PointPaint, false);
    }
}
