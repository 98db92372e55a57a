/*
 * Collects projected 2D points together with their source points, turns them into an SKPath as
 * either a smooth spline or a polyline, and can add a length label for the result. Callers call
 * ResetBezierCache, then AddPointToBezierCache for each point, then AppendTo or Render; both of
 * those build the path, use it, and reset the cache. The backing lists grow but never shrink, and
 * _bezierLength marks how many entries belong to the current run, so slots are reused from run to
 * run. A 3D bounding box of the source coordinates is kept alongside and is used to size
 * multi-point labels.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using BravaFen;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace SolsaVel.Core.SkiaLib.Renderers.PathRenderers
{
    public class BezierPath : IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IEdgeLabelController _edgeLabelController;
        /// <summary>
        /// Each entry is a two-element array holding screen x and y. Entries at or beyond
        /// _bezierLength hold stale values from earlier runs.
        /// </summary>
        private readonly List<float[]> _bezierCache;
        private readonly List<BravodexPoint> _bezierPoints;

        private readonly SKPath _skPath;
        private int _bezierLength;
        /// <summary>
        /// These are per-axis bounds of the source XYZ values. The reset sets them to opposite
        /// extremes so that the first added point sets both min and max.
        /// </summary>
        private Vector3 _min, _max;


        public BezierPath(IEdgeLabelController edgeLabelController = null)
        {
            _edgeLabelController = edgeLabelController;

            _bezierCache = new List<float[]>();
            _bezierPoints = new List<BravodexPoint>();

            _skPath = new SKPath();
            _bezierLength = 0;
        }

        public int BezierLength => _bezierLength;
        public double BezierDistance { get; set; }
        public SKPath Path => _skPath;

        public void Dispose()
        {
            _skPath?.Dispose();
            _bezierCache?.Clear();
            _bezierPoints?.Clear();
        }

        public void AppendTo(SKPath path, SkiaLayerData layer, bool smooth = true)
        {
            BuildBezier(smooth);

            path.AddPath(_skPath);

            // The label uses the BezierDistance set by the caller. The reset that follows sets it
            // back to zero for the next run.
            GenerateLabelEdge(layer, BezierDistance);
            ResetBezierCache();
        }
        public void Render(
            SkiaTheme theme, SkiaLayerData layer, SKCanvas canvas,
            SKColor color, bool smooth = true)
        {
            // This is the theme's own paint object. Its colour and blend mode are changed only for
            // this draw and restored afterwards, and Src blending replaces the destination pixels
            // rather than blending with them.
            SKPaint lineCopy = theme.LinePaint;
            SKColor prevColor = lineCopy.Color;
            SKBlendMode prevMode = lineCopy.BlendMode;
            lineCopy.BlendMode = SKBlendMode.Src;
            lineCopy.Color = color;
            BuildBezier(smooth);
            RenderSequence(BezierDistance, layer, canvas, _skPath, lineCopy);
            ResetBezierCache();
            lineCopy.Color = prevColor;
            lineCopy.BlendMode = prevMode;
        }

        public void BuildBezier(bool smooth)
        {
            // Both branches add to _skPath without clearing it. Clearing happens only in
            // ResetBezierCache.
            if (smooth) Plot2DCurve.CreateSpline(_skPath, _bezierCache, _bezierLength);
            else
            {
                // The polyline branch reads entry 0, so at least one point must have been added.
                _skPath.MoveTo(_bezierCache[0][0], _bezierCache[0][1]);

                for (int i = 1; i < _bezierLength; i++)
                    _skPath.LineTo(_bezierCache[i][0], _bezierCache[i][1]);
            }
        }
        public void ResetBezierCache()
        {
            BezierDistance = 0;
            _bezierLength = 0;
            _skPath.Reset();
            _min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            _max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        }
        public void AddPointToBezierCache(BravodexPoint point, Vector2 vector)
        {
            float x = (float)point.XYZ[0];
            float y = (float)point.XYZ[1];
            float z = (float)point.XYZ[2];

            // A slot left from an earlier run is overwritten before the list grows. For example,
            // after a 5-point run and a reset, a 3-point run reuses slots 0 to 2, and slots 3 and
            // 4 keep their old values.
            if (_bezierLength < _bezierCache.Count)
            {
                _bezierCache[_bezierLength][0] = vector.X;
                _bezierCache[_bezierLength][1] = vector.Y;
                _bezierPoints[_bezierLength] = point;
            }
            else
            {
                _bezierCache.Add([vector.X, vector.Y]);
                _bezierPoints.Add(point);
            }

            if (x < _min.X) _min.X = x; if (x > _max.X) _max.X = x;
            if (y < _min.Y) _min.Y = y; if (y > _max.Y) _max.Y = y;
            if (z < _min.Z) _min.Z = z; if (z > _max.Z) _max.Z = z;

            _bezierLength++;
        }

        private void RenderSequence(double distance,
            SkiaLayerData layer, SKCanvas canvas, SKPath skPath,
            SKPaint paint)
        {
            // A null or empty path draws nothing and adds no label.
            if (!(skPath?.IsEmpty ?? true))
            {
                // The draw is skipped when the path's bounds fall outside the clip, but the label
                // is still generated.
                if (!canvas.QuickReject(skPath))
                    canvas.DrawPath(skPath, paint);

                GenerateLabelEdge(layer, distance);
            }

            return;
        }
        private void GenerateLabelEdge(SkiaLayerData layer, double distance)
        {
            if (_edgeLabelController?.EdgeLabels == null) return;
            // Fewer than two points cannot form a label.
            if (_bezierLength < 2) return;
            // With exactly two points, the label runs directly between them.
            if (_bezierLength <= 2)
            {
                _edgeLabelController?.EdgeLabels?.Add(new SkiaEdgeLabel
                {
                    Text = SkiaLibUtils.GetLengthText(distance),
                    Start = SkiaLibUtils.ToVector3(_bezierPoints[0]),
                    End = SkiaLibUtils.ToVector3(_bezierPoints[1]),
                    StartID = _bezierPoints[0].ID, EndID = _bezierPoints[1].ID,
                    LayerIndex = layer.LayerIndex
                });
            }
            else
            {
                // (try to get) center label to midpoint
                int centerIndex = _bezierLength / 2;
                // The indices stay in range whenever there are at least 3 points. For example, 5
                // points give centre 2 with neighbours 1 and 3, and 3 points give centre 1 with
                // neighbours 0 and 2.
                Vector3 currPoint = SkiaLibUtils.ToVector3(_bezierPoints[centerIndex]);
                Vector3 prevPoint = SkiaLibUtils.ToVector3(_bezierPoints[centerIndex - 1]);
                Vector3 nextPoint = SkiaLibUtils.ToVector3(_bezierPoints[centerIndex + 1]);

                float maxSpan = (_max - _min).Length();
                Vector3 spanDir = new Vector3(nextPoint.X - prevPoint.X,
                    nextPoint.Y - prevPoint.Y,
                    nextPoint.Z - prevPoint.Z);
                // The direction through the two neighbours is scaled to half the bounding-box
                // diagonal, so the label is exactly one diagonal long and centred on the middle
                // point. For example, bounds from (0,0,0) to (3,4,0) give a 5-unit label, with 2.5
                // units on each side.
                spanDir = Vector3.Normalize(spanDir) * maxSpan / 2;

                _edgeLabelController?.EdgeLabels?.Add(new SkiaEdgeLabel
                {
                    Text = SkiaLibUtils.GetLengthText(distance),
                    Start = currPoint - spanDir,
                    End = currPoint + spanDir,
                    StartID = _bezierPoints[0].ID, EndID = _bezierPoints[_bezierLength - 1].ID,
                    LayerIndex = layer.LayerIndex
                });
            }
        }
    }
}
