/*
 * Draws measurement layers onto a SkiaSharp canvas: the ground grid and axes, an optional
 * background image, rise and ground lines, path edges and nodes, length labels, callouts for
 * tagged points and the new-layer guide. DoRender first calls CleanupForRender to reset the
 * per-frame state, then runs the drawing passes in a fixed order. The edge passes fill a reusable
 * pool of edge selectors and several dictionaries keyed by trace path ID through AddEdgeToPoint.
 * The labelling passes read those structures later in the same frame, and so do the hit-test and
 * selection methods between frames. Theme paints are shared, so most draws change a paint's colour
 * or size, draw, and then put the old value back. Selection queries lock PointsLock and only look
 * at the selectors built by the latest render.
 */
using System.Collections.Generic;
using System.Linq;
using Color = SkiaSharp.SKColor;
using SolsaVel.Core.Extensions;
using System;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.ViewModels.Measurement;
using BravaFen;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Settings;
using SkiaSharp;
using static BravaFen.BravodexPoint;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Renderer for layers that hold several typed paths (dot-to-dot, straight line, trace, arc,
    /// circle, wall, null and point paths). It adds edge and path hit testing on top of
    /// BaseSkia2DRenderer, using the edges recorded during the last render.
    /// </summary>
    public class MultiPathRenderer : BaseSkia2DRenderer
    {
        protected override bool PointSelectionEnabled => true;
        protected override bool EdgeSelectionEnabled => true;
        /// <summary>
        /// Whole paths can be picked only while the Paths edit mode is active; otherwise clicks
        /// resolve to points or edges.
        /// </summary>
        protected override bool PathSelectionEnabled => CurrentEditMode == EditMode.Paths;
        /// <summary>
        /// Layer selection is turned off while a new layer is being created, which GetSelectedEdge
        /// uses to ignore edges of finished layers.
        /// </summary>
        protected override bool LayerSelectionEnabled => !NewLayerMode;

        /// <summary>
        /// Used only by GetSelectedPathData to turn a path type into its display name.
        /// </summary>
        private readonly BravodexPathTypeToTextConverter _pathTypeToTextConverter = new BravodexPathTypeToTextConverter();

        /// <summary>
        /// Pool of edge objects reused across frames. Only the first _edgeSelectorsIndex entries
        /// belong to the current frame; the rest are flagged Disposed by CleanupForRender and are
        /// reused by AddEdgeToPoint. Indices into this list are what SelectedEdge refers to.
        /// </summary>
        private List<BravodexEdge> _edgeSelectors = new List<BravodexEdge>();
        /// <summary>
        /// Radius edges of arcs and circles, rebuilt each frame by RenderEdgesFirstPass. They are
        /// only labelled, never hit-tested.
        /// </summary>
        private List<BravodexEdge> _detachedEdgeSelectors = new List<BravodexEdge>();
        /// <summary>
        /// Straight edges drawn by RenderEdge, keyed by trace path ID; these IDs get their label
        /// placed along the edge itself.
        /// </summary>
        private Dictionary<int, BravodexEdge> _traceIDToEdgeLookup = new Dictionary<int, BravodexEdge>();
        /// <summary>
        /// Trace and arc segments keyed by trace path ID. The stored SKPath is the straight chord
        /// BuildTextPath makes, or a two-point segment, and label text is laid along it.
        /// </summary>
        private Dictionary<int, SKPath> _traceIDToPathLookup = new Dictionary<int, SKPath>();
        /// <summary>
        /// Chooses which end of a stored label path counts as the start in RenderAllEdgeLengths,
        /// which flips the side the text sits on.
        /// </summary>
        private Dictionary<int, bool> _traceIDToConcaveLookup = new Dictionary<int, bool>();
        private Dictionary<int, int> _traceIDToLayerLookup = new Dictionary<int, int>();
        private Dictionary<int, bool> _traceIDToSelectedLookup = new Dictionary<int, bool>();
        /// <summary>
        /// Label text per trace ID, built by GenerateSideLengths and kept between frames until a
        /// rebuild is triggered.
        /// </summary>
        private Dictionary<int, string> _traceIDToSideLengthLookup = new Dictionary<int, string>();
        /// <summary>
        /// One-based edge number per trace ID, shown as a "[n]" suffix when edge side labels are
        /// on.
        /// </summary>
        private Dictionary<int, int> _traceIDToEdgeNumberLookup = new Dictionary<int, int>();
        /// <summary>
        /// Label strings kept parallel by index with _detachedEdgeSelectors.
        /// </summary>
        private List<string> _detachedEdgeLengths = new List<string>();

        /// <summary>
        /// Previous ground point for RenderRiseLineAndGroundLine. Null means the next point starts
        /// a new ground line instead of joining the last one.
        /// </summary>
        private BravodexPoint _lastGroundPoint;
        /// <summary>
        /// Previous point for AddEdgeToPoint. Null means the next point only opens a chain and
        /// yields no edge.
        /// </summary>
        private BravodexPoint _lastPoint;
        /// <summary>
        /// Next trace path ID to hand out. It advances only after an edge that ends a trace
        /// segment, so every edge up to and including that one shares an ID. GenerateSideLengths
        /// also advances it for each detached edge.
        /// </summary>
        private int _tracePathID;
        /// <summary>
        /// Running edge number, reset to zero at the start of each layer in RenderEdges.
        /// </summary>
        private int _tracePathEdgeNumber;
        /// <summary>
        /// Count of pooled selectors filled this frame; also the index the next AddEdgeToPoint call
        /// writes to.
        /// </summary>
        private int _edgeSelectorsIndex;
        /// <summary>
        /// Reusable two-float point buffers for spline building. Only the first
        /// _pointsForBezierLength entries are valid, so arrays are overwritten rather than
        /// reallocated.
        /// </summary>
        private List<float[]> _pointsForBezier = new List<float[]>();
        private int _pointsForBezierLength = 0;
        /// <summary>
        /// Set when drawing data changes, and cleared by GenerateSideLengths. It forces the length
        /// labels and the cross-section label to be rebuilt.
        /// </summary>
        private bool _rebuildSideLengths;
        /// <summary>
        /// Colour chosen by SetMultiPathColour for the path being drawn; ApplyMultiPathColour
        /// applies it in Paths mode.
        /// </summary>
        private Color _pathColor;
        /// <summary>
        /// The cross-section endpoints the cached label text was computed for; both are reset to
        /// null when no cross-section is shown.
        /// </summary>
        private BravodexPoint _crossSectionStart;
        private BravodexPoint _crossSectionEnd;
        private string _crossSectionString = string.Empty;
        /// <summary>
        /// Step of new-layer creation, which RenderLayerGuide uses to decide whether to show the
        /// origin marker and the datum line.
        /// </summary>
        public NewLayerState NewLayerState { get; set; } = NewLayerState.SetOrigin;
        /// <summary>
        /// While true, the background is drawn in every projection and without aligning it to the
        /// measurement matrices.
        /// </summary>
        public bool CreatingBackground { get; set; } = false;

        /// <summary>
        /// Scratch path rewound before each use by the trace ground lines and by AddLabelToPoint.
        /// </summary>
        private SKPath _tempPath = new SKPath();
        private SKPath _tempBezierPath = new SKPath();
        /// <summary>
        /// Pool of SKPaths handed out by GetNextBezierPathFromCache. _bezierPathPoolLength counts
        /// the ones used this frame and is reset by CleanupForRender.
        /// </summary>
        private List<SKPath> _bezierPathPool = new List<SKPath>();
        private int _bezierPathPoolLength = 0;
        /// <summary>
        /// When true, DoRender frames all visible points with a padded rectangle.
        /// </summary>
        public bool ShowMeasurementBox { get; set; }

        /// <summary>
        /// Get-only and created with the renderer, so the renderer keeps this one object for its
        /// whole life and callers change its contents.
        /// </summary>
        public BackgroundInformation BackgroundInformation { get; } = new BackgroundInformation();

        public MultiPathRenderer() : base()
        {

        }

        public MultiPathRenderer(Themeing.SkiaTheme theme) : base(theme)
        {

        }

        public MultiPathRenderer(Themeing.SkiaTheme theme, BackgroundInformation backgroundInformation) : base(theme)
        {
            // Fills the renderer's own BackgroundInformation from the argument instead of
            // replacing the object.
            BackgroundInformation.CopyFrom(backgroundInformation);
        }

        /// <summary>
        /// Runs the base handling, then marks the label caches stale so the next render regenerates
        /// them.
        /// </summary>
        protected override void DoDrawingDataChanged()
        {
            base.DoDrawingDataChanged();
            _rebuildSideLengths = true;
        }

        /// <summary>
        /// Links _lastPoint to p with a pooled edge and returns that edge, or null when there was
        /// no previous point. Either way p becomes the new _lastPoint. TraceStart and TraceEnd
        /// default to whether the edge's start and end points are non-flight points. Example:
        /// default A, flight F, default B with ID n: edge A–F gets ID n and TraceEnd false; edge
        /// F–B also gets ID n, with TraceEnd true; the counter then moves to n+1.
        /// </summary>
        private BravodexEdge AddEdgeToPoint(BravodexPoint p, int layerIndex, BravodexPath path = null, bool? traceStart = null, bool? traceEnd = null)
        {
            BravodexEdge edgeToReturn = null;

            if (_lastPoint != null)
            {
                BravodexEdge edgeSelector;
                // Grows the pool only when every pooled edge is already used this frame; otherwise
                // an earlier frame's object is reused.
                if (_edgeSelectorsIndex >= _edgeSelectors.Count)
                {
                    edgeSelector = new BravodexEdge();
                    _edgeSelectors.Add(edgeSelector);
                }
                else
                {
                    edgeSelector = _edgeSelectors[_edgeSelectorsIndex];
                }
                // Marks the entry live again, so the Disposed filter in GenerateSideLengths counts
                // it.
                edgeSelector.Disposed = false;

                edgeSelector.Start = _lastPoint;
                edgeSelector.End = p;
                edgeSelector.Path = path;
                edgeSelector.Layer = layerIndex;
                // The ID and edge number are captured before the increment, so the edge that ends
                // a segment still carries that segment's ID.
                edgeSelector.TracePathID = _tracePathID;
                edgeSelector.EdgeNumber = _tracePathEdgeNumber;
                edgeSelector.TraceStart = traceStart ?? _lastPoint.BravodexPointType != BravodexPointTypeEnum.FlightPoint;
                edgeSelector.TraceEnd = traceEnd ?? p.BravodexPointType != BravodexPointTypeEnum.FlightPoint;
                // Only an edge that ends a segment moves both counters. A run of edges into flight
                // points therefore stays one trace with one label.
                if (edgeSelector.TraceEnd)
                {
                    _tracePathID++;
                    _tracePathEdgeNumber++;
                }

                // The index of the edge just written is _edgeSelectorsIndex - 1 after this, which
                // callers compare with SelectedEdge.
                ++_edgeSelectorsIndex;

                edgeToReturn = edgeSelector;
            }

            _lastPoint = p;

            return edgeToReturn;
        }

        /// <summary>
        /// Appends a point to the spline buffer. It reuses an existing array when one is spare, so
        /// steady-state frames allocate nothing.
        /// </summary>
        private void AddPointToBezierCache(float x, float y)
        {
            if (_pointsForBezierLength >= _pointsForBezier.Count)
            {
                _pointsForBezier.Add(new float[] { x, y });
            }
            else
            {
                _pointsForBezier[_pointsForBezierLength][0] = x;
                _pointsForBezier[_pointsForBezierLength][1] = y;
            }
            _pointsForBezierLength++;
        }

        /// <summary>
        /// Only resets the count; the arrays are kept and overwritten by later appends.
        /// </summary>
        private void ResetPointsForBezierCache()
        {
            _pointsForBezierLength = 0;
        }

        /// <summary>
        /// Hands out the next pooled SKPath, growing the pool if needed, and rewinds it so old
        /// geometry is cleared and its storage kept. Paths from the pool can end up in
        /// _traceIDToPathLookup; CleanupForRender clears that lookup before the pool counter is
        /// reset, so reused paths are not read stale.
        /// </summary>
        private SKPath GetNextBezierPathFromCache()
        {
            var index = _bezierPathPoolLength;

            if (index >= _bezierPathPool.Count)
                _bezierPathPool.Add(new SKPath());

            _bezierPathPoolLength++;

            _bezierPathPool[index].Rewind();

            return _bezierPathPool[index];
        }

        /// <summary>
        /// Draws one frame. Cleanup runs first, because every later pass appends to the per-frame
        /// lookups. Within the layer loop the order matters: the first edge pass adds detached arc
        /// edges, RenderEdges fills the trace lookups that RenderAllEdgeLengths reads, nodes are
        /// drawn after edges so they sit on top, and the visibility check runs last.
        /// </summary>
        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            CleanupForRender();

            RenderPlane(canvas);
            RenderAxis(canvas, angleInRadians);
            // The background is shown only in plan view, or while a background is being created,
            // and only when BackgroundInformation asks for it.
            if (BackgroundInformation.ShouldRenderBackground && (CreatingBackground || ProjectionMode == BravaFen.ProjectionModeEnum.PlanView))
                RenderBackground(canvas);

            if (Layers?.Count > 0)
            {
                // Rise and ground lines only make sense in the free 3D projection, so they are
                // skipped in every other mode.
                if (ProjectionMode == BravaFen.ProjectionModeEnum.Free3D)
                {
                    for (int i = 0; i < Layers.Count; i++)
                        if (LayerIsVisible(i)) RenderRiseAndGroundLines(canvas, Layers[i]);
                }
                // Radius lines go first so the arc curves drawn in the next pass cover them.
                for (int i = 0; i < Layers.Count; i++)
                    if (LayerIsVisible(i)) RenderEdgesFirstPass(canvas, Layers[i]);

                for (int i = 0; i < Layers.Count; i++)
                    if (LayerIsVisible(i)) RenderEdges(canvas, Layers[i]);

                // Drawn between edges and nodes so the cross-section endpoints stay visible over
                // the dashed line.
                RenderCrossSectionEdge(canvas);

                for (int i = 0; i < Layers.Count; i++)
                    if (LayerIsVisible(i)) RenderNodes(canvas, Layers[i]);

                // Uses the trace lookups and detached edges just filled by the edge passes of this
                // frame.
                RenderAllEdgeLengths(canvas, angleInRadians);

                RenderCrossSectionEdgeLength(canvas, angleInRadians);

                if (Theme.ShowPOILabels) RenderAllUserTags(canvas, angleInRadians);

                if (ShowMeasurementBox) RenderBoxAroundMeasurement(canvas);

                // Runs after the nodes, since RenderNode may already have set IsDrawingVisible and
                // then this pass can stop early.
                for (int i = 0; i < Layers.Count; i++)
                    if (LayerIsVisible(i)) CheckEdgeIntersectionWithClipRegionForVisibility(canvas, Layers[i]);
            }

            // Drawn outside the layer check, so the guide can appear even when there are no
            // layers; RenderLayerGuide then finds no first point and draws nothing.
            RenderLayerGuide(canvas);
        }

        /// <summary>
        /// Resets per-frame state. Pooled edges are flagged Disposed rather than removed so their
        /// objects are reused. The side-length and edge-number dictionaries are not cleared here;
        /// they survive until GenerateSideLengths rebuilds them.
        /// </summary>
        protected void CleanupForRender()
        {
            _traceIDToEdgeLookup.Clear();
            _traceIDToPathLookup.Clear();
            _traceIDToConcaveLookup.Clear();
            _traceIDToLayerLookup.Clear();
            _traceIDToSelectedLookup.Clear();
            _lastPoint = null;
            _tracePathID = 0;
            _tracePathEdgeNumber = 0;
            _lastGroundPoint = null;
            _edgeSelectorsIndex = 0;
            _pointsForBezierLength = 0;
            _bezierPathPoolLength = 0;
            foreach (var e in _edgeSelectors) e.Disposed = true;
            _detachedEdgeSelectors.Clear();
        }

        /// <summary>
        /// Sets IsDrawingVisible when any segment of a layer's paths crosses the local clip region.
        /// Once the drawing is known to be visible it stops early, unless the ShowClipRegion
        /// developer setting is on; in that mode it keeps checking and draws every intersecting
        /// segment in red.
        /// </summary>
        private void CheckEdgeIntersectionWithClipRegionForVisibility(SKCanvas canvas, SkiaLayerData data)
        {
            if (!Theme.CheckEdgeIntersectionsForVisibility) return;
            //if IsDrawingVisible is already true, this function is redundant
            if (IsDrawingVisible && !DeveloperSettings.ShowClipRegion) return;

            foreach (var path in data.Paths)
            {
                //if IsDrawingVisible is true, this function is redundant
                if (IsDrawingVisible && !DeveloperSettings.ShowClipRegion)
                {
                    break;
                }

                // Picks the point list that matches what the edge pass draws for each path type.
                // Arc and circle fall back to m_Points when there is no ArcResult, and wall falls
                // back when WallPoints is null. Null, point paths and any other type give null and
                // are skipped.
                var points = BravaFen.BravodexPath.BravodexPathType.Trace == path.PathType ? path.m_Points :
                    BravaFen.BravodexPath.BravodexPathType.SmoothTrace == path.PathType ? path.m_Points :
                    BravaFen.BravodexPath.BravodexPathType.Dot2Dot == path.PathType ? path.m_PointsPause :
                    BravaFen.BravodexPath.BravodexPathType.Arc == path.PathType ? path.ArcResult?.ArcPoints ?? path.m_Points :
                    BravaFen.BravodexPath.BravodexPathType.Circle == path.PathType ? path.ArcResult?.ArcPoints ?? path.m_Points :
                    BravaFen.BravodexPath.BravodexPathType.Wall == path.PathType ? path.WallPoints ?? path.m_Points :
                    BravaFen.BravodexPath.BravodexPathType.LastLeg == path.PathType ? path.m_Points :
                    BravaFen.BravodexPath.BravodexPathType.StraightLine == path.PathType ? path.m_PointsPause :
                    null;

                if (points == null)
                    continue;

                // Tests consecutive pairs, so a list with fewer than two points adds nothing.
                for (int i = 1; i < points.Count; i++)
                {
                    var intersects = FastEdgeIntersectWithLocalClipRegion(points[i - 1], points[i]);
                    // The flag is only OR-ed in, so one intersecting segment anywhere keeps the
                    // drawing visible for the rest of the frame.
                    IsDrawingVisible |= intersects;

                    //if IsDrawingVisible is true, this function is redundant
                    if (IsDrawingVisible && !DeveloperSettings.ShowClipRegion)
                    {
                        break;
                    }

                    if (intersects && DeveloperSettings.ShowClipRegion)
                    {
                        // The red debug colour is swapped in, and then SelectedColor is written
                        // back rather than the value read before, so the paint ends at the theme's
                        // selected colour.
                        Theme.SelectedLinePaint.Color = SKColors.Red;
                        canvas.DrawLine((float)points[i - 1].ProjXYZ_Display[0], (float)(-points[i - 1].ProjXYZ_Display[1]), (float)(points[i].ProjXYZ_Display[0]), (float)(-points[i].ProjXYZ_Display[1]), Theme.SelectedLinePaint);
                        Theme.SelectedLinePaint.Color = Theme.SelectedColor;
                    }
                }
            }
        }

        /// <summary>
        /// Frames every point of all visible layers in canvas coordinates, with Y negated as
        /// everywhere in this renderer, then pads the bounds and draws four lines.
        /// </summary>
        private void RenderBoxAroundMeasurement(SKCanvas canvas)
        {
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            var paint = Theme.BoxLinePaint;

            foreach (var layer in Layers)
            {
                if (!layer.IsVisible) continue;

                foreach (var p in layer.Points)
                {
                    var x = (float)p.ProjXYZ_Display[0];
                    var y = -(float)p.ProjXYZ_Display[1];

                    minX = Math.Min(minX, x);
                    maxX = Math.Max(maxX, x);
                    minY = Math.Min(minY, y);
                    maxY = Math.Max(maxY, y);
                }
            }

            var width = maxX - minX;
            var height = maxY - minY;

            // if the line is horizonal or vertical, increase the bounding box to have at least 0.03 space between the target and the box edge
            if (Math.Abs(minY) == Math.Abs(maxY))
            {
                minY -= 0.03f;
                maxY += 0.03f;
            }

            if (Math.Abs(minX) == Math.Abs(maxX))
            {
                minX -= 0.03f;
                maxX += 0.03f;
            }

            // Width and height were taken before the fixed pad, so this extra 3% per side uses the
            // raw span. Example: width 10 gives 0.3 on the left and 0.3 on the right.
            var halfHeight = height * 0.03f;
            var halfWidth = width * 0.03f;
            // increase the bounding box to have at least 0.03 space between the target and the box edge on all sides
            minX -= halfWidth;
            maxX += halfWidth;
            minY -= halfHeight;
            maxY += halfHeight;

            canvas.DrawLine(minX, minY, maxX, minY, paint);
            canvas.DrawLine(maxX, minY, maxX, maxY, paint);
            canvas.DrawLine(maxX, maxY, minX, maxY, paint);
            canvas.DrawLine(minX, maxY, minX, minY, paint);

        }

        /// <summary>
        /// Draws the background image at BackgroundImageRectPosition. The first time, when that
        /// rect is empty, it fits the image inside the clip bounds at its own aspect ratio, centred
        /// with equal bars, and stores the result as both the current and the original position.
        /// Unless a background is being created, the canvas is first moved, rotated and scaled by
        /// the difference between the background and measurement matrices.
        /// </summary>
        protected void RenderBackground(SKCanvas canvas)
        {
            var backgroundInfo = BackgroundInformation;
            if (backgroundInfo.BackgroundImage == null)
                return;

            if (backgroundInfo.BackgroundImageRectPosition.IsEmpty)
            {
                canvas.GetLocalClipBounds(out SKRect device);
                // Example for a wider image: clip 1000x500 (ratio 2), image 3000x1000 (ratio 3).
                // The height to remove is 500 - 1000/3 ≈ 166.7, about 83.3 from top and bottom,
                // which leaves 1000x333.3 at ratio 3.
                if (IsImageWiderThanDevice(backgroundInfo.BackgroundImage, device, out float ratio))
                {
                    var height = device.Height - (device.Width / ratio);
                    var halfHeight = height / 2f;
                    device = new SKRect(device.Left, device.Top + halfHeight, device.Right, device.Bottom - halfHeight);
                }
                else
                {
                    // Example for a taller image: clip 1000x500, image 1000x1000 (ratio 1). The
                    // width to remove is 1000 - 500 = 500, so 250 comes off each side and a
                    // 500x500 square remains.
                    var width = device.Width - (device.Height * ratio);
                    var halfWidth = width / 2f;
                    device = new SKRect(device.Left + halfWidth, device.Top, device.Right - halfWidth, device.Bottom);
                }
                backgroundInfo.BackgroundImageRectPosition = device;
                backgroundInfo.OriginalBackgroundImageRectPosition = device;
            }

            // Restores the canvas matrix on exit, so the alignment transform affects only the
            // image.
            using (new SKAutoCanvasRestore(canvas))
            {
                if (!CreatingBackground)
                {
                    var measurementCanvasMatrix = backgroundInfo.MeasurementCanvasMatrix.Value;
                    var backgroundCanvasMatrix = backgroundInfo.BackgroundCanvasMatrix.Value;

                    var bitMapPosition = backgroundCanvasMatrix.GetPosition();
                    var measurementPosition = measurementCanvasMatrix.GetPosition();

                    // The offset between the two matrix positions is mapped through the inverse
                    // measurement matrix, which turns it into the measurement's local frame. If
                    // that matrix cannot be inverted, the translation is skipped but rotation and
                    // scale still apply.
                    if (measurementCanvasMatrix.TryInvert(out var matrix))
                    {
                        var distance = bitMapPosition - measurementPosition;
                        var rotatedPoints = matrix.MapVector(distance.X, distance.Y);
                        canvas.Translate(rotatedPoints);
                    }

                    var angle = backgroundCanvasMatrix.GetAngleInRadians();
                    var angle2 = measurementCanvasMatrix.GetAngleInRadians();

                    // Only the relative rotation is applied, because the canvas already carries
                    // the measurement's own rotation.
                    canvas.RotateRadians(angle - angle2);

                    var scale1 = backgroundCanvasMatrix.GetScale();
                    var scale2 = measurementCanvasMatrix.GetScale();
                    // Relative scale. Example: background scale 2 and measurement scale 4 draw the
                    // image at 0.5.
                    canvas.Scale(scale1 / scale2);
                }

                var colorTemp = Theme.BitmapPaintMediumQuality.Color;

                // Opacity becomes alpha. 0.5 gives 127, since 127.5 is truncated by the byte cast.
                // The shared paint's colour is restored after the draw.
                Theme.BitmapPaintMediumQuality.Color = colorTemp.WithAlpha((byte)(255f * backgroundInfo.BackgroundOpacity));
                canvas.DrawImage(backgroundInfo.BackgroundImage, backgroundInfo.BackgroundImageRectPosition, Theme.BitmapPaintMediumQuality);
                Theme.BitmapPaintMediumQuality.Color = colorTemp;
            }
        }

        /// <summary>
        /// Compares width/height ratios. The image ratio is handed back through the out parameter
        /// so the caller can size the fitted rect without recomputing it.
        /// </summary>
        bool IsImageWiderThanDevice(SKImage image, SKRect deviceRect, out float backgroundRatio)
        {
            backgroundRatio = (float)image.Width / (float)image.Height;

            var deviceRatio = deviceRect.Width / deviceRect.Height;

            return backgroundRatio > deviceRatio;
        }

        /// <summary>
        /// Draws the ground grid in free 3D only, from the ground plane of layer 0's result.
        /// Missing layers, a missing result or a missing plane draw nothing.
        /// </summary>
        protected void RenderPlane(SKCanvas canvas)
        {
            if (ProjectionMode != BravaFen.ProjectionModeEnum.Free3D) return;
            if (Layers == null || Layers.Count == 0 || Layers[0] == null) return;

            var data = Layers[0];

            BravodexGroundPlane groundPlane = data.Result?.GroundPlane;
            if (groundPlane == null) return;

            foreach (var line in groundPlane.VerticalLines)
            {
                canvas.DrawLine((float)line.P1.ProjXYZ_Display[0], (float)-line.P1.ProjXYZ_Display[1], (float)line.P2.ProjXYZ_Display[0], (float)-line.P2.ProjXYZ_Display[1], Theme.GridPaint);
            }

            foreach (var line in groundPlane.HorizontalLines)
            {
                canvas.DrawLine((float)line.P1.ProjXYZ_Display[0], (float)-line.P1.ProjXYZ_Display[1], (float)line.P2.ProjXYZ_Display[0], (float)-line.P2.ProjXYZ_Display[1], Theme.GridPaint);
            }
        }

        /// <summary>
        /// Draws the X, Y and Z axis lines and their labels from layer 0's ground plane. It needs
        /// at least three axis lines and returns early otherwise.
        /// </summary>
        protected void RenderAxis(SKCanvas canvas, float angleInRadians)
        {
            if (ProjectionMode != BravaFen.ProjectionModeEnum.Free3D || Theme?.RenderAxis == false) return;
            if (Layers == null || Layers.Count == 0 || Layers[0] == null) return;

            var data = Layers[0];

            BravodexGroundPlane groundPlane = data.Result?.GroundPlane;
            if (groundPlane == null) return;
            if (groundPlane.AxesLines == null || groundPlane.AxesLines.Length < 3) return;

            canvas.DrawLine((float)groundPlane.AxesLines[0].P1.ProjXYZ_Display[0], (float)-groundPlane.AxesLines[0].P1.ProjXYZ_Display[1], (float)groundPlane.AxesLines[0].P2.ProjXYZ_Display[0], (float)-groundPlane.AxesLines[0].P2.ProjXYZ_Display[1], Theme.AxisXPaint);
            canvas.DrawLine((float)groundPlane.AxesLines[1].P1.ProjXYZ_Display[0], (float)-groundPlane.AxesLines[1].P1.ProjXYZ_Display[1], (float)groundPlane.AxesLines[1].P2.ProjXYZ_Display[0], (float)-groundPlane.AxesLines[1].P2.ProjXYZ_Display[1], Theme.AxisYPaint);
            canvas.DrawLine((float)groundPlane.AxesLines[2].P1.ProjXYZ_Display[0], (float)-groundPlane.AxesLines[2].P1.ProjXYZ_Display[1], (float)groundPlane.AxesLines[2].P2.ProjXYZ_Display[0], (float)-groundPlane.AxesLines[2].P2.ProjXYZ_Display[1], Theme.AxisZPaint);

            var tmpColour = Theme.LabelText.Color;
            var tmpTextSize = Theme.LabelText.TextSize;


            // Rescales text from the original zoom to the current one. Example: size 12, original
            // scale 2, current 4 gives 24. RenderAxisLabel then shrinks the canvas by the current
            // scale around the label.
            if (OriginalScale != null)
            {
                Theme.LabelText.TextSize /= OriginalScale.Value;
                Theme.LabelText.TextSize *= _currentScale;
            }

            RenderAxisLabel(canvas, angleInRadians, "X", Theme.LabelText, Theme.AxisXTextColor, groundPlane.AxesLines[0]);
            RenderAxisLabel(canvas, angleInRadians, "Y", Theme.LabelText, Theme.AxisYTextColor, groundPlane.AxesLines[1]);
            RenderAxisLabel(canvas, angleInRadians, "Z", Theme.LabelText, Theme.AxisZTextColor, groundPlane.AxesLines[2]);

            // Colour and size are put back because RenderAxisLabel recoloured this shared paint
            // and the size was scaled above.
            Theme.LabelText.Color = tmpColour;
            Theme.LabelText.TextSize = tmpTextSize;
        }

        /// <summary>
        /// Places a label just past the far end (P2) of an axis. It moves along the axis's unit
        /// direction by twice the line stroke width plus half the cap height, and draws the text
        /// upright at a fixed screen size.
        /// </summary>
        private void RenderAxisLabel(SKCanvas canvas, float angleInRadians, string label, SKPaint paint, SKColor color, BravodexLine axis)
        {
            paint.Color = color;

            // Font metrics are in screen units, so dividing by the current scale gives canvas
            // units.
            var capHeight = paint.FontMetrics.CapHeight / _currentScale;

            // The Y difference is built from negated Y values, matching the flipped canvas Y used
            // for the points.
            float dy = (float)(-axis.P2.ProjXYZ_Display[1] + axis.P1.ProjXYZ_Display[1]);
            float dx = (float)(axis.P2.ProjXYZ_Display[0] - axis.P1.ProjXYZ_Display[0]);
            float px = (float)axis.P2.ProjXYZ_Display[0];
            float py = (float)-axis.P2.ProjXYZ_Display[1];
            // Moves the baseline down by half the cap height, so the letters sit centred on the
            // axis line's direction rather than above it.
            py += capHeight / 2f;

            var h = (float)Math.Sqrt(dx * dx + dy * dy);
            dx /= h;
            dy /= h;

            //add a little space to the axis label so that it sits comfortably at the end of the axis line
            var adjustedLength = Theme.LinePaint.StrokeWidth * 2f;
            adjustedLength += capHeight / 2f;

            px += dx * adjustedLength;
            py += dy * adjustedLength;

            using (new SKAutoCanvasRestore(canvas))
            {
                // Undoes the view rotation and zoom around the label point, which keeps the text
                // upright and constant in size.
                canvas.RotateRadians(-angleInRadians);
                canvas.Scale(1f / _currentScale, 1f / _currentScale, px, py);
                canvas.DrawText(label, px, py, paint);
            }
        }

        /// <summary>
        /// Draws dotted rise lines from each point down to the ground plane, ground dots, and
        /// dotted ground lines for one layer. The rise and ignore colours are dimmed in turn for a
        /// non-selected layer, for an active selection, and for in-progress state, then written
        /// into the shared paints and restored at the end.
        /// </summary>
        protected void RenderRiseAndGroundLines(SKCanvas canvas, SkiaLayerData layer)
        {
            var riseLinePaint = Theme.DottedLinePaint;
            var ignorePointPaint = Theme.IgnorePointPaint;
            var riseColor = Theme.RiseLineColor;
            var ignoreColor = Theme.IgnoreColor;

            if (SelectedLayer != layer.LayerIndex && DimUnselectedLayers)
            {
                riseColor = riseColor.AlphaColorForOtherLayerSelectedUI(true);
                ignoreColor = ignoreColor.AlphaColorForOtherLayerSelectedUI(true);
            }

            if (HasSelection)
            {
                riseColor = riseColor.AlphaColorForSelectedUI(true);
                ignoreColor = ignoreColor.AlphaColorForSelectedUI(true);
            }

            if (NewLayerMode)
            {
                riseColor = riseColor.AlphaColorForInProgressLayer(layer.InProgress);
                ignoreColor = ignoreColor.AlphaColorForInProgressLayer(layer.InProgress);
            }

            var riseLineColor = riseLinePaint.Color;
            var ignorePointColor = ignorePointPaint.Color;
            riseLinePaint.Color = riseColor;
            ignorePointPaint.Color = ignoreColor;

            // Ground lines must not join across layers, so the chain starts empty for each layer;
            // within a layer, consecutive paths can still connect.
            _lastGroundPoint = null;

            for (int i = 0; i < layer?.Paths.Count; i++)
            {
                var path = layer.Paths[i];
                SetMultiPathColour(path, layer.Paths);

                switch (path.PathType)
                {
                    case BravaFen.BravodexPath.BravodexPathType.Dot2Dot:
                        RenderRiseAndGroundLines_Dot2Dot(path, canvas);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.StraightLine:
                    case BravaFen.BravodexPath.BravodexPathType.LastLeg:
                        RenderRiseAndGroundLines_StraightLine(path, canvas);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Trace:
                    case BravaFen.BravodexPath.BravodexPathType.SmoothTrace:
                        RenderRiseAndGroundLines_Trace(path, canvas);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Arc:
                    case BravaFen.BravodexPath.BravodexPathType.Circle:
                        RenderRiseAndGroundLines_Arc(path, canvas);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Null:
                        RenderRiseAndGroundLines_Null(path, canvas);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Wall:
                        RenderRiseAndGroundLines_Wall(path, canvas);
                        break;
                }
            }

            riseLinePaint.Color = riseLineColor;
            ignorePointPaint.Color = ignorePointColor;
        }

        /// <summary>
        /// Ignore points get a rise line and an isolated ground dot. Default points get a rise line
        /// and join the ground chain. Flight points are skipped.
        /// </summary>
        protected void RenderRiseAndGroundLines_Dot2Dot(BravodexPath path, SKCanvas canvas)
        {
            foreach (var p in path.m_Points)
            {
                if (p.IsIgnorePoint())
                    RenderRiseLineAndGroundDot(p, canvas);
                else if (p.IsDefaultPoint())
                    RenderRiseLineAndGroundLine(p, canvas);
            }
        }

        /// <summary>
        /// Only the first and last points join the ground chain. Interior ignore or default points
        /// get dots only. An ignore endpoint is drawn as a dot and breaks the chain, so the next
        /// path's ground line does not start from it.
        /// </summary>
        protected void RenderRiseAndGroundLines_StraightLine(BravodexPath path, SKCanvas canvas)
        {
            foreach (var p in path.m_Points)
            {
                // Compared by ID rather than by reference against the path's first and last
                // points.
                var firstPoint = p.ID == path.FirstPoint.ID;
                var lastPoint = p.ID == path.LastPoint.ID;
                if (firstPoint || lastPoint)
                {
                    if (p.IsIgnorePoint())
                    {
                        RenderRiseLineAndGroundDot(p, canvas);
                        _lastGroundPoint = null;
                    }
                    else
                    {
                        RenderRiseLineAndGroundLine(p, canvas);
                    }
                }
                else if (p.IsIgnoreOrDefaultPoint())
                {
                    RenderRiseLineAndGroundDot(p, canvas);
                }
            }
        }

        /// <summary>
        /// Builds the ground projection of a trace segment by segment. Flight points extend the
        /// current polyline and spline buffer. Each default point closes the segment, draws it as a
        /// polyline or as a smooth spline depending on the setting, and then starts the next
        /// segment at itself. Ignore points are drawn as separate dots.
        /// </summary>
        protected void RenderRiseAndGroundLines_Trace(BravodexPath path, SKCanvas canvas)
        {
            bool smoothCurve = MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve;

            ResetPointsForBezierCache();

            _tempPath.Rewind();

            foreach (var p in path.m_Points)
            {
                var gx = (float)p.ProjGroundXYZ_Display[0];
                var gy = -(float)p.ProjGroundXYZ_Display[1];

                switch (p.BravodexPointType)
                {
                    case BravodexPointTypeEnum.FlightPoint:
                        {
                            // Flight points only get a rise line when the point asks for one,
                            // which keeps dense traces from filling with vertical lines.
                            if (p.TracerRiserLine)
                                RenderRiseLine(p, canvas);
                            _tempPath.LineTo(gx, gy);
                            AddPointToBezierCache(gx, gy);
                            _lastGroundPoint = p;
                        }
                        break;
                    case BravodexPointTypeEnum.Default:
                        {
                            // Only the first default point, while the segment path is still empty,
                            // joins the ground chain from the previous path; later ones rely on
                            // the segment path for their ground line.
                            if (_tempPath.PointCount == 0)
                                RenderRiseLineAndGroundLine(p, canvas);
                            else
                                RenderRiseLine(p, canvas);

                            if (_tempPath.PointCount > 0)
                            {
                                _tempPath.LineTo(gx, gy);
                                AddPointToBezierCache(gx, gy);

                                if (smoothCurve)
                                {
                                    // The spline is built from the buffered ground points into a
                                    // reused path, so the straight polyline in _tempPath is drawn
                                    // only when smoothing is off.
                                    Plot2DCurve.CreateSpline(_tempBezierPath, _pointsForBezier, _pointsForBezierLength);
                                    canvas.DrawPath(_tempBezierPath, Theme.DottedLinePaint);
                                }
                                else
                                {
                                    canvas.DrawPath(_tempPath, Theme.DottedLinePaint);
                                }
                                _tempPath.Rewind();
                                ResetPointsForBezierCache();
                            }
                            // The closing point is also the opening point of the next segment, so
                            // consecutive segments join without a gap.
                            _tempPath.MoveTo(gx, gy);
                            AddPointToBezierCache(gx, gy);
                            _lastGroundPoint = p;
                        }
                        break;
                    case BravodexPointTypeEnum.IgnorePoint:
                        {
                            RenderRiseLineAndGroundDot(p, canvas);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Draws rise lines for every arc point and one dotted ground spline through them. The
        /// first arc point joins the ground chain from the previous path, and the centre point gets
        /// a rise line and a ground dot. Paths without an ArcResult draw nothing.
        /// </summary>
        protected void RenderRiseAndGroundLines_Arc(BravodexPath path, SKCanvas canvas)
        {
            if (path.ArcResult == null) return;

            ResetPointsForBezierCache();

            foreach (var p in path.ArcResult.ArcPoints)
            {
                var gx = (float)p.ProjGroundXYZ_Display[0];
                var gy = -(float)p.ProjGroundXYZ_Display[1];
                if (_pointsForBezierLength == 0)
                    RenderRiseLineAndGroundLine(p, canvas);
                else
                    RenderRiseLine(p, canvas);
                AddPointToBezierCache(gx, gy);
                _lastGroundPoint = p;
            }
            // The spline is drawn after the loop, so the arc's ground line is a single curve, not
            // separate segments.
            Plot2DCurve.CreateSpline(_tempBezierPath, _pointsForBezier, _pointsForBezierLength);
            canvas.DrawPath(_tempBezierPath, Theme.DottedLinePaint);

            RenderRiseLineAndGroundDot(path.ArcResult.CentrePoint, canvas);
        }

        /// <summary>
        /// Null paths show their ground dots only in the Paths and Start edit modes. Clearing
        /// _lastGroundPoint stops the next path's ground line from joining these points.
        /// </summary>
        protected void RenderRiseAndGroundLines_Null(BravodexPath path, SKCanvas canvas)
        {
            if (CurrentEditMode != EditMode.Paths && CurrentEditMode != EditMode.Start) return;

            foreach (var p in path.m_Points)
            {
                if (p.IsIgnoreOrDefaultPoint())
                    RenderRiseLineAndGroundDot(p, canvas);
            }
            _lastGroundPoint = null;
        }

        /// <summary>
        /// The path's own ignore or default points become dots, while the computed wall points form
        /// the joined ground line.
        /// </summary>
        protected void RenderRiseAndGroundLines_Wall(BravodexPath path, SKCanvas canvas)
        {
            foreach (var p in path.m_Points)
            {
                if (p.IsIgnoreOrDefaultPoint())
                    RenderRiseLineAndGroundDot(p, canvas);
            }

            foreach (var p in path.WallPoints)
                RenderRiseLineAndGroundLine(p, canvas);
        }

        private void RenderRiseLineAndGroundDot(BravodexPoint point, SKCanvas canvas)
        {
            RenderRiseLine(point, canvas);
            RenderGroundPoint(point, canvas);
        }

        /// <summary>
        /// Draws the rise line, draws the ground segment from the previous ground point if there is
        /// one, and then makes this point the anchor for the next segment.
        /// </summary>
        private void RenderRiseLineAndGroundLine(BravodexPoint point, SKCanvas canvas)
        {
            RenderRiseLine(point, canvas);
            if (_lastGroundPoint != null)
                RenderGroundLine(point, canvas);
            _lastGroundPoint = point;
        }

        private void RenderRiseLine(BravodexPoint point, SKCanvas canvas) => canvas.DrawLine((float)point.ProjXYZ_Display[0], -(float)point.ProjXYZ_Display[1], (float)point.ProjGroundXYZ_Display[0], -(float)point.ProjGroundXYZ_Display[1], Theme.DottedLinePaint);
        private void RenderGroundPoint(BravodexPoint point, SKCanvas canvas) => canvas.DrawCircle((float)point.ProjGroundXYZ_Display[0], -(float)point.ProjGroundXYZ_Display[1], Theme.NodeRadius, Theme.IgnorePointPaint);
        private void RenderGroundLine(BravodexPoint point, SKCanvas canvas) => canvas.DrawLine((float)_lastGroundPoint.ProjGroundXYZ_Display[0], -(float)_lastGroundPoint.ProjGroundXYZ_Display[1], (float)point.ProjGroundXYZ_Display[0], -(float)point.ProjGroundXYZ_Display[1], Theme.DottedLinePaint);

        /// <summary>
        /// For arcs and circles with a computed result, draws dashed radius lines from the centre
        /// to the first and last arc points in the path's colour, dimmed like edges. It records
        /// them as detached edges so length labels can be drawn for them; a circle records only one
        /// radius, an arc records both.
        /// </summary>
        protected void RenderEdgesFirstPass(SKCanvas canvas, SkiaLayerData layer)
        {
            for (int i = 0; i < layer?.Paths?.Count; i++)
            {
                var path = layer.Paths[i];
                SetMultiPathColour(path, layer.Paths);

                if ((path.PathType == BravodexPath.BravodexPathType.Arc || path.PathType == BravodexPath.BravodexPathType.Circle) && path.ArcResult != null)
                {
                    // Compares only the path index within its layer with SelectedPath; the layer
                    // is not checked here.
                    var selected = SelectedPath == i;
                    var firstPoint = path.ArcResult?.ArcPoints?.FirstOrDefault();
                    var lastPoint = path.ArcResult?.ArcPoints?.LastOrDefault();
                    var centerPoint = path.ArcResult?.CentrePoint;

                    var fillColor = Theme.PrimaryColor;
                    ApplyMultiPathColour(ref fillColor);

                    if (SelectedLayer != layer.LayerIndex && DimUnselectedLayers)
                        fillColor = fillColor.AlphaColorForOtherLayerSelectedUI(true);
                    if (HasSelection && !selected)
                        fillColor = fillColor.AlphaColorForSelectedUI(true);
                    if (NewLayerMode)
                        fillColor = fillColor.AlphaColorForInProgressLayer(layer.InProgress);

                    var x1 = (float)centerPoint.ProjXYZ_Display[0];
                    var y1 = -(float)centerPoint.ProjXYZ_Display[1];
                    var x2 = (float)firstPoint.ProjXYZ_Display[0];
                    var y2 = -(float)firstPoint.ProjXYZ_Display[1];
                    var x3 = (float)lastPoint.ProjXYZ_Display[0];
                    var y3 = -(float)lastPoint.ProjXYZ_Display[1];
                    var paint = Theme.DashedLineThinPaint;
                    var lineColor = paint.Color;
                    paint.Color = fillColor;
                    canvas.DrawLine(x1, y1, x2, y2, paint);
                    canvas.DrawLine(x1, y1, x3, y3, paint);
                    paint.Color = lineColor;

                    // Detached edges are created fresh each frame instead of coming from the pool,
                    // and CleanupForRender clears the list.
                    _detachedEdgeSelectors.Add(new BravodexEdge() { Start = firstPoint, End = centerPoint, Layer = layer.LayerIndex, Path = path });
                    if (path.PathType == BravodexPath.BravodexPathType.Arc)
                        _detachedEdgeSelectors.Add(new BravodexEdge() { Start = centerPoint, End = lastPoint, Layer = layer.LayerIndex, Path = path });
                }
            }
        }

        /// <summary>
        /// Draws each path's edges with the renderer that matches its type. The edge number
        /// restarts at zero for every layer, while trace IDs keep counting across layers for the
        /// whole frame. Point paths share the null-path edge renderer.
        /// </summary>
        protected void RenderEdges(SKCanvas canvas, SkiaLayerData layer)
        {
            _tracePathEdgeNumber = 0;
            for (int i = 0; i < layer?.Paths.Count; i++)
            {
                var path = layer.Paths[i];
                SetMultiPathColour(path, layer.Paths);

                switch (path.PathType)
                {
                    case BravaFen.BravodexPath.BravodexPathType.Dot2Dot:
                        RenderEdges_Dot2Dot(layer, path, canvas, i == SelectedPath);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.StraightLine:
                    case BravaFen.BravodexPath.BravodexPathType.LastLeg:
                        RenderEdges_StraightLine(layer, path, canvas, i == SelectedPath);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Trace:
                    case BravaFen.BravodexPath.BravodexPathType.SmoothTrace:
                        RenderEdges_Trace(layer, path, canvas, i == SelectedPath);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Arc:
                    case BravaFen.BravodexPath.BravodexPathType.Circle:
                        RenderEdges_Arc(layer, path, canvas, i == SelectedPath);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Null:
                    case BravaFen.BravodexPath.BravodexPathType.PointsPath:
                        RenderEdges_Null(layer, path, canvas, i == SelectedPath);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Wall:
                        RenderEdges_Wall(layer, path, canvas, i == SelectedPath);
                        break;
                }
            }


        }

        /// <summary>
        /// A straight line always makes one edge from its first point to its last. Presetting
        /// _lastPoint makes AddEdgeToPoint return that edge straight away. The full paused point
        /// list is passed, so warnings and alter ranges on any point of the run colour the whole
        /// line.
        /// </summary>
        private void RenderEdges_StraightLine(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            _lastPoint = path.FirstPoint;

            var edge = AddEdgeToPoint(path.LastPoint, layer.LayerIndex, path);
            var paint = path.PathType == BravodexPath.BravodexPathType.LastLeg ? Theme.DashedLinePaint : Theme.LinePaint;
            RenderEdge(layer, canvas, edge, paint, isSelectedPath, path.m_PointsPause);
        }

        /// <summary>
        /// Joins only the default points of the paused list with a thick dotted line, and only in
        /// the Paths and Start edit modes.
        /// </summary>
        private void RenderEdges_Null(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            if (CurrentEditMode != EditMode.Paths && CurrentEditMode != EditMode.Start) return;

            _lastPoint = null;

            for (int i = 0; i < path.m_PointsPause.Count; i++)
            {
                var p = path.m_PointsPause[i];
                if (!p.IsDefaultPoint())
                    continue;

                var edge = AddEdgeToPoint(p, layer.LayerIndex, path);
                if (edge != null)
                {
                    RenderEdge(layer, canvas, edge, Theme.DottedLineThickPaint, isSelectedPath);
                }
            }
        }

        /// <summary>
        /// Joins consecutive default points of the paused list. Non-default points are skipped, so
        /// the line bridges them.
        /// </summary>
        private void RenderEdges_Dot2Dot(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            _lastPoint = null;

            for (int i = 0; i < path.m_PointsPause.Count; i++)
            {
                var p = path.m_PointsPause[i];
                if (!p.IsDefaultPoint())
                    continue;

                var edge = AddEdgeToPoint(p, layer.LayerIndex, path);
                if (edge != null)
                {
                    RenderEdge(layer, canvas, edge, Theme.LinePaint, isSelectedPath);
                }
            }
        }

        /// <summary>
        /// Joins every computed wall point in order without filtering; the first one only opens the
        /// chain.
        /// </summary>
        private void RenderEdges_Wall(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            _lastPoint = null;

            foreach (var item in path.WallPoints)
            {
                var edge = AddEdgeToPoint(item, layer.LayerIndex, path);
                if (edge == null)
                    continue;

                RenderEdge(layer, canvas, edge, Theme.LinePaint, isSelectedPath);
            }
        }

        /// <summary>
        /// Adds an edge for each flight or default point and for the path's last point, while
        /// collecting the points into a polyline and a spline buffer. When an edge lands on a
        /// non-flight point, the collected segment is drawn in one colour. Its concavity, label
        /// path, layer and selection state are then stored under the segment's trace ID. Trace
        /// edges never go into the edge lookup, so their labels come from the path lookup.
        /// </summary>
        private void RenderEdges_Trace(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            _lastPoint = null;
            var fillColor = Theme.PrimaryColor;
            // A new SKPath is made per segment because the stored one stays in
            // _traceIDToPathLookup until the next cleanup. Only the last, unstored path is
            // disposed after the loop.
            SKPath _tempPathCreated = new SKPath();
            ResetPointsForBezierCache();
            var selected = isSelectedPath;
            var smoothCurve = MeasurementModeOptionSettings.MMO_Trace_Smooth_Curve;

            for (int i = 0; i < path.m_Points.Count; i++)
            {
                var p = path.m_Points[i];
                // The last point is always included, even when it is an ignore point, so the final
                // segment gets closed.
                if (p.IsFlightOrDefaultPoint() || p == path.LastPoint)
                {
                    var edge = AddEdgeToPoint(p, layer.LayerIndex, path);
                    if (edge == null)
                        continue;

                    var sx = (float)edge.Start.ProjXYZ_Display[0];
                    var sy = -(float)edge.Start.ProjXYZ_Display[1];
                    var px = (float)edge.End.ProjXYZ_Display[0];
                    var py = -(float)edge.End.ProjXYZ_Display[1];

                    // The first edge of a segment also adds its start point, so the polyline and
                    // the spline buffer begin at the segment's start.
                    if (_tempPathCreated.PointCount == 0)
                    {
                        _tempPathCreated.MoveTo(sx, sy);
                        AddPointToBezierCache(sx, sy);
                    }

                    _tempPathCreated.LineTo(px, py);
                    AddPointToBezierCache(px, py);
                    // A segment is drawn as selected when its path is selected or when any of its
                    // edges is the selected edge; _edgeSelectorsIndex - 1 is the index of the edge
                    // just added.
                    selected |= SelectedEdge == _edgeSelectorsIndex - 1;
                    
                    if (edge.End.BravodexPointType != BravodexPointTypeEnum.FlightPoint)
                    {
                        if (_tempPathCreated.PointCount > 0)
                        {
                            // The warning colour is taken from the closing edge's end point only,
                            // not from the intermediate flight points.
                            if (ShouldShowWarnings)
                                ApplyWarningColour(ref fillColor, edge);

                            // In Paths mode this replaces any warning colour applied above with
                            // the path's palette colour.
                            ApplyMultiPathColour(ref fillColor);

                            if (SelectedLayer != layer.LayerIndex && DimUnselectedLayers)
                                fillColor = fillColor.AlphaColorForOtherLayerSelectedUI(true);
                            if (HasSelection && !selected)
                                fillColor = fillColor.AlphaColorForSelectedUI(true);
                            if (NewLayerMode)
                                fillColor = fillColor.AlphaColorForInProgressLayer(layer.InProgress);

                            ApplyAlterPathColour(ref fillColor, p, false);

                            var paint = Theme.LinePaint;
                            var lineColor = paint.Color;
                            paint.Color = fillColor;

                            SKPath pathTemp = null;
                            if (smoothCurve)
                            {
                                pathTemp = GetNextBezierPathFromCache();
                                Plot2DCurve.CreateSpline(pathTemp, _pointsForBezier, _pointsForBezierLength);
                                canvas.DrawPath(pathTemp, paint);
                            }
                            else
                            {
                                canvas.DrawPath(_tempPathCreated, paint);
                            }
                            // The concavity of the straight polyline, not of the spline, decides
                            // which side the label is drawn on.
                            _traceIDToConcaveLookup.Add(edge.TracePathID, _tempPathCreated.IsConcave);
                            // A segment with more than two points has flight points inside it.
                            // BuildTextPath then rewrites the polyline into a straight chord,
                            // taking its direction from the spline when one was drawn. A two-point
                            // segment is already straight and is stored as it is.
                            if (_tempPathCreated.PointCount > 2)
                            {
                                BuildTextPath(edge.TracePathID, pathTemp ?? _tempPathCreated, _tempPathCreated);
                            }
                            else
                            {
                                _traceIDToPathLookup.Add(edge.TracePathID, _tempPathCreated);
                            }
                            _traceIDToLayerLookup.Add(edge.TracePathID, edge.Layer);
                            paint.Color = lineColor;
                            _traceIDToSelectedLookup.Add(edge.TracePathID, selected);
                            pathTemp = null;

                            _tempPathCreated = new SKPath();
                            // Selection restarts from the path's own state for the next segment,
                            // so a selected edge highlights only its own segment.
                            selected = SelectedPath == layer.Paths.IndexOf(path);
                            fillColor = Theme.PrimaryColor;
                            ResetPointsForBezierCache();
                        }
                    }
                }
            }
            _tempPathCreated.Dispose();
        }

        /// <summary>
        /// Draws an arc or circle as a single spline through its arc points, with one colour and
        /// one label. Edges are still added for each pair of points for hit testing. Only the first
        /// edge is flagged as a trace start and only the last as a trace end, so all of them share
        /// the trace ID captured before the loop.
        /// </summary>
        private void RenderEdges_Arc(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            if (path.ArcResult == null) return;

            _lastPoint = null;
            var fillColor = Theme.PrimaryColor;
            var selected = isSelectedPath;
            var tracePathID = _tracePathID;
            ResetPointsForBezierCache();

            for (int i = 0; i < path.ArcResult.ArcPoints.Count; ++i)
            {
                var p = path.ArcResult.ArcPoints[i];
                // Index 0 only opens the chain, so index 1 gives the first edge. Example with five
                // arc points: edges for indices 1 to 4, with TraceStart on index 1 and TraceEnd on
                // index 4, and the trace ID advances once.
                var edge = AddEdgeToPoint(p, layer.LayerIndex, path, i == 1, i == path.ArcResult.ArcPoints.Count - 1);

                // The spline uses display coordinates here, while RenderRiseAndGroundLines_Arc
                // uses ground coordinates for the same points.
                var gx = (float)p.ProjXYZ_Display[0];
                var gy = -(float)p.ProjXYZ_Display[1];
                AddPointToBezierCache(gx, gy);

                if (edge != null)
                    selected |= SelectedEdge == _edgeSelectorsIndex - 1;
            }

            if (ShouldShowWarnings)
                ApplyWarningColour(ref fillColor, path.m_PointsPause);

            ApplyMultiPathColour(ref fillColor);

            if (SelectedLayer != layer.LayerIndex && DimUnselectedLayers)
                fillColor = fillColor.AlphaColorForOtherLayerSelectedUI(true);
            if (HasSelection && !selected)
                fillColor = fillColor.AlphaColorForSelectedUI(true);
            if (NewLayerMode)
                fillColor = fillColor.AlphaColorForInProgressLayer(layer.InProgress);

            ApplyAlterPathColour(ref fillColor, path.m_PointsPause);

            var paint = Theme.LinePaint;
            var lineColor = paint.Color;
            paint.Color = fillColor;
            var pathTemp = GetNextBezierPathFromCache();
            Plot2DCurve.CreateSpline(pathTemp, _pointsForBezier, _pointsForBezierLength);
            canvas.DrawPath(pathTemp, paint);
            // Canvas Y grows downward, so a spline midpoint with smaller Y than the end point lies
            // above it, and that case is flagged concave.
            _traceIDToConcaveLookup.Add(tracePathID, (pathTemp.GetPoint(pathTemp.PointCount / 2).Y < pathTemp.LastPoint.Y));
            // The pooled spline is passed as both source and target, so BuildTextPath reads its
            // shape and then overwrites it with the label chord.
            BuildTextPath(tracePathID, pathTemp, pathTemp);
            _traceIDToLayerLookup.Add(tracePathID, layer.LayerIndex);
            _traceIDToSelectedLookup.Add(tracePathID, selected);
            paint.Color = lineColor;
        }

        /// <summary>
        /// Draws one straight edge and records it under its trace ID for labelling. The colour goes
        /// through these steps in order: primary, warning (from the given points, or else from the
        /// edge's end), multipath, dim for another layer, dim when another item is selected,
        /// in-progress alpha, and the alter-path override.
        /// </summary>
        private void RenderEdge(SkiaLayerData layer, SKCanvas canvas, BravodexEdge edge, SKPaint paint, bool isSelectedPath, List<BravodexPoint> pointsForWarning = null)
        {
            var fillColor = Theme.PrimaryColor;
            if (ShouldShowWarnings)
            {
                if (pointsForWarning != null)
                    ApplyWarningColour(ref fillColor, pointsForWarning);
                else
                    ApplyWarningColour(ref fillColor, edge);
            }

            ApplyMultiPathColour(ref fillColor);

            if (SelectedLayer != edge.Layer && DimUnselectedLayers)
                fillColor = fillColor.AlphaColorForOtherLayerSelectedUI(true);

            // The edge counts as selected when it is the edge AddEdgeToPoint just added and
            // matches SelectedEdge, or when its whole path is selected.
            bool selected = SelectedEdge == _edgeSelectorsIndex - 1 | isSelectedPath;
            if (HasSelection && !selected)
                fillColor = fillColor.AlphaColorForSelectedUI(true);
            if (NewLayerMode)
                fillColor = fillColor.AlphaColorForInProgressLayer(layer.InProgress);

            if (pointsForWarning != null)
                ApplyAlterPathColour(ref fillColor, pointsForWarning);
            else
                ApplyAlterPathColour(ref fillColor, edge);

            var lineColor = paint.Color;

            paint.Color = fillColor;
            var x1 = (float)edge.Start.ProjXYZ_Display[0];
            var y1 = -(float)edge.Start.ProjXYZ_Display[1];
            var x2 = (float)edge.End.ProjXYZ_Display[0];
            var y2 = -(float)edge.End.ProjXYZ_Display[1];
            canvas.DrawLine(x1, y1, x2, y2, paint);
            _traceIDToEdgeLookup.Add(edge.TracePathID, edge);
            _traceIDToSelectedLookup.Add(edge.TracePathID, selected);
            paint.Color = lineColor;
        }

        /// <summary>
        /// Replaces linePath with a straight line through the middle of textPath, along the local
        /// direction there, as long as the larger side of textPath's tight bounds. Example with 5
        /// points: the middle is point 2 and the direction runs from point 1 to point 3. With 4
        /// points, the middle is halfway between points 1 and 2, along 1→2. Bounds of 10x4 give a
        /// line running 5 units each side of the middle.
        /// </summary>
        private void BuildTextPath(int tracePathID, SKPath textPath, SKPath linePath)
        {
            SKPoint middle;
            SKPoint start;
            SKPoint end;
            System.Numerics.Vector2 v;
            if (textPath.PointCount % 2 == 0)
            {
                int index1 = textPath.PointCount / 2;
                --index1;
                start = textPath.GetPoint(index1);
                end = textPath.GetPoint(index1 + 1);
                middle = new SKPoint(start.X + (end.X - start.X) / 2, start.Y + (end.Y - start.Y) / 2);
            }
            else
            {
                int index1 = textPath.PointCount / 2 + 1;
                --index1;
                middle = textPath.GetPoint(index1);
                start = textPath.GetPoint(index1 - 1);
                end = textPath.GetPoint(index1 + 1);
            }

            v = new System.Numerics.Vector2(end.X - start.X, end.Y - start.Y);
            v = System.Numerics.Vector2.Normalize(v);
            var rect = textPath.ComputeTightBounds();
            var maxLength = Math.Max(rect.Width, rect.Height);
            v = System.Numerics.Vector2.Multiply((float)maxLength / 2, v);
            // Every read from textPath is done before this reset, which matters when both
            // arguments are the same path, as with arcs.
            linePath.Reset();
            linePath.MoveTo(middle.X - v.X, middle.Y - v.Y);
            linePath.LineTo(middle.X + v.X, middle.Y + v.Y);
            _traceIDToPathLookup.Add(tracePathID, linePath);
        }

        /// <summary>
        /// In cross-section mode, draws a dashed line in the selected colour from the edit start
        /// point in EditStartLayer to the selected point in SelectedLayer. The distance label text
        /// is cached. When any precondition fails, the cached endpoints are cleared so
        /// RenderCrossSectionEdgeLength draws nothing.
        /// </summary>
        protected void RenderCrossSectionEdge(SKCanvas canvas)
        {
            if (CurrentEditMode != EditMode.CrossSection || SelectedPoint < 0 || EditStartPoint < 0 || SelectedLayer < 0 || Layers == null || SelectedLayer >= Layers.Count)
            {
                _crossSectionStart = null;
                _crossSectionEnd = null;
                return;
            }

            var layer1 = Layers[EditStartLayer];
            var layer2 = Layers[SelectedLayer];

            var fillColor = Theme.SelectedColor;

            var paint = Theme.DashedLinePaint;
            var lineColor = paint.Color;
            paint.Color = fillColor;

            var p1 = layer1.Points[EditStartPoint];
            var p2 = layer2.Points[SelectedPoint];

            var x1 = (float)p1.ProjXYZ_Display[0];
            var y1 = -(float)p1.ProjXYZ_Display[1];
            var x2 = (float)p2.ProjXYZ_Display[0];
            var y2 = -(float)p2.ProjXYZ_Display[1];
            canvas.DrawLine(x1, y1, x2, y2, paint);
            paint.Color = lineColor;

            // The label is rebuilt only when an endpoint object changes or the data has changed.
            // Free 3D measures true XYZ distance; other modes measure projected distance.
            if (_crossSectionStart != p1 || _crossSectionEnd != p2 || _rebuildSideLengths)
            {
                _crossSectionStart = p1;
                _crossSectionEnd = p2;
                _crossSectionString = (ProjectionMode == BravaFen.ProjectionModeEnum.Free3D ? p1.XYZ : p1.ProjXYZ).Distance(ProjectionMode == BravaFen.ProjectionModeEnum.Free3D ? p2.XYZ : p2.ProjXYZ).GetLengthText(false, false, 0);
            }
        }

        /// <summary>
        /// Draws the points of each path by type. Dot-to-dot, trace and smooth trace share one
        /// renderer, and null paths have their own.
        /// </summary>
        protected void RenderNodes(SKCanvas canvas, SkiaLayerData layer)
        {
            for (int i = 0; i < layer?.Paths.Count; i++)
            {
                var path = layer.Paths[i];
                SetMultiPathColour(path, layer.Paths);

                switch (path.PathType)
                {
                    case BravaFen.BravodexPath.BravodexPathType.StraightLine:
                    case BravaFen.BravodexPath.BravodexPathType.LastLeg:
                        RenderNodes_StraightLine(layer, path, canvas, i == SelectedPath);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Null:
                        RenderNodes_Null(layer, path, canvas, i == SelectedPath);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Dot2Dot:
                    case BravaFen.BravodexPath.BravodexPathType.Trace:
                    case BravaFen.BravodexPath.BravodexPathType.SmoothTrace:
                        RenderNodes_Dot2Dot(layer, path, canvas, i == SelectedPath);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Arc:
                    case BravaFen.BravodexPath.BravodexPathType.Circle:
                        RenderNodes_Arc(layer, path, canvas, i == SelectedPath);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.Wall:
                        RenderNodes_Wall(layer, path, canvas, i == SelectedPath);
                        break;
                    case BravaFen.BravodexPath.BravodexPathType.PointsPath:
                        RenderNodes_PointsPath(layer, path, canvas, i == SelectedPath);
                        break;
                }
            }
        }

        /// <summary>
        /// The first and last default points take the primary colour and interior points the ignore
        /// colour. The layer's finish point overrides both, and a tagged point always takes the
        /// label colour.
        /// </summary>
        protected void RenderNodes_StraightLine(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            var fillColor = Theme.PrimaryColor;
            var firstPoint = path.m_Points?.FirstOrDefault(x => x.IsDefaultPoint());
            var lastPoint = path.m_Points?.LastOrDefault(x => x.IsDefaultPoint());
            foreach (var p in path.m_Points)
            {
                if (!p.IsIgnoreOrDefaultPoint()) continue;

                if (p.UserTag == null)
                {
                    fillColor = Theme.PrimaryColor;
                    if (p.ID != firstPoint?.ID && p.ID != lastPoint?.ID)
                        fillColor = Theme.IgnoreColor;

                    if (p.ID == layer?.Result?.FinishPoint?.ID)
                        fillColor = Theme.LastPointColor;
                }
                else
                {
                    fillColor = Theme.LabelColor;
                }

                RenderNode(layer, fillColor, path, p, canvas, isSelectedPath);
            }
        }

        /// <summary>
        /// Points that are neither ignore nor default are skipped. The ignore-colour check follows
        /// the finish-point check, so an ignore point that is also the finish point is drawn in the
        /// ignore colour.
        /// </summary>
        protected void RenderNodes_Dot2Dot(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            var fillColor = Theme.PrimaryColor;
            foreach (var p in path.m_Points)
            {
                if (p != null && !p.IsIgnoreOrDefaultPoint())
                {
                    continue;
                }

                if (p.UserTag == null)
                {
                    fillColor = Theme.PrimaryColor;
                    if (p.ID == layer?.Result?.FinishPoint?.ID)
                        fillColor = Theme.LastPointColor;
                    if (p.BravodexPointType == BravodexPointTypeEnum.IgnorePoint)
                        fillColor = Theme.IgnoreColor;
                }
                else
                {
                    fillColor = Theme.LabelColor;
                }

                RenderNode(layer, fillColor, path, p, canvas, isSelectedPath);
            }
        }

        /// <summary>
        /// The path's own points are drawn in the ignore colour and the computed wall points in the
        /// primary colour; in both, the finish point and tagged points are overridden.
        /// </summary>
        protected void RenderNodes_Wall(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            var fillColor = Theme.IgnoreColor;
            foreach (var p in path.m_Points)
            {
                if (!p.IsIgnoreOrDefaultPoint()) continue;

                if (p.UserTag == null)
                {
                    fillColor = Theme.IgnoreColor;
                    if (p.ID == layer?.Result?.FinishPoint?.ID)
                        fillColor = Theme.LastPointColor;
                }
                else
                {
                    fillColor = Theme.LabelColor;
                }

                RenderNode(layer, fillColor, path, p, canvas, isSelectedPath);
            }

            foreach (var p in path.WallPoints)
            {
                if (p.UserTag == null)
                {
                    fillColor = Theme.PrimaryColor;
                    if (p.ID == layer?.Result?.FinishPoint?.ID)
                        fillColor = Theme.LastPointColor;
                }
                else
                {
                    fillColor = Theme.LabelColor;
                }
                RenderNode(layer, fillColor, path, p, canvas, isSelectedPath);
            }
        }

        /// <summary>
        /// Points on a point path are drawn as triangles; the final argument also stops the start
        /// point from being drawn as a square.
        /// </summary>
        private void RenderNodes_PointsPath(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            var fillColor = Theme.IgnoreColor;
            foreach (var p in path.m_Points)
            {
                if (!p.IsIgnoreOrDefaultPoint()) continue;

                if (p.UserTag == null)
                {
                    fillColor = Theme.IgnoreColor;
                    if (p.ID == layer?.Result?.FinishPoint?.ID)
                        fillColor = Theme.LastPointColor;
                }
                else
                {
                    fillColor = Theme.LabelColor;
                }

                RenderNode(layer, fillColor, path, p, canvas, isSelectedPath, true);
            }
        }

        /// <summary>
        /// The first point is drawn only when this is the layer's first path; other points default
        /// to the ignore colour.
        /// </summary>
        protected void RenderNodes_Null(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            var fillColor = Theme.PrimaryColor;
            foreach (var p in path.m_Points)
            {
                if (p == path.FirstPoint && layer?.Paths?.IndexOf(path) != 0)
                    continue;

                if (!p.IsIgnoreOrDefaultPoint()) continue;

                if (p.UserTag == null)
                {
                    fillColor = Theme.IgnoreColor;
                    if (p.ID == layer?.Result?.FinishPoint?.ID)
                        fillColor = Theme.LastPointColor;
                }
                else
                {
                    fillColor = Theme.LabelColor;
                }

                RenderNode(layer, fillColor, path, p, canvas, isSelectedPath);
            }
        }

        protected void RenderNodes_Arc(SkiaLayerData layer, BravodexPath path, SKCanvas canvas, bool isSelectedPath)
        {
            var fillColor = Theme.PrimaryColor;
            foreach (var p in path.m_Points)
            {
                if (!p.IsIgnoreOrDefaultPoint()) continue;

                if (p.UserTag == null)
                {
                    fillColor = p.IsIgnorePoint() ? Theme.IgnoreColor : Theme.PrimaryColor;

                    if (p.ID == layer?.Result?.FinishPoint?.ID)
                        fillColor = Theme.LastPointColor;
                }
                else
                {
                    fillColor = Theme.LabelColor;
                }

                RenderNode(layer, fillColor, path, p, canvas, isSelectedPath);
            }

            // The arc centre is drawn as an extra ignore-coloured node when it exists.
            if (path.ArcResult?.CentrePoint != null)
                RenderNode(layer, Theme.IgnoreColor, path, path.ArcResult.CentrePoint, canvas, isSelectedPath);
        }

        /// <summary>
        /// Draws one node after running its colour through the same steps as RenderEdge. The edit
        /// start point is forced to AlterPathColor and gets a ring. Then the shape is chosen: a
        /// square for the layer's start point, except on point paths; a circle or triangle for
        /// untagged points; a smaller filled disc for tagged points. A ring marks the selected
        /// point. The method also updates IsDrawingVisible and, in debug mode, rings points inside
        /// the clip region.
        /// </summary>
        private void RenderNode(SkiaLayerData layer, SKColor fillColor, BravodexPath path, BravodexPoint point, SKCanvas canvas, bool isSelectedPath, bool isPointPath = false)
        {
            if (ShouldShowWarnings)
                ApplyWarningColour(ref fillColor, path, point);

            ApplyMultiPathColour(ref fillColor);

            if (SelectedLayer != layer.LayerIndex && DimUnselectedLayers)
                fillColor = fillColor.AlphaColorForOtherLayerSelectedUI(true);
            if (HasSelection && !isSelectedPath)
                fillColor = fillColor.AlphaColorForSelectedUI(true);
            if (NewLayerMode)
                fillColor = fillColor.AlphaColorForInProgressLayer(layer.InProgress);

            // A point counts as being edited only when its ID matches the point at EditStartPoint
            // in this layer and this layer is EditStartLayer; the index range is checked first.
            bool altering = EditStartPoint >= 0 && EditStartPoint < layer?.Points?.Count && point.ID == layer?.Points[EditStartPoint].ID && layer.LayerIndex == EditStartLayer;
            if (altering) fillColor = Theme.AlterPathColor;

            // Runs after the altering override, so a node inside the alter range can still take
            // the alter colour.
            ApplyAlterPathColour(ref fillColor, point, true);

            var pointColor = Theme.PointPaint.Color;
            Theme.PointPaint.Color = fillColor;

            var x = (float)point.ProjXYZ_Display[0];
            var y = -(float)point.ProjXYZ_Display[1];

            if (point.ID == layer?.Result?.StartPoint?.ID && !isPointPath)
            {
                // Square with sides of twice NodeRadius, centred on the point.
                canvas.DrawRect(x - Theme.NodeRadius, y - Theme.NodeRadius, Theme.NodeRadius * 2, Theme.NodeRadius * 2, Theme.PointPaint);
            }
            else if (point.UserTag == null)
            {
                if (isPointPath)
                {
                    RenderTriangle(canvas, x, y, Theme.PointPaint);
                }
                else
                {
                    canvas.DrawCircle(x, y, Theme.NodeRadius, Theme.PointPaint);
                }
            }

            if (altering)
                canvas.DrawCircle(x, y, Theme.NodeSelectedRadius, Theme.AlterPathLinePaint);

            if (SelectedLayer == layer?.LayerIndex && SelectedPoint >= 0 && SelectedPoint < layer?.Points?.Count && point.ID == layer?.Points[SelectedPoint].ID)
            {
                // Sets the selection fill on PointPaint. Point paths draw their triangle with
                // SelectedPointPaint instead, so this fill is used only by the circle branch.
                Theme.PointPaint.Color = fillColor.AlphaColorForSelectedUI(false);

                if (isPointPath)
                {
                    RenderTriangle(canvas, x, y, Theme.SelectedPointPaint);
                }
                else
                {
                    canvas.DrawCircle(x, y, Theme.NodeRadius, Theme.PointPaint);
                    canvas.DrawCircle(x, y, Theme.NodeSelectedRadius, Theme.SelectedLinePaint);
                }
            }

            if (point.UserTag != null)
            {
                if (isPointPath)
                {
                    RenderTriangle(canvas, x, y, Theme.PointPaint);
                }
                else
                {
                    // The tag disc is NodeSelectedRadius minus the ring stroke, so it fills the
                    // space inside a selection ring.
                    canvas.DrawCircle(x, y, Theme.NodeSelectedRadius - Theme.SelectedLinePaint.StrokeWidth, Theme.PointPaint);
                }
            }

            // Only tested while the drawing is not yet known to be visible; once true it stays
            // true for the frame.
            if (!IsDrawingVisible)
                IsDrawingVisible = FastPointInsideLocalClipRegion(x, y);

            if (DeveloperSettings.ShowClipRegion && FastPointInsideLocalClipRegion(x, y))
            {
                Theme.SelectedLinePaint.Color = SKColors.Red;
                canvas.DrawCircle(x, y, Theme.NodeSelectedRadius, Theme.SelectedLinePaint);
                Theme.SelectedLinePaint.Color = Theme.SelectedColor;
            }

            Theme.PointPaint.Color = pointColor;
        }

        /// <summary>
        /// Rebuilds every length label when the data changed or the number of detached edges no
        /// longer matches the cached labels. Detached edges get labels unless the line-label
        /// setting is 2, and their edge number comes from _tracePathID, which advances for each
        /// one. Straight edges use their edge number plus one. Traced paths take the number from
        /// the first live pooled edge with the same ID, or -1 when none is found (-2 + 1).
        /// </summary>
        protected void GenerateSideLengths()
        {
            if (!Theme.RenderText) return;
            if (_rebuildSideLengths || _detachedEdgeSelectors.Count != _detachedEdgeLengths.Count)
            {
                _rebuildSideLengths = false;
                _traceIDToSideLengthLookup.Clear();
                _traceIDToEdgeNumberLookup.Clear();
                _detachedEdgeLengths.Clear();
                if (MeasurementModeOptionSettings.MMO_Global_Line_Label != 2)
                {
                    foreach (var edge in _detachedEdgeSelectors)
                    {
                        _detachedEdgeLengths.Add(GetSideText(edge, _tracePathID++, false, false));
                    }
                }

                foreach (var tmp in _traceIDToEdgeLookup)
                {
                    _traceIDToEdgeNumberLookup.Add(tmp.Key, tmp.Value.EdgeNumber + 1);
                    _traceIDToSideLengthLookup.Add(tmp.Key, GetSideText(tmp.Value, tmp.Value.EdgeNumber + 1, ShowEdgeSideLabels, MeasurementModeOptionSettings.MMO_Global_Line_Label == 2));
                }
                foreach (var tracePath in _traceIDToPathLookup)
                {
                    // Disposed entries are left over from earlier frames and may still carry a
                    // matching ID, so they are filtered out.
                    var edges = _edgeSelectors.Where(x => x.TracePathID == tracePath.Key && !x.Disposed).ToList();
                    var e = edges.FirstOrDefault()?.EdgeNumber ?? -2;
                    e += 1;
                    _traceIDToEdgeNumberLookup.Add(tracePath.Key, e);
                    _traceIDToSideLengthLookup.Add(tracePath.Key, GetSideText(edges, e, ShowEdgeSideLabels, MeasurementModeOptionSettings.MMO_Global_Line_Label == 2));
                }
            }
        }

        /// <summary>
        /// Draws the cached length labels, first for detached radius edges and then for each trace
        /// ID. Straight edges are labelled along the edge; traced paths are labelled along their
        /// stored chord, with the concave flag choosing the direction. The three label paints are
        /// scaled to the current zoom and restored afterwards. A line-label setting of 0 turns all
        /// of this off.
        /// </summary>
        protected void RenderAllEdgeLengths(SKCanvas canvas, float angleInRadians)
        {
            if (!Theme.RenderText || MeasurementModeOptionSettings.MMO_Global_Line_Label == 0) return;
            GenerateSideLengths();
            var tempUnselectedLayerLabelText = Theme.UnselectedLayerLabelText.TextSize;
            var tempLabelTextSize = Theme.LabelText.TextSize;
            var tempSelectedLabelTextSize = Theme.SelectedLabelText.TextSize;
            if (OriginalScale != null)
            {
                Theme.UnselectedLayerLabelText.TextSize /= OriginalScale.Value;
                Theme.UnselectedLayerLabelText.TextSize *= _currentScale;
                Theme.LabelText.TextSize /= OriginalScale.Value;
                Theme.LabelText.TextSize *= _currentScale;
                Theme.SelectedLabelText.TextSize /= OriginalScale.Value;
                Theme.SelectedLabelText.TextSize *= _currentScale;
            }
            for (int i = 0; i < _detachedEdgeSelectors.Count; i++)
            {
                // Guards against more detached edges than cached labels, for example when detached
                // labels were not generated under setting 2.
                if (i >= _detachedEdgeLengths.Count) break;
                if (!IsLayerInProgressInLayerMode(_detachedEdgeSelectors[i].Layer)) continue;
                var paint = (_detachedEdgeSelectors[i].Layer != SelectedLayer && DimUnselectedLayers) ? Theme.UnselectedLayerLabelText : Theme.LabelText;
                RenderTextOnEdge(_detachedEdgeLengths[i], _detachedEdgeSelectors[i].Start, _detachedEdgeSelectors[i].End, canvas, angleInRadians, paint);
            }
            // Walks trace IDs 0 to Count - 1 as dictionary keys, and relies on the IDs handed out
            // during the render being consecutive from zero.
            for (int i = 0; i < _traceIDToSideLengthLookup.Count; i++)
            {
                var text = _traceIDToSideLengthLookup[i];
                _traceIDToSelectedLookup.TryGetValue(i, out bool selected);
                // Selected-label styling is suppressed in Paths mode, where selection is shown by
                // path colour instead.
                selected &= CurrentEditMode != EditMode.Paths;
                if (_traceIDToEdgeLookup.ContainsKey(i))
                {
                    if (!IsLayerInProgressInLayerMode(_traceIDToEdgeLookup[i].Layer)) continue;
                    var edge = _traceIDToEdgeLookup[i];
                    var paint = (edge.Layer != SelectedLayer && DimUnselectedLayers) ? Theme.UnselectedLayerLabelText : Theme.LabelText;
                    var postfix = ShowEdgeSideLabels ? $"[{_traceIDToEdgeNumberLookup[i]}]" : null;
                    RenderTextOnEdge(text, edge.Start, edge.End, canvas, angleInRadians, selected ? Theme.SelectedLabelText : paint, selected, false, true, postfix, false);
                }
                else if (_traceIDToPathLookup.ContainsKey(i))
                {
                    if (!IsLayerInProgressInLayerMode(_traceIDToLayerLookup[i])) continue;
                    var path = _traceIDToPathLookup[i];
                    var layer = _traceIDToLayerLookup[i];
                    var concave = _traceIDToConcaveLookup[i];
                    var paint = (layer != SelectedLayer && DimUnselectedLayers) ? Theme.UnselectedLayerLabelText : Theme.LabelText;
                    if (selected) paint = Theme.SelectedLabelText;
                    // Swapping the start and end for concave paths flips the side the fixed-side
                    // text falls on, so the label stays on the outside of the curve.
                    var start = concave ? path.Points[0] : path.LastPoint;
                    var end = concave ? path.LastPoint : path.Points[0];
                    var postfix = ShowEdgeSideLabels ? $"[{_traceIDToEdgeNumberLookup[i]}]" : null;
                    RenderTextOnEdgeFixedSide(text, start.X, -start.Y, end.X, -end.Y, canvas, angleInRadians, paint, selected, postfix);
                }
            }
            Theme.UnselectedLayerLabelText.TextSize = tempUnselectedLayerLabelText;
            Theme.LabelText.TextSize = tempLabelTextSize;
            Theme.SelectedLabelText.TextSize = tempSelectedLabelTextSize;
        }

        /// <summary>
        /// Draws the cached cross-section distance along the dashed cross-section line in the
        /// selected colour. It requires text rendering, a non-zero line-label setting,
        /// cross-section mode, both indices set and cached endpoints.
        /// </summary>
        private void RenderCrossSectionEdgeLength(SKCanvas canvas, float angleInRadians)
        {
            if (!Theme.RenderText || MeasurementModeOptionSettings.MMO_Global_Line_Label == 0 || CurrentEditMode != EditMode.CrossSection || SelectedPoint < 0 || EditStartPoint < 0 || _crossSectionStart == null || _crossSectionEnd == null) return;

            var fillColor = Theme.SelectedColor;
            var paint = Theme.LabelText;
            var lineColor = paint.Color;
            paint.Color = fillColor;
            RenderTextOnEdge(_crossSectionString, _crossSectionStart, _crossSectionEnd, canvas, angleInRadians, paint, true, false);
            paint.Color = lineColor;
        }

        /// <summary>
        /// Returns the index of the pooled edge from the last render that lies closest to the
        /// point, searching within a radius of 100 divided by the current scale, or -1 if none is
        /// that close. Example: at scale 2 the radius is 50 canvas units. When layer selection is
        /// off, edges of layers that are not in progress are ignored.
        /// </summary>
        protected override int GetSelectedEdge(SKPoint canvasPoint)
        {
            lock (PointsLock)
            {
                double minDistance = 100 / _currentScale;

                double fingerRadius = minDistance;

                int tempSelectedEdge = -1;

                for (int i = 0; i < _edgeSelectorsIndex; i++)
                {
                    var selector = _edgeSelectors[i];

                    if (!LayerSelectionEnabled && GetLayer(selector.Layer)?.InProgress == false)
                        continue;

                    var x1 = (float)selector.Start.ProjXYZ_Display[0];
                    var y1 = -(float)selector.Start.ProjXYZ_Display[1];
                    var x2 = (float)selector.End.ProjXYZ_Display[0];
                    var y2 = -(float)selector.End.ProjXYZ_Display[1];

                    double[] pt1 = new double[] { x1, y1 };
                    double[] pt2 = new double[] { x2, y2 };
                    var distance = SkiaLibUtils.DistanceToLine(new double[] { canvasPoint.X, canvasPoint.Y }, pt1, pt2);
                    if (distance < fingerRadius)
                    {
                        // Shrinking the radius means each later match must be strictly closer, so
                        // the nearest edge wins.
                        fingerRadius = distance; // We should try to choose the closest one
                        tempSelectedEdge = i;
                    }
                }

                return tempSelectedEdge;
            }
        }

        /// <summary>
        /// Indices inside this frame's pool resolve to the edge's layer; anything else falls back
        /// to the base class.
        /// </summary>
        protected override int GetSelectedEdgeLayer(int edgeIndex)
        {
            lock (PointsLock)
            {
                if (edgeIndex >= 0 && edgeIndex < _edgeSelectorsIndex)
                {
                    var edgeSelector = _edgeSelectors[edgeIndex];
                    return edgeSelector.Layer;
                }
            }

            return base.GetSelectedEdgeLayer(edgeIndex);
        }

        /// <summary>
        /// Returns the pooled edge object itself for valid indices and the base class result
        /// otherwise.
        /// </summary>
        protected override BravodexEdge GetSelectedBravodexEdge(int edgeIndex)
        {
            lock (PointsLock)
            {
                if (edgeIndex >= 0 && edgeIndex < _edgeSelectorsIndex)
                {
                    var edgeSelector = _edgeSelectors[edgeIndex];
                    return edgeSelector;
                }
            }

            return base.GetSelectedBravodexEdge(edgeIndex);
        }


        /// <summary>
        /// Moves SelectedEdge to the neighbouring trace segment and makes its layer the selected
        /// layer. Stepping back from ID 0 wraps to the last edge, and stepping past the highest ID
        /// handed out wraps to edge 0. Otherwise it scans from the current edge in the chosen
        /// direction for the first edge with the target ID; going backward, that lands on the last
        /// edge of the previous segment.
        /// </summary>
        public override void IncrementSelectedEdge(bool forward)
        {
            lock (PointsLock)
            {
                if (SelectedEdge >= 0 && SelectedEdge < _edgeSelectorsIndex)
                {
                    var edge = _edgeSelectors[SelectedEdge];
                    var id = edge.TracePathID + (forward ? 1 : -1);
                    if (id < 0)
                        SelectedEdge = _edgeSelectorsIndex - 1;
                    else if (id >= _tracePathID)
                        SelectedEdge = 0;
                    else
                    {
                        for (int i = SelectedEdge; forward ? i < _edgeSelectorsIndex : i >= 0; i += forward ? 1 : -1)
                        {
                            if (_edgeSelectors[i].TracePathID == id)
                            {
                                SelectedEdge = i;
                                break;
                            }
                        }
                    }
                    SelectedLayer = _edgeSelectors[SelectedEdge].Layer;
                }
            }
        }

        /// <summary>
        /// Returns the selected point when there is one. Otherwise it returns the end point of the
        /// trace segment that contains the selected edge, found by scanning forward to the first
        /// edge flagged as a trace end, or null if neither applies.
        /// </summary>
        public override BravodexPoint GetWarningPointReference()
        {
            lock (PointsLock)
            {
                if (SelectedLayer >= 0 && SelectedLayer < Layers.Count && SelectedPoint >= 0 && SelectedPoint < Layers[SelectedLayer].Points?.Count)
                    return Layers[SelectedLayer].Points[SelectedPoint];
                else if (SelectedEdge >= 0 && SelectedEdge < _edgeSelectorsIndex)
                {
                    var edge = _edgeSelectors[SelectedEdge];
                    if (edge != null)
                    {
                        if (edge.TraceEnd)
                            return edge.End;
                        else
                        {
                            for (int i = SelectedEdge + 1; i < _edgeSelectorsIndex; i++)
                            {
                                if (_edgeSelectors[i].TraceEnd)
                                    return _edgeSelectors[i].End;
                            }
                        }
                    }
                }
                return null;
            }
        }

        public override string GetSelectedTitle()
        {
            if (CurrentEditMode == EditMode.CrossSection)
                return Localisation.Cross_Section_Button_Title;

            return base.GetSelectedTitle();
        }

        /// <summary>
        /// Data for the info panel, by priority. A selected point gives cross-section data in
        /// cross-section mode and the base data otherwise; then a selected edge; then a selected
        /// path; null when nothing is selected.
        /// </summary>
        public override string[] GetSelectedData()
        {
            if (SelectedPoint >= 0)
            {
                return GetSelectedCrossSectionData()
                    ?? base.GetSelectedData();
            }
            else if (SelectedEdge >= 0)
            {
                return GetSelectedEdgeData();
            }
            else if (SelectedPath >= 0)
            {
                return GetSelectedPathData();
            }

            return null;
        }

        /// <summary>
        /// Three labels between the edit start point and the selected point: straight-line
        /// distance, vertical difference (Z) and horizontal distance in the XY plane. These always
        /// use XYZ, whatever the projection. Example: dx 3 and dy 4 give a horizontal distance of
        /// 5. If either point is extrapolated, the vertical label is dropped and the horizontal one
        /// moves to second place.
        /// </summary>
        private string[] GetSelectedCrossSectionData()
        {
            if (CurrentEditMode != EditMode.CrossSection) return null;
            BravodexPoint d = GetSelectedPoint();
            if (d == null) return null;
            BravodexPoint point2 = null;
            if (EditStartLayer >= 0 && EditStartLayer < Layers.Count && EditStartPoint >= 0 && EditStartPoint < Layers[EditStartLayer]?.Points?.Count)
                point2 = Layers[EditStartLayer].Points[EditStartPoint];
            if (point2 == null) return null;

            var height = d.XYZ[2] - point2.XYZ[2];
            var vdist = d.XYZ[0] - point2.XYZ[0];
            var hdist = d.XYZ[1] - point2.XYZ[1];
            var horz = Math.Sqrt(vdist * vdist + hdist * hdist);

            var dist = point2.XYZ.Distance(d.XYZ);
            string firstLabelStr = string.Format(Localisation.Measurement_Selected_Edge_Length_Format, dist.GetLengthText(false, false, 0));
            string secondLabelStr = string.Format(Localisation.Measurement_Selected_Edge_Vert_Format, height.GetLengthText(false, false, 0));
            string thirdLabelStr = string.Format(Localisation.Measurement_Selected_Edge_Hori_Format, horz.GetLengthText(false, false, 0));

            if (point2.IsExtrapolatedPoint() || d.IsExtrapolatedPoint())
            {
                return new string[] { firstLabelStr, thirdLabelStr, string.Empty };
            }
            else
                return new string[] { firstLabelStr, secondLabelStr, thirdLabelStr };
        }

        /// <summary>
        /// Finds the trace segment holding the selected edge, walking forward to the edge flagged
        /// as a trace end (the tail) and backward to the edge flagged as a trace start (the head).
        /// It returns the cached length with either arc radius and angle, circle circumference and
        /// radius, or the vertical and horizontal change from the head's start to the tail's end.
        /// If no head or tail is found, or nothing is selected, it returns three nulls.
        /// </summary>
        private string[] GetSelectedEdgeData()
        {
            lock (PointsLock)
            {
                if (SelectedEdge >= 0 && SelectedEdge < _edgeSelectorsIndex)
                {
                    var edge = _edgeSelectors[SelectedEdge];
                    BravodexEdge edgeHead = null;
                    BravodexEdge edgeTail = null;
                    var edgeList = new List<BravodexEdge>();
                    edgeList.Add(_edgeSelectors[SelectedEdge]);
                    if (_edgeSelectors[SelectedEdge].TraceEnd)
                    {
                        edgeTail = _edgeSelectors[SelectedEdge];
                    }
                    else
                    {
                        for (int i = SelectedEdge + 1; i < _edgeSelectorsIndex; i++)
                        {
                            edgeList.Add(_edgeSelectors[i]);
                            if (_edgeSelectors[i].TraceEnd)
                            {
                                edgeTail = _edgeSelectors[i];
                                break;
                            }
                        }
                    }

                    if (_edgeSelectors[SelectedEdge].TraceStart)
                    {
                        edgeHead = _edgeSelectors[SelectedEdge];
                    }
                    else
                    {
                        for (int i = SelectedEdge - 1; i >= 0; --i)
                        {
                            edgeList.Add(_edgeSelectors[i]);
                            if (_edgeSelectors[i].TraceStart)
                            {
                                edgeHead = _edgeSelectors[i];
                                break;
                            }
                        }
                    }

                    if (edgeHead != null && edgeTail != null)
                    {
                        // The length comes from the label cache by trace ID, so it matches the
                        // text drawn on the canvas.
                        string firstLabelStr = string.Format(Localisation.Measurement_Selected_Edge_Length_Format, _traceIDToSideLengthLookup[edge.TracePathID]);
                        string thirdLabelStr, secondLabelStr;
                        switch (edge.Path.PathType)
                        {
                            case BravaFen.BravodexPath.BravodexPathType.Arc:
                                var arcInfo = edge?.Path.ArcResult;
                                if (arcInfo != null)
                                {
                                    var a = arcInfo.Radius;
                                    var b = arcInfo.ArcAngle;
                                    secondLabelStr = string.Format(Localisation.Measurement_Selected_Edge_Arc_Radius_Format, a.GetLengthText(false, false, 0));
                                    thirdLabelStr = string.Format(Localisation.Measurement_Selected_Edge_Arc_Angle_Format, b.GetAngleText());
                                    return new string[] { firstLabelStr, secondLabelStr, thirdLabelStr };
                                }
                                break;

                            case BravaFen.BravodexPath.BravodexPathType.Circle:
                                if (edge?.Path.ArcResult != null)
                                {
                                    var circleInfo = edge?.Path.ArcResult;
                                    var a = circleInfo.Radius;
                                    var c = circleInfo.Circumference;
                                    secondLabelStr = string.Format(Localisation.Measurement_Selected_Edge_Arc_Radius_Format, a.GetLengthText(false, false, 0));
                                    // For circles, the circumference replaces the length in the
                                    // first label and the third slot is a single space.
                                    firstLabelStr = string.Format(Localisation.Measurement_Selected_Edge_Circumference_Format, c.GetLengthText(false, false, 0));
                                    return new string[] { firstLabelStr, secondLabelStr, " " };
                                }
                                break;
                        }

                        var vheight = edgeTail.End.XYZ[2] - edgeHead.Start.XYZ[2];
                        var vvdist = edgeTail.End.XYZ[0] - edgeHead.Start.XYZ[0];
                        var vhdist = edgeTail.End.XYZ[1] - edgeHead.Start.XYZ[1];
                        var vhorz = Math.Sqrt(vvdist * vvdist + vhdist * vhdist);
                        
                        secondLabelStr = string.Format(Localisation.Measurement_Selected_Edge_Vert_Format, vheight.GetLengthText(false, false, 0));
                        thirdLabelStr = string.Format(Localisation.Measurement_Selected_Edge_Hori_Format, vhorz.GetLengthText(false, false, 0));

                        // Straight lines always show the vertical change. Other types drop it when
                        // either end point is extrapolated.
                        if (edge.Path.PathType != BravodexPath.BravodexPathType.StraightLine && (edgeHead.Start.IsExtrapolatedPoint() || edgeTail.End.IsExtrapolatedPoint()))
                            return new string[] { firstLabelStr, thirdLabelStr, string.Empty };
                        else
                            return new string[] { firstLabelStr, secondLabelStr, thirdLabelStr };
                    }
                }

                return new string[3];
            }
        }

        /// <summary>
        /// Draws callouts for tagged points of visible layers. When exporting, every tagged
        /// non-flight point gets one; otherwise only the selected point does, and without a
        /// selected point nothing is drawn. Tagged ignore points are collected and drawn after the
        /// other tags of their layer, so they sit on top.
        /// </summary>
        private void RenderAllUserTags(SKCanvas canvas, float angleInRadians)
        {
            var selectedPoint = GetSelectedPoint();
            if (selectedPoint == null && !IsExporting) return;

            Layers.Where(x => x.IsVisible).ToList().ForEach( layer =>
            {
                var ignorePoints = new List<BravodexPoint>();
                for (int i = 0; i < layer.Points.Count; ++i)
                {
                    var point = layer.Points[i];
                    if (point.BravodexPointType == BravodexPointTypeEnum.FlightPoint)
                        continue;

                    if (point.UserTag == null)
                        continue;

                    if (point.BravodexPointType == BravodexPointTypeEnum.IgnorePoint)
                    {
                        ignorePoints.Add(point);
                        continue;
                    }

                    BravodexPoint nextPoint = null;
                    //get next point thats not the same point type
                    for (int j = i + 1; j < layer.Points.Count; ++j)
                    {
                        var tempPoint = layer.Points[j];
                        if (tempPoint.BravodexPointType == BravodexPointTypeEnum.FlightPoint ||
                            tempPoint.BravodexPointType == BravodexPointTypeEnum.IgnorePoint)
                        {
                            continue;
                        }
                        nextPoint = tempPoint;
                        break;
                    }

                    //if the last point, then need to consider edge case of loop
                    if (nextPoint == null && layer.Result.IsClosedShape && point != layer.Result.StartPoint)
                        nextPoint = layer.Result.StartPoint;

                    if (IsExporting || selectedPoint == point)
                        AddLabelToPoint(point, angleInRadians, canvas);
                }

                foreach (var ignorePoint in ignorePoints)
                {
                    if (IsExporting || selectedPoint == ignorePoint)
                        AddLabelToPoint(ignorePoint, angleInRadians, canvas);
                }
            });
        }

        /// <summary>
        /// Draws a rounded callout box with a small pointer centred on the point's X and the tag
        /// text centred inside. The canvas is shrunk by the current scale and counter-rotated
        /// around the point, so the callout keeps its screen size and stays upright. Text sizes are
        /// scaled from the original to the current zoom, and the paint size is restored at the end.
        /// </summary>
        private void AddLabelToPoint(BravodexPoint poiPoint, float angleInRadians, SKCanvas canvas)
        {
            using (new SKAutoCanvasRestore(canvas))
            {
                var userTag = poiPoint.UserTag;

                var paint = Theme.BoldDarkLabelText;

                var tempTextSize = paint.TextSize;
                var tempLabelTextSize = Theme.LabelTextSize;
                if (OriginalScale != null)
                {
                    paint.TextSize /= OriginalScale.Value;
                    paint.TextSize *= _currentScale;
                    tempLabelTextSize /= OriginalScale.Value;
                    tempLabelTextSize *= _currentScale;
                }


                SKRect textBounds = new SKRect();
                paint.MeasureText(userTag, ref textBounds);

                // Border radius is half the label size, and the box is never narrower than the
                // pointer allowance. Example: label size 10 gives border 5 and minimum width 30;
                // text 40 wide gives a box width of max(60, 30) = 60.
                float borderTopAndBottom = tempLabelTextSize / 2f;
                float arrowWidthAndHeight = (borderTopAndBottom * 2) + (tempLabelTextSize * 2);
                float boundsWidth = Math.Max(textBounds.Width + (2f * tempLabelTextSize), arrowWidthAndHeight);

                float x = (float)poiPoint.ProjXYZ_Display[0];
                float y = (float)poiPoint.ProjXYZ_Display[1];

                SKPoint selectedPointCanvasPos = new SKPoint((float)x, -(float)y);

                var arrowHeight = tempLabelTextSize;

                canvas.Scale(1f / _currentScale, 1f / _currentScale, selectedPointCanvasPos.X, selectedPointCanvasPos.Y);
                canvas.RotateRadians(-angleInRadians, selectedPointCanvasPos.X, selectedPointCanvasPos.Y);

                //shift the whole thing up 2 label sizes
                canvas.Translate(0, arrowHeight * 2);

                SKPoint textBoxPosition = new SKPoint((float)x, -(float)y);
                SKSize textBoxSize = new SKSize(boundsWidth, textBounds.Height + (2 * tempLabelTextSize));

                var clipRegion = canvas.LocalClipBounds;
                // The clip's left edge in screen units, despite the variable name. Subtracting the
                // image width and then taking the difference gives ImageInfo.Width as the divisor
                // below.
                var clipRegionXRightmost = clipRegion.Left * _currentScale;
                var clipRegionLeftXShifted = clipRegionXRightmost - ImageInfo.Width;
                var pointScreenPos = x * _currentScale;

                // Position of the point relative to the clip's left edge, as a fraction of the
                // view width and then divided by the scale. The box then slides left by that
                // fraction of its inner width, on top of a base offset of border plus label size.
                // A point near the left edge has a ratio near 0, so the pointer stays near the
                // box's left side.
                var pointRatio = (pointScreenPos - clipRegionXRightmost) / (clipRegionXRightmost - clipRegionLeftXShifted);
                pointRatio /= _currentScale;

                var poiBoxWidthNotIncludingMargin = boundsWidth - (2 * tempLabelTextSize) - (2 * borderTopAndBottom);
                var travelAmount = -borderTopAndBottom - tempLabelTextSize;
                travelAmount -= poiBoxWidthNotIncludingMargin * pointRatio;

                textBoxPosition.Offset(travelAmount, 0);

                SKRect textBox = SKRect.Create(textBoxPosition, textBoxSize);

                // Length of the straight vertical side between the rounded corners.
                var height = textBox.Height - (borderTopAndBottom * 2);
                var angledSectionSideLength = tempLabelTextSize * 1.5f;

                var radius = tempLabelTextSize / 2f;
                var middleSectionHalfWidth = tempLabelTextSize / 2f;
                var middleSectionHalfHeight = arrowHeight / 2f;
                var midPointHalfWidth = middleSectionHalfWidth / 2;

                // Outline: it starts at mid-left, runs up through the top-left corner, along the
                // top edge with a notch and a rounded tip around the point's X, then round the
                // other three corners and closes.
                _tempPath.Rewind();
                _tempPath.MoveTo(textBox.Left, textBox.MidY);
                _tempPath.LineTo(textBox.Left, textBox.MidY + (height / 2));
                _tempPath.ArcTo(textBox.Left, textBox.Top, textBox.Left + borderTopAndBottom, textBox.Top, borderTopAndBottom);
                _tempPath.LineTo(selectedPointCanvasPos.X - angledSectionSideLength / 2, textBox.Top);
                _tempPath.LineTo(selectedPointCanvasPos.X - middleSectionHalfWidth / 2, textBox.Top - middleSectionHalfHeight);
                _tempPath.ArcTo(selectedPointCanvasPos.X, textBox.Top - middleSectionHalfHeight - midPointHalfWidth, selectedPointCanvasPos.X + middleSectionHalfWidth / 2, textBox.Top - middleSectionHalfHeight, midPointHalfWidth);
                _tempPath.LineTo(selectedPointCanvasPos.X + angledSectionSideLength / 2, textBox.Top);
                _tempPath.LineTo(textBox.Right - borderTopAndBottom, textBox.Top);
                _tempPath.ArcTo(textBox.Right, textBox.Top, textBox.Right, textBox.Top + borderTopAndBottom, borderTopAndBottom);
                _tempPath.LineTo(textBox.Right, textBox.Bottom - borderTopAndBottom);
                _tempPath.ArcTo(textBox.Right, textBox.Bottom, textBox.Right - borderTopAndBottom, textBox.Bottom, borderTopAndBottom);
                _tempPath.LineTo(textBox.Left + borderTopAndBottom, textBox.Bottom);
                _tempPath.ArcTo(textBox.Left, textBox.Bottom, textBox.Left, textBox.Bottom - borderTopAndBottom, borderTopAndBottom);

                _tempPath.Close();

                // Ascent is negative in Skia, so this is the full line height. Putting the
                // baseline half that height below the middle, less the descent, centres the glyphs
                // vertically.
                var textHeight = paint.FontMetrics.Descent - paint.FontMetrics.Ascent;
                var textYPosition = (textHeight / 2) - paint.FontMetrics.Descent;

                var tempColor = paint.Color;

                paint.Color = Theme.DarkTextColor;

                canvas.DrawPath(_tempPath, Theme.PrimaryColorFillPaint);
                canvas.DrawText(userTag, textBox.MidX, textBox.MidY + textYPosition, paint);

                // Colour and text size are restored on the shared paint. LabelTextSize was only
                // copied into a local, so the theme value never changed.
                paint.Color = tempColor;

                paint.TextSize = tempTextSize;
            }
        }

        /// <summary>
        /// Picks a path by hit-testing edges and returning the index of the hit edge's path within
        /// its layer, or -1. Detached radius edges are not in the pool, so they never pick a path.
        /// </summary>
        protected override int GetSelectedPath(SKPoint canvasPoint)
        {
            int index = GetSelectedEdge(canvasPoint);

            lock (PointsLock)
            {
                if (index >= 0)
                {
                    var edge = _edgeSelectors[index];
                    if (edge?.Path != null)
                        return Layers[edge.Layer].Paths.IndexOf(edge.Path);
                }
            }

            return -1;
        }

        /// <summary>
        /// Three labels for the selected path: its type name, then per type a length, an arc length
        /// and radius, or a circumference and radius. Null paths sum the distances between
        /// consecutive paused points, in 3D for free 3D and projected otherwise. Unused slots hold
        /// a single space, and no selection gives three nulls.
        /// </summary>
        private string[] GetSelectedPathData()
        {
            lock (PointsLock)
            {
                if (SelectedLayer >= 0 && SelectedPath >= 0)
                {
                    var path = Layers[SelectedLayer].Paths[SelectedPath];
                    if (path != null)
                    {
                        string firstLabelStr;
                        string secondLabelStr = " ";
                        string thirdLabelStr = " ";
                        var name = _pathTypeToTextConverter.Convert(path.PathType);
                        firstLabelStr = string.Format(Localisation.Measurement_Selected_Path_Type_Format, name);

                        switch (path.PathType)
                        {
                            case BravodexPath.BravodexPathType.Null:
                                {
                                    double pathLength = 0;
                                    for (int i = 1; i < path.m_PointsPause.Count; ++i)
                                    {
                                        var p1 = ProjectionMode == BravaFen.ProjectionModeEnum.Free3D ? path.m_PointsPause[i - 1].XYZ : path.m_PointsPause[i - 1].ProjXYZ;
                                        var p2 = ProjectionMode == BravaFen.ProjectionModeEnum.Free3D ? path.m_PointsPause[i].XYZ : path.m_PointsPause[i].ProjXYZ;
                                        pathLength += p1.Distance(p2);
                                    }
                                    secondLabelStr = string.Format(Localisation.Measurement_Selected_Path_Length_Format, pathLength.GetLengthText(false, false, 0));
                                }
                                break;
                            case BravodexPath.BravodexPathType.Arc:
                                {
                                    if (path.ArcResult != null)
                                    {
                                        secondLabelStr = string.Format(Localisation.Measurement_Selected_Path_Length_Format, path.ArcResult.ArcLength.GetLengthText(false, false, 0));
                                        thirdLabelStr = string.Format(Localisation.Measurement_Selected_Path_Radius_Format, path.ArcResult.Radius.GetLengthText(false, false, 0));
                                    }
                                }
                                break;
                            case BravodexPath.BravodexPathType.Circle:
                                {
                                    if (path.ArcResult != null)
                                    {
                                        secondLabelStr = string.Format(Localisation.Measurement_Selected_Path_Circumference_Format, path.ArcResult.Circumference.GetLengthText(false, false, 0));
                                        thirdLabelStr = string.Format(Localisation.Measurement_Selected_Path_Radius_Format, path.ArcResult.Radius.GetLengthText(false, false, 0));
                                    }
                                }
                                break;
                            default:
                                {
                                    secondLabelStr = string.Format(Localisation.Measurement_Selected_Path_Length_Format, path.GetPathLength(ProjectionMode == BravaFen.ProjectionModeEnum.Free3D, false).GetLengthText(false, false, 0));
                                }
                                break;
                        }
                        return new string[] { firstLabelStr, secondLabelStr, thirdLabelStr };
                    }
                }

                return new string[3];
            }
        }

        /// <summary>
        /// Moves SelectedPath forward or back within the selected layer with wraparound. It skips
        /// null paths with at most one point, which are not counted as paths elsewhere either, and
        /// stops when it comes back to the starting path. Example with 3 paths: forward from index
        /// 2 goes to 0.
        /// </summary>
        public override void IncrementSelectedPath(bool forward)
        {
            lock (PointsLock)
            {
                if (SelectedLayer >= 0 && SelectedLayer < Layers?.Count)
                {
                    var layer = Layers[SelectedLayer];
                    if (SelectedPath >= 0 && SelectedPath < layer.Paths?.Count)
                    {
                        var lastSelected = SelectedPath;
                        do
                        {
                            SelectedPath += (forward ? 1 : -1);

                            if (SelectedPath < 0)
                                SelectedPath = layer.Paths.Count - 1;
                            if (SelectedPath >= layer.Paths.Count)
                                SelectedPath = 0;
                        }
                        while (layer.Paths[SelectedPath].PathType == BravodexPath.BravodexPathType.Null && layer.Paths[SelectedPath].m_Points.Count <= 1 && SelectedPath != lastSelected);
                    }
                }
            }
        }

        /// <summary>
        /// An edge is tested through its end point only.
        /// </summary>
        private void ApplyAlterPathColour(ref SKColor lineColor, BravodexEdge edge) => ApplyAlterPathColour(ref lineColor, edge?.End, false);
        /// <summary>
        /// In Start edit mode with both an edit start and a selected point, colours the line with
        /// AlterPathColor when the index range between them overlaps the span of the given points
        /// in the selected layer. Example: points at indices 3 to 6 and an edit range of 5 to 9
        /// overlap, so the line is coloured; a range of 6 to 9 does not. If no given point is found
        /// in the layer, min and max stay at their extremes and nothing changes.
        /// </summary>
        private void ApplyAlterPathColour(ref SKColor lineColor, List<BravodexPoint> points)
        {
            if (CurrentEditMode != EditMode.Start || EditStartPoint == -1 || SelectedPoint == -1 || points == null)
                return;

            var p1 = Math.Min(EditStartPoint, SelectedPoint);
            var p2 = Math.Max(EditStartPoint, SelectedPoint);
            var min = int.MaxValue;
            var max = int.MinValue;

            var layer = Layers[SelectedLayer];
            if (layer == null) return;

            foreach (var p in points)
            {
                var index = layer.Points?.IndexOf(p);
                if (index != null && index.Value >= 0 && index.Value < layer.Points?.Count)
                {
                    min = Math.Min(min, index.Value);
                    max = Math.Max(max, index.Value);
                }
            }

            if (p1 <= min && p2 <= min)
                return;
            if (p1 >= max && p2 >= max)
                return;

            lineColor = Theme.AlterPathColor;
        }

        /// <summary>
        /// Takes the highest warning level on the edge's end point and notes whether the selected
        /// consolidated warning applies to it. Because level starts at None, the comparison reduces
        /// to taking that point's level.
        /// </summary>
        private void ApplyWarningColour(ref SKColor lineColor, BravodexEdge edge)
        {
            bool hasCurrentLayerWarningApplied = false;
            FeedbackLevel level = FeedbackLevel.None;
            if (edge != null)
            {
                var warningLevel = SkiaLibUtils.HighestWarningLevelForPoint(edge.End, Warnings);
                if (warningLevel != FeedbackLevel.None && (warningLevel > level || level == FeedbackLevel.None))
                    level = warningLevel;
                hasCurrentLayerWarningApplied |= SkiaLibUtils.DoesWarningApplyToPoint(edge.End, SelectedConsolidatedWarning, Warnings);
            }

            ApplyWarningColour(ref lineColor, level, hasCurrentLayerWarningApplied);
        }

        /// <summary>
        /// Same check for a single node. A null path's node is coloured only when the selected
        /// consolidated warning applies to it.
        /// </summary>
        private void ApplyWarningColour(ref SKColor lineColor, BravodexPath path, BravodexPoint point)
        {
            bool hasCurrentLayerWarningApplied = false;
            FeedbackLevel level = FeedbackLevel.None;
            if (point != null)
            {
                var warningLevel = SkiaLibUtils.HighestWarningLevelForPoint(point, Warnings); ;
                if (warningLevel != FeedbackLevel.None && (warningLevel > level || level == FeedbackLevel.None))
                    level = warningLevel;
                hasCurrentLayerWarningApplied |= SkiaLibUtils.DoesWarningApplyToPoint(point, SelectedConsolidatedWarning, Warnings);
            }

            if (path != null && path.PathType == BravodexPath.BravodexPathType.Null && !hasCurrentLayerWarningApplied)
                return;

            ApplyWarningColour(ref lineColor, level, hasCurrentLayerWarningApplied);
        }

        /// <summary>
        /// Keeps the highest warning level across the points and notes whether the selected
        /// consolidated warning applies to any of them. The first point in the list is skipped, so
        /// only the later points decide.
        /// </summary>
        private void ApplyWarningColour(ref SKColor lineColor, List<BravodexPoint> points)
        {
            bool hasCurrentLayerWarningApplied = false;
            bool first = false;
            FeedbackLevel level = FeedbackLevel.None;
            foreach (var p in points)
            {
                if (!first)
                {
                    first = true;
                    continue;
                }
                var warningLevel = SkiaLibUtils.HighestWarningLevelForPoint(p, Warnings);
                if (warningLevel != FeedbackLevel.None && (warningLevel > level || level == FeedbackLevel.None))
                    level = warningLevel;
                hasCurrentLayerWarningApplied |= SkiaLibUtils.DoesWarningApplyToPoint(p, SelectedConsolidatedWarning, Warnings);
            }

            ApplyWarningColour(ref lineColor, level, hasCurrentLayerWarningApplied);
        }

        /// <summary>
        /// Applies the warning colour only when warnings are shown and highlighted and the level is
        /// above None and not Tip. It then dims that colour when a non-summary consolidated warning
        /// is selected that does not apply here.
        /// </summary>
        private void ApplyWarningColour(ref SKColor lineColor, FeedbackLevel level, bool currentApplies)
        {
            if (MeasurementModeOptionSettings.ShowWarnings)
            {
                if (Theme.HighlightWarnings && level != FeedbackLevel.None && level != FeedbackLevel.Tip)
                {
                    lineColor = Theme.WarningColor;

                    if (level != FeedbackLevel.None && SelectedConsolidatedWarning != null && SelectedConsolidatedWarning.FeedbackType != FeedbackType.Summary && !currentApplies)
                        lineColor = lineColor.AlphaColorForSelectedUI(true);
                }
            }
        }

        /// <summary>
        /// Only active in Paths mode, where each path shows its palette colour instead of the
        /// primary colour.
        /// </summary>
        private void ApplyMultiPathColour(ref SKColor lineColor)
        {
            if (CurrentEditMode != EditMode.Paths) return;
            lineColor = _pathColor;
        }

        /// <summary>
        /// Chooses the palette colour from the path's position among the layer's counted paths,
        /// where counted means non-null or with more than one point. A path that is not counted
        /// gets position 0. The last counted path is pushed off index 0 when there is more than one
        /// path, so it never takes the first path's colour. Example: palette of 3 and 4 counted
        /// paths; the last is at position 3, and 3 % 3 = 0 is bumped to 1.
        /// </summary>
        private void SetMultiPathColour(BravodexPath path, List<BravodexPath> paths)
        {
            if (CurrentEditMode != EditMode.Paths || Theme.MultiPathColors == null || Theme.MultiPathColors.Length == 0)
            {
                _pathColor = Theme.PrimaryColor;
                return;
            }

            int index = 0, currentPath = 0;
            foreach (var p in paths)
            {
                if (p.PathType != BravodexPath.BravodexPathType.Null || p.m_Points.Count > 1)
                {
                    if (p == path)
                        currentPath = index;

                    ++index;
                }
            }

            var vertexColorIndex = currentPath % Theme.MultiPathColors.Length;
            if (vertexColorIndex == 0 && currentPath == index - 1 && index > 1)
                ++vertexColorIndex;

            _pathColor = Theme.MultiPathColors[vertexColorIndex];
        }

        /// <summary>
        /// In new-layer mode only the in-progress layer is labelled; otherwise every layer passes.
        /// </summary>
        protected bool IsLayerInProgressInLayerMode(int layerID) => NewLayerMode ? GetLayer(layerID).InProgress : true;

        /// <summary>
        /// While a new layer is being set up, marks the first non-extrapolated default point of the
        /// first layer with a circle twice the node radius. During the datum step it also draws a
        /// line to that layer's datum point with the selected paint's stroke doubled, then halves
        /// it again.
        /// </summary>
        private void RenderLayerGuide(SKCanvas canvas)
        {
            //using new layer mode, show a circle on the first point of the first layer to snap to
            if (!NewLayerMode)
                return;
            if (NewLayerState == NewLayerState.Done)
                return;
            var firstLayer = Layers.FirstOrDefault();

            var firstPoint = firstLayer?.Points?.FirstOrDefault(x => x.IsDefaultPoint() && !x.IsExtrapolatedPoint());

            if (firstPoint == null) return;

            var originX = (float)firstPoint.ProjXYZ_Display[0];
            var originY = -(float)firstPoint.ProjXYZ_Display[1];

            canvas.DrawCircle(originX, originY, Theme.NodeRadius * 2, Theme.SelectedPointPaint);

            if (NewLayerState == NewLayerState.SetDatum)
            {
                var secondPoint = firstLayer?.Result?.DatumPoint;

                if (secondPoint == null) return;

                var datumX = (float)secondPoint.ProjXYZ_Display[0];
                var datumY = -(float)secondPoint.ProjXYZ_Display[1];

                Theme.SelectedLinePaint.StrokeWidth *= 2;
                canvas.DrawLine(originX, originY, datumX, datumY, Theme.SelectedLinePaint);
                Theme.SelectedLinePaint.StrokeWidth /= 2;
            }
        }

        /// <summary>
        /// Crops the background image to the part inside the current clip rect and moves its canvas
        /// rect to match. Left and top become the overhang past the clip's left and top edges, and
        /// right and bottom the negative overhang past its right and bottom; anything inside gives
        /// zero. These are scaled to pixels by the image-to-rect ratio. Example: a 2000 px image
        /// over a rect from 0 to 1000 has ratio 2; a clip from 100 to 900 gives left 100 and right
        /// -100. The crop then spans pixels 200 to 1800 and the new rect runs from 100 to 900.
        /// </summary>
        public void CropBackgroundImageUsingDeviceEdges()
        {
            if (BackgroundInformation.BackgroundImage == null)
                return;

            SKRect newRect = BackgroundInformation.BackgroundImageRectPosition;
            // Pixels per canvas unit, taken from the width only; the same factor is applied to the
            // vertical crop.
            var imageScale = BackgroundInformation.BackgroundImage.Width / newRect.Width;

            float left = newRect.Left - _localClipRect.Left;
            float top = newRect.Top - _localClipRect.Top;
            float right = newRect.Right - _localClipRect.Right;
            float bottom = newRect.Bottom - _localClipRect.Bottom;

            if (left < 0)
                left *= -1;
            else
                left = 0;

            if (top < 0)
                top *= -1;
            else
                top = 0;

            if (right < 0)
                right = 0;
            else
                right *= -1;

            if (bottom < 0)
                bottom = 0;
            else
                bottom *= -1;

            // The values are measured from the rect's left and top, so they are the crop's right
            // and bottom offsets, used directly as the right and bottom of the SKRectI.
            float subsetWidth = right + newRect.Width;
            float subsetHeight = bottom + newRect.Height;

            SKRectI cropRect = new SKRectI((int)(left * imageScale), (int)(top * imageScale), (int)(subsetWidth * imageScale), (int)(subsetHeight * imageScale));

            // The rect is moved by the same offsets so the cropped pixels stay where they were
            // drawn on the canvas.
            BackgroundInformation.BackgroundImageRectPosition = new SKRect(left + BackgroundInformation.BackgroundImageRectPosition.Left, top + BackgroundInformation.BackgroundImageRectPosition.Top, subsetWidth + BackgroundInformation.BackgroundImageRectPosition.Left, subsetHeight + BackgroundInformation.BackgroundImageRectPosition.Top);
            BackgroundInformation.BackgroundImage = BackgroundInformation.BackgroundImage.Subset(cropRect);
        }


    }
}
