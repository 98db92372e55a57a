/*
 * Draws measurement layers on a SkiaSharp canvas and tracks what the user has selected in them,
 * leaving the drawing itself to subclasses through DoRender and a set of hit-test hooks.
 * OnDrawingDataChanged rebuilds the layer list from an event, SetWarnings fills the warning state,
 * and OnDrawingTapped or the Increment methods change the selected point, edge, path and layer.
 * Render stores the scale, the angle, the canvas matrices and an inset clip region, then calls
 * DoRender. The node, text, triangle and module helpers read those per-frame fields, so outside a
 * render they use the previous frame's values. Every entry point that touches layers or warnings
 * takes the static PointsLock.
 */
using SkiaSharp;
using BravaFen;
using SolsaVel.Core.Services;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using System.Collections.Generic;
using SolsaVel.Core.Services.Models.Coach;
using SkiaScene;
using MvvmCross;
using System;
using System.Linq;
using SolsaVel.Core.ViewModels.Measurement;
using System.Numerics;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Extensions;

namespace SolsaVel.Core.SkiaLib
{
    /// <summary>
    /// Subclasses must implement DoRender and may switch on the selection flags and override the
    /// hit-test hooks to make points, edges, paths or layers selectable.
    /// </summary>
    public abstract class BaseSkia2DRenderer : ISKSceneRenderer, IDisposable
    {
        /// <summary>
        /// Set once by Dispose; Render and OnDrawingDataChanged return early once it is true.
        /// </summary>
        private bool _isDisposed = false;
        /// <summary>
        /// Cached here by the first read of ExportBitmapHandler.
        /// </summary>
        private IExportBitmapHandler _exportBitmapHandler = null;

        public bool IsExporting { get; set; } = false;
        public bool ClearOnRender { get; set; } = true;
        public bool BlockEdgeSelection { get; set; } = false;
        public bool BlockAllSelection { get; set; } = false;
        /// <summary>
        /// Set alongside SelectedEdge when a tap hits an edge in the already selected layer.
        /// </summary>
        public BravodexEdge SelectedBravodexEdge { get; set; }
        public EditMode CurrentEditMode { get; set; } = EditMode.None;

        /// <summary>
        /// The index fields below use -1 to mean nothing is selected; SelectedLayer starts at 0,
        /// the layer built from the measurement itself.
        /// </summary>
        public int EditStartPoint { get; set; } = -1;
        public int EditStartLayer { get; set; } = -1;
        public int SelectedPoint { get; set; } = -1;
        public int SelectedEdge { get; set; } = -1;
        public int SelectedPath { get; set; } = -1;
        public int SelectedLayer { get; set; }
        public string FileName { get; set; }
        protected SkiaTheme Theme { get; set; }
        /// <summary>
        /// Replaced as a whole by SetWarnings and set to null by Dispose, so readers must allow for
        /// null.
        /// </summary>
        protected List<IFeedbackItem> Warnings { get; set; } = new List<IFeedbackItem>();
        /// <summary>
        /// Index 0 holds the measurement itself and index i+1 holds its sub-layer i;
        /// OnDrawingDataChanged rebuilds the list and Dispose sets it to null.
        /// </summary>
        protected List<SkiaLayerData> Layers { get; private set; } = new List<SkiaLayerData>();


        /// <summary>
        /// Resolved from the MvvmCross IoC container on first access and then reused.
        /// </summary>
        protected IExportBitmapHandler ExportBitmapHandler => _exportBitmapHandler ?? (_exportBitmapHandler = Mvx.IoCProvider.Resolve<IExportBitmapHandler>());

        /// <summary>
        /// Taken from canvas.TotalMatrix at the start of each Render and used to map local points
        /// to device pixels.
        /// </summary>
        protected SKMatrix CanvasMatrix { get; private set; }
        /// <summary>
        /// Keeps its previous value when the current canvas matrix cannot be inverted.
        /// </summary>
        protected SKMatrix InverseMatrix { get; private set; }

        /// <summary>
        /// Orbit and Elevation are copied from each SkiaDrawingEventArgs, including rotation-only
        /// changes.
        /// </summary>
        protected double Orbit { get; private set; }
        protected double Elevation { get; private set; }

        /// <summary>
        /// Render stores the scale and angle here; the text helpers divide sizes by the scale so
        /// labels keep a fixed size on screen.
        /// </summary>
        protected float _currentScale = 1;
        protected float _currentAngle = 1;

        protected SKRect _textBounds;

        /// <summary>
        /// Device-space endpoints of the last edge labelled by RenderTextOnEdge or
        /// RenderTextOnEdgeFixedSide, used to tell which way the edge runs on screen.
        /// </summary>
        protected SKPoint _projectedPointOne;
        protected SKPoint _projectedPointTwo;
        /// <summary>
        /// A label fits when its squared diagonal is at most this fraction of the squared line
        /// length; for a 100-unit line that limit is 7500, so the diagonal can reach about 86.6
        /// units.
        /// </summary>
        protected float _dimLineFactor = 0.75f;

        /// <summary>
        /// Scratch point reused by the text helpers to avoid allocating one per label.
        /// </summary>
        protected SKPoint _point = new SKPoint();

        /// <summary>
        /// Reused by RenderTextOnPath to measure each path's length.
        /// </summary>
        protected SKPathMeasure _pathMeasure = new SKPathMeasure();

        /// <summary>
        /// _deviceClipRect is the canvas device clip inset by Render; the four corner points below
        /// are that inset rectangle mapped back into local coordinates.
        /// </summary>
        protected SKRect _localClipRect, _deviceClipRect;
        private SKPoint _topLeftClipPoint, _topRightClipPoint, _botLeftClipPoint, _botRightClipPoint;

        private SKImageInfo _imageInfo;

        /// <summary>
        /// Setting this triggers Invalidate only when the previous value was empty, so the first
        /// real size redraws and later size changes do not.
        /// </summary>
        public SKImageInfo ImageInfo
        {
            get => _imageInfo;
            set
            {
                var original_image_isempty = _imageInfo.IsEmpty;
                _imageInfo = value;
                if (original_image_isempty)
                    Invalidate();
            }
        }

        /// <summary>
        /// When set, Render passes this to Theme.Scale in place of the per-frame scale, so paint
        /// sizes stop following zoom.
        /// </summary>
        public float? OriginalScale { get; set; } = null;

        /// <summary>
        /// Read from the first layer's result, which is the measurement layer, and null when there
        /// are no layers or no result.
        /// </summary>
        protected BravaFen.ProjectionModeEnum? ProjectionMode => Layers?.FirstOrDefault()?.Result?.ProjectionMode;

        /// <summary>
        /// The four selection flags are all off here; subclasses override them to enable each kind
        /// of hit test in OnDrawingTapped.
        /// </summary>
        protected virtual Boolean PointSelectionEnabled => false;

        protected virtual Boolean EdgeSelectionEnabled => false;

        protected virtual Boolean PathSelectionEnabled => false;

        protected virtual Boolean LayerSelectionEnabled => false;

        /// <summary>
        /// Counts a selected point, edge or path; a selected layer on its own does not count.
        /// </summary>
        protected Boolean HasSelection
        {
            get
            {
                return (SelectedPoint >= 0 || SelectedEdge >= 0) || (SelectedPath >= 0);
            }
        }

        /// <summary>
        /// Dims other layers only while some kind of selection is possible, the theme asks for it,
        /// and nothing is selected yet.
        /// </summary>
        protected Boolean DimUnselectedLayers => (PointSelectionEnabled || EdgeSelectionEnabled || PathSelectionEnabled)
                                                && Theme.DimUnselectedLayers && !HasSelection;

        /// <summary>
        /// SKColor.Empty means no override, so Render falls back to the theme's background or a
        /// default clear.
        /// </summary>
        protected SKColor _backgroundColour = SKColor.Empty;

        public SKColor BackgroundColour
        {
            get => _backgroundColour;
            set => _backgroundColour = value;
        }

        protected IFeedbackItem SelectedConsolidatedWarning { get; set; }
        public bool ShouldShowWarnings { get; set; } = false;
        protected bool AnyErrors { get; set; } = false;
        protected bool AnyWarnings { get; set; } = false;
        public bool ShowEdgeSideLabels { get; set; } = false;
        public bool IsDrawingVisible { get; set; }
        public bool AllLayersHidden { get; set; } = false;
        public bool MeasurementInProgress { get; set; } = false;
        public Boolean NewLayerMode { get; set; } = false;

        /// <summary>
        /// Static, so all renderer instances share one lock and never render or update concurrently
        /// with each other.
        /// </summary>
        protected static object PointsLock = new object();

        /// <summary>
        /// Both constructors call PrepareDensityScale on the theme before any render uses it.
        /// </summary>
        protected BaseSkia2DRenderer()
        {
            Theme = new AppSkiaTheme();
            Theme.PrepareDensityScale();
        }

        protected BaseSkia2DRenderer(SkiaTheme theme)
        {
            Theme = theme;
            Theme.PrepareDensityScale();
        }

        /// <summary>
        /// The finalizer goes through Dispose, which takes PointsLock and disposes the theme and
        /// every layer.
        /// </summary>
        ~BaseSkia2DRenderer()
        {
            Dispose();
        }

        /// <summary>
        /// The flag is checked outside the lock and set inside it; after this, Layers and Warnings
        /// are null and Theme is null.
        /// </summary>
        public virtual void Dispose()
        {
            if (_isDisposed)
                return;
            lock(PointsLock)
            {
                Theme?.Dispose();
                Theme = null;
                foreach(var existing_layer in Layers)
                    existing_layer.Dispose();
                Layers.Clear();
                Layers = null;
                Warnings?.Clear();
                Warnings = null;
                SelectedConsolidatedWarning = null;
                _isDisposed = true;
            }
        }

        private SKPath _trianglePath = new SKPath();
        private double _rootThree = Math.Sqrt(3);

        /// <summary>
        /// Both theme callbacks use a null-conditional call because Dispose sets Theme to null, and
        /// then redraw through Invalidate.
        /// </summary>
        public void OnDarkModeChanged()
        {
            Theme?.OnDarkModeChanged();
            Invalidate();
        }

        public void OnFontSizesChanged()
        {
            Theme?.OnFontSizesChanged();
            Invalidate();
        }

        /// <summary>
        /// Rebuilds Layers from the event and then lets the subclass react, unless only the 3D
        /// rotation changed.
        /// </summary>
        public virtual void OnDrawingDataChanged(SkiaDrawingEventArgs e)
        {
            if (_isDisposed || e == null)
                return;
 
            lock (PointsLock)
            {
                // Checked again inside the lock because Dispose may have run while this call
                // waited for it.
                if (_isDisposed)
                    return;

                Orbit = e.Orbit;
                Elevation = e.Elevation;
                FileName = e.FileName;

                // Old layers are disposed before being dropped, since each SkiaLayerData owns
                // disposable resources.
                foreach(var existing_layer in Layers)
                    existing_layer.Dispose();
                Layers.Clear();

                // The measurement is added as layer 0 even when it is null.
                Layers.Add(new SkiaLayerData(0, e.Measurement));


                if (e.Measurement?.Layers != null)
                {
                    // A measurement with two sub-layers gives three entries, with the sub-layers
                    // at indices 1 and 2.
                    for (int i = 0; i < e.Measurement?.Layers?.Count; i++)
                    {
                        Layers.Add(new SkiaLayerData(i + 1, e.Measurement.Layers[i]));
                    }
                }

                // In new-layer mode the last layer becomes selected; with two sub-layers that is
                // index 2.
                if (NewLayerMode)
                    SelectedLayer = Layers.Count - 1;

                // Rotation-only changes still update Orbit and Elevation but skip the subclass
                // rebuild.
                if (!e.Is3DRotationChange)
                    DoDrawingDataChanged();
            }

        }
        /// <summary>
        /// Measures the edge's length under the current projection mode and formats it with the
        /// side number.
        /// </summary>
        protected string GetSideText(BravodexEdge edge, int sideNum, Boolean includeLabel = true, bool labelOnly = false)
        {
            return SkiaLibUtils.GetLengthText(edge.Distance(ProjectionMode), labelOnly, includeLabel, sideNum);
        }

        /// <summary>
        /// The length of a path is the sum of its edges' projected lengths; an empty path formats
        /// as zero.
        /// </summary>
        protected string GetSideText(List<BravodexEdge> path, int sideNum, Boolean includeLabel = true, bool labelOnly = false)
        {
            double distance = 0;
            for (int i = 0; i < path.Count; i++)
                distance += path[i].Distance(ProjectionMode);
            return SkiaLibUtils.GetLengthText(distance, labelOnly, includeLabel, sideNum);
        }

        /// <summary>
        /// Replaces the warning list under the lock and recomputes the two summary flags.
        /// </summary>
        public void SetWarnings(List<IFeedbackItem> warnings, IFeedbackItem current)
        {
            lock(PointsLock)
            {
                Warnings?.Clear();
                if (warnings?.Count > 0)
                    Warnings?.AddRange(warnings);

                SelectedConsolidatedWarning = current;

                // Summary feedback items are left out of both flags, so a list holding only
                // summaries sets neither flag.
                AnyErrors = Warnings?.Any(x => x.FeedbackLevel == FeedbackLevel.Error && x.FeedbackType != FeedbackType.Summary) ?? false;
                AnyWarnings = Warnings?.Any(x => x.FeedbackLevel == FeedbackLevel.Warning && x.FeedbackType != FeedbackType.Summary) ?? false;
            }
        }

        /// <summary>
        /// Runs DoDrawingDataChanged directly, without taking PointsLock.
        /// </summary>
        public void Invalidate()
        {
            DoDrawingDataChanged();
        }

        /// <summary>
        /// In None, CrossSection and Fullscreen modes any layer can show; in the other modes only
        /// the selected layer can. In every mode the layer's own IsVisible must also be true, and
        /// the index must be within range.
        /// </summary>
        protected Boolean LayerIsVisible(int index)
        {
            return ((CurrentEditMode == EditMode.None ||
                CurrentEditMode == EditMode.CrossSection ||
                CurrentEditMode == EditMode.Fullscreen ||
                SelectedLayer == index) &&
                Layers[index].IsVisible);
        }


        /// <summary>
        /// Subclass hook for rebuilding cached geometry after data or theme changes; empty here.
        /// </summary>
        protected virtual void DoDrawingDataChanged()
        {

        }

        /// <summary>
        /// Hit-tests in priority order points, then edges, then paths, stopping at the first kind
        /// that finds something. The whole selection is cleared first, so a tap on empty space
        /// deselects everything.
        /// </summary>
        public virtual void OnDrawingTapped(SKPoint canvasPoint)
        {
            lock(PointsLock)
            {
                var previousSelectedPoint = SelectedPoint;

                SelectedPoint = -1;
                SelectedEdge = -1;
                SelectedPath = -1;
                // A hit must lie within twice the selected-node radius of the tap.
                var check = Theme.NodeSelectedRadius * 2;
                var distance = (double)check;

                if (PointSelectionEnabled && !BlockAllSelection)
                {
                    // A candidate is added only when it is closer than every earlier one, so
                    // entries run from the farthest hit to the nearest.
                    List<(int index, int layer)> selectedPoints = new List<(int index, int layer)>();
                    for (int i = 0; i < Layers.Count; i++)
                    {
                        if (!LayerIsVisible(i))
                            continue;

                        // When layers cannot be selected, layers reporting InProgress false are
                        // skipped, leaving only the in-progress layer tappable.
                        if (!LayerSelectionEnabled && GetLayer(i)?.InProgress == false)
                            continue;

                        var layer = Layers[i];
                        if (layer?.Points?.Count > 0)
                        {
                            for (int j = 0; j < layer.Points.Count; j++)
                            {
                                // While an edit start point is set in Paths or Start mode, wall
                                // points cannot be picked.
                                if (layer.Points[j].IsWallPoint() && EditStartPoint >= 0 && (CurrentEditMode == EditMode.Paths || CurrentEditMode == EditMode.Start))
                                    continue;

                                // Only points that pass IsIgnoreOrDefaultOrWallPoint are
                                // candidates.
                                if (!layer.Points[j].IsIgnoreOrDefaultOrWallPoint())
                                    continue;

                                // The Y value is negated to match how RenderNode places points on
                                // the canvas.
                                var transPoint = new SKPoint((float)layer.Points[j].ProjXYZ_Display[0], -(float)layer.Points[j].ProjXYZ_Display[1]);

                                var newDistance = SkiaLibUtils.Distance(canvasPoint.X, canvasPoint.Y, transPoint.X, transPoint.Y);

                                if (newDistance < distance)
                                {
                                    selectedPoints.Add((j, i));
                                    distance = newDistance;
                                }
                            }
                        }
                    }

                    // Repeated taps cycle through overlapping points. With hits
                    // [(4,1),(7,1),(2,1)] and point 7 of layer 1 selected before, the lookup gives
                    // 1, plus 1 is 2, so (2,1) is picked; if the successor index is out of range
                    // the first entry is used.
                    if (selectedPoints.Count > 0)
                    {
                        var foundPoint = selectedPoints[0];

                        var index = selectedPoints.IndexOf((x) => x.layer == SelectedLayer && x.index == previousSelectedPoint) + 1;

                        if (index < selectedPoints.Count)
                            foundPoint = selectedPoints[index];

                        SelectedPoint = foundPoint.index;
                        SelectedLayer = foundPoint.layer;

                        return;
                    }
                }


                // Edge taps are skipped when edges are blocked separately or all selection is
                // blocked.
                if (EdgeSelectionEnabled && !BlockEdgeSelection && !BlockAllSelection)
                {
                    var selectedEdge = GetSelectedEdge(canvasPoint);
                    if (selectedEdge >= 0)
                    {
                        var selectedAlternateEdgeLayer = GetSelectedEdgeLayer(selectedEdge);

                        // A tap on an edge in another layer only switches to that layer; a second
                        // tap on it, now in the selected layer, selects the edge.
                        if (SelectedLayer != selectedAlternateEdgeLayer)
                        {
                            SelectedLayer = selectedAlternateEdgeLayer;
                        }
                        else
                        {
                            SelectedEdge = selectedEdge;
                            SelectedBravodexEdge = GetSelectedBravodexEdge(selectedEdge);
                        }

                        return;
                    }
                }


                // Paths are tried last, only when no point or edge was hit.
                if (PathSelectionEnabled && !BlockAllSelection)
                {
                    var selectedPath = GetSelectedPath(canvasPoint);
                    if (selectedPath >= 0)
                    {
                        SelectedPath = selectedPath;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null rather than throwing for an out-of-range index.
        /// </summary>
        protected virtual SkiaLayerData GetLayer(int layer)
        {
            if (layer >= 0 && layer < Layers.Count)
                return Layers[layer];
            return null;
        }

        protected virtual SkiaLayerData GetSelectedLayer() => GetLayer(SelectedLayer);

        /// <summary>
        /// Returns null unless both the layer and point indices are within range.
        /// </summary>
        protected virtual BravaFen.BravodexPoint GetSelectedPoint()
        {
            if (SelectedLayer >= 0 && SelectedLayer < Layers.Count &&
                SelectedPoint >= 0 && SelectedPoint < Layers[SelectedLayer]?.Points?.Count)
                return Layers[SelectedLayer].Points[SelectedPoint];
            return null;
        }

        /// <summary>
        /// A tagged point shows its user tag as the title; otherwise a localised title for the kind
        /// of selection is used, or an empty string when nothing is selected.
        /// </summary>
        public virtual string GetSelectedTitle()
        {
            if (SelectedPoint >= 0)
            {
                var point = GetSelectedPoint();
                var tag = point?.UserTag;

                if (tag == null)
                {
                    return Localisation.Measurement_Selected_Point_Title;
                }
                else
                {
                    return tag;
                }
            }
            else if (SelectedEdge >= 0)
                return Localisation.Measurement_Selected_Edge_Title;
            else if (SelectedPath >= 0)
                return Localisation.Measurement_Selected_Path_Title;
            return string.Empty;
        }

        /// <summary>
        /// Returns four entries, X, Y, Z and angle, with the angle entry null when the point has no
        /// angle; returns null when no point is selected.
        /// </summary>
        public virtual string[] GetSelectedData()
        {
            var point = GetSelectedPoint();
            if (point != null)
            {
                return new string[]
                {
                    String.Format(Localisation.Measurement_Selected_Point_X_Format, SkiaLibUtils.GetLengthText(point.XYZ[0], false, false, 0)),
                    String.Format(Localisation.Measurement_Selected_Point_Y_Format, SkiaLibUtils.GetLengthText(point.XYZ[1], false, false, 0)),
                    String.Format(Localisation.Measurement_Selected_Point_Z_Format, SkiaLibUtils.GetLengthText(point.XYZ[2], false, false, 0)),
                    point.Angle.HasValue ? String.Format(Localisation.Measurement_Selected_Point_Angle_Format, SkiaLibUtils.GetAngleText(point.Angle.Value)) : null,
                };
            }
            return null;
        }


        /// <summary>
        /// Default hooks report no edge or path under the tap, layer 0 for any edge, and no edge
        /// object.
        /// </summary>
        protected virtual Int32 GetSelectedEdge(SKPoint canvasPoint) => -1;
        protected virtual Int32 GetSelectedEdgeLayer(Int32 edge) => 0;
        protected virtual BravodexEdge GetSelectedBravodexEdge(Int32 edge) => null;
        protected virtual Int32 GetSelectedPath(SKPoint canvasPoint) => -1;

        /// <summary>
        /// The path and edge stepping hooks do nothing here.
        /// </summary>
        public virtual void IncrementSelectedPath(bool forward)
        {
        }

        public virtual void IncrementSelectedEdge(bool forward)
        {
        }

        /// <summary>
        /// Finds the next point across all layers (including hidden ones) sorted by their timestamp
        /// </summary>
        /// <param name="forward">To scroll forward or backwards in time</param>
        public virtual void IncrementSelectedPoint(bool forward)
        {
            // Steps through points by timestamp, starting within the selected layer and then
            // moving to other layers. Returns without change when no point is selected.
            if (SelectedLayer < 0 || SelectedLayer >= Layers?.Count)
                return;

            var point = GetSelectedPoint();
            if (point == null)
                return;

            // Forward picks the smallest timestamp above this one; with this at 10 and candidates
            // 5, 12 and 15, it picks 12.
            var oldTimeStamp = (double)point.Timestamp;
            var pointIndex = -1;

            // first search this current layer
            var timeStamp = forward ? double.MaxValue : double.MinValue;
            var layer = Layers[SelectedLayer];
            var points = layer?.Points;

            if (points == null)
                return;

            // This first pass skips wall points while an edit start point is set, except in
            // CrossSection mode.
            for (int j = 0; j < points.Count; j++)
            {
                var p = points[j];

                // filter out wall points
                if (p.IsWallPoint() && EditStartPoint >= 0 && CurrentEditMode != EditMode.CrossSection)
                    continue;

                if (!p.IsIgnoreOrDefaultOrWallPoint())
                    continue;

                if (forward && p.Timestamp < timeStamp && p.Timestamp > oldTimeStamp)
                {
                    timeStamp = p.Timestamp;
                    pointIndex = j;
                }
                else if (!forward && p.Timestamp > timeStamp && p.Timestamp < oldTimeStamp)
                {
                    timeStamp = p.Timestamp;
                    pointIndex = j;
                }
            }

            //if there are no points left in this layer in this direction, look through the next layers
            if (pointIndex == -1)
            {
                // Steps one layer in the chosen direction and wraps around the ends of the list
                // until a visible layer is found.
                var nextLayer = SelectedLayer;
                var direction = forward ? 1 : -1;
                nextLayer += direction;

                while (nextLayer != SelectedLayer)
                {
                    //loop back round the layers if we are at the start/end
                    if (nextLayer < 0)
                    {
                        // Going back from layer 0 wraps to the last layer.
                        if (Layers?.Count > 0)
                            nextLayer = Layers.Count - 1;
                        else
                            nextLayer = 0;
                    }

                    else if (nextLayer >= Layers?.Count)
                    {
                        // Going past the last layer wraps to layer 0.
                        nextLayer = 0;
                    }

                    //if that hasnt worked, the current layer is the only one to check, so break
                    if (nextLayer == SelectedLayer)
                    {
                        // Coming back to the selected layer means no other layer qualified.
                        break;
                    }

                    // Set before the visibility check, so after a wrap this may hold a layer that
                    // was rejected; the check below resets it.
                    layer = Layers[nextLayer];

                    //dont want to check points on hidden layers
                    if (LayerIsVisible(nextLayer))
                    {
                        // The scan stops at the first layer LayerIsVisible accepts.
                        break;
                    }

                    nextLayer += direction;
                }


                // When the scan returned to the selected layer, that layer is searched again
                // without the timestamp bound, so the selection wraps to its earliest or latest
                // point.
                if (nextLayer == SelectedLayer)
                //if we eventually reach the current layer, no need to search again
                layer = Layers[SelectedLayer];


                if (layer != null)
                {
                    //if we found a valid nextLayer, search it
                    timeStamp = forward ? double.MaxValue : double.MinValue;

                    // In the new layer, forward takes the earliest timestamp and backward the
                    // latest. With timestamps 30, 20 and 25, forward picks 20.
                    for (int j = 0; j < layer.Points.Count; j++)
                    {
                        var p = layer.Points[j];

                        // Unlike the first pass, wall points are skipped here whenever an edit
                        // start point is set, whatever the mode.
                        if (p.IsWallPoint() && EditStartPoint >= 0)
                            continue;

                        if (!p.IsIgnoreOrDefaultOrWallPoint())
                            continue;

                        if (forward && p.Timestamp < timeStamp)
                        {
                            timeStamp = p.Timestamp;
                            pointIndex = j;
                            // SelectedLayer changes only once a qualifying point is found in the
                            // new layer.
                            SelectedLayer = nextLayer;
                        }
                        else if (!forward && p.Timestamp > timeStamp)
                        {
                            timeStamp = p.Timestamp;
                            pointIndex = j;
                            SelectedLayer = nextLayer;
                        }
                    }
                }
            }



            // When neither pass finds a point, this clears the point selection to -1.
            SelectedPoint = pointIndex;
        }


        /// <summary>
        /// Subclasses return the point a warning refers to; the base has none.
        /// </summary>
        public virtual BravaFen.BravodexPoint GetWarningPointReference() => null;


        /// <summary>
        /// The inverse is updated only when TryInvert succeeds.
        /// </summary>
        protected virtual void SetCanvasMatrices(SKMatrix totalCanvasMatrix)
        {
            CanvasMatrix = totalCanvasMatrix;
            SKMatrix temp;
            if (CanvasMatrix.TryInvert(out temp))
                InverseMatrix = temp;
        }

        /// <summary>
        /// Runs the per-frame setup under the lock, then calls DoRender and the clip overlay.
        /// Exceptions are logged and swallowed, so a failed frame leaves the canvas partly drawn.
        /// </summary>
        public virtual void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            if (_isDisposed)
                return;

            try
            {
                lock (PointsLock)
                {
                    // Reset each frame; RenderNode sets it once any node lands inside the inset
                    // clip region.
                    IsDrawingVisible = false;

                    _currentScale = scale;
                    _currentAngle = angleInRadians;

                    SetCanvasMatrices(canvas.TotalMatrix);

                    if (ClearOnRender)
                    {
                        // An explicit BackgroundColour wins, then the theme's colour, then a plain
                        // clear.
                        if (BackgroundColour != SKColor.Empty)
                            canvas.Clear(BackgroundColour);
                        else if (Theme.BackgroundColor.HasValue)
                            canvas.Clear(Theme.BackgroundColor.Value);
                        else
                            canvas.Clear();
                    }


                    _localClipRect = canvas.LocalClipBounds;
                    _deviceClipRect = (SKRect)canvas.DeviceClipBounds;

                    // The visibility region is the device clip inset by one twentieth of its width
                    // at the left and right and one eighth of its height at the top and bottom. A
                    // 1000×800 clip becomes 50..950 by 100..700.
                    var deviceClipSizeX = _deviceClipRect.Width / 20f;
                    var deviceClipSizeY = _deviceClipRect.Height / 8f;

                    _deviceClipRect.Left += deviceClipSizeX;
                    _deviceClipRect.Top += deviceClipSizeY;
                    _deviceClipRect.Right -= deviceClipSizeX;
                    _deviceClipRect.Bottom -= deviceClipSizeY;

                    // Mapping the device corners back through the inverse gives the region in
                    // local coordinates, which is a rotated quadrilateral when the canvas is
                    // rotated.
                    _topLeftClipPoint = InverseMatrix.MapPoint(_deviceClipRect.Left, _deviceClipRect.Top);
                    _topRightClipPoint = InverseMatrix.MapPoint(_deviceClipRect.Right, _deviceClipRect.Top);
                    _botRightClipPoint = InverseMatrix.MapPoint(_deviceClipRect.Right, _deviceClipRect.Bottom);
                    _botLeftClipPoint = InverseMatrix.MapPoint(_deviceClipRect.Left, _deviceClipRect.Bottom);

                    // Scaling the theme before DoRender keeps stroke widths and radii constant on
                    // screen.
                    Theme.Scale((OriginalScale ?? scale));
                    Theme.AlphaForSelectedUI(HasSelection);
                    DoRender(canvas, angleInRadians, center, scale);

                    RenderClipRegion(canvas);

                    // A drawing with no visible layers counts as visible, so hiding every layer
                    // does not report it as off screen.
                    IsDrawingVisible |= Layers?.Count(x => x.IsVisible) == 0;
                    // Needs at least one layer, so an empty layer list does not count as all
                    // hidden.
                    AllLayersHidden = Layers?.Count() > 0 && Layers?.Count(x => x.IsVisible) == 0;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Singleton.Warn(GetType().Name, $"Failed to render measurement. Error: {e.Message}");
                Logging.Logger.Singleton.LogSilentException(e);
            }

        }
        /// <summary>
        /// A developer setting draws the inset clip quadrilateral, with each side in its own colour
        /// and both diagonals in black.
        /// </summary>
        private void RenderClipRegion(SKCanvas canvas)
        {
            if (Settings.DeveloperSettings.ShowClipRegion)
            {
                using (var testPaint_top = new SKPaint() { Style = SKPaintStyle.Stroke, Color = SKColors.Red, StrokeWidth = Theme.LinePaint.StrokeWidth * 2 })
                using (var testPaint_right = new SKPaint() { Style = SKPaintStyle.Stroke, Color = SKColors.Green, StrokeWidth = Theme.LinePaint.StrokeWidth * 2 })
                using (var testPaint_bottom = new SKPaint() { Style = SKPaintStyle.Stroke, Color = SKColors.Blue, StrokeWidth = Theme.LinePaint.StrokeWidth * 2 })
                using (var testPaint_left = new SKPaint() { Style = SKPaintStyle.Stroke, Color = SKColors.White, StrokeWidth = Theme.LinePaint.StrokeWidth * 2 })
                using (var testPaint_diagonal = new SKPaint() { Style = SKPaintStyle.Stroke, Color = SKColors.Black, StrokeWidth = Theme.LinePaint.StrokeWidth * 2 })
                {
                    canvas.DrawLine(_topLeftClipPoint, _topRightClipPoint, testPaint_top);
                    canvas.DrawLine(_topRightClipPoint, _botRightClipPoint, testPaint_right);
                    canvas.DrawLine(_botRightClipPoint, _botLeftClipPoint, testPaint_bottom);
                    canvas.DrawLine(_botLeftClipPoint, _topLeftClipPoint, testPaint_left);

                    canvas.DrawLine(_topLeftClipPoint, _botRightClipPoint, testPaint_diagonal);
                    canvas.DrawLine(_topRightClipPoint, _botLeftClipPoint, testPaint_diagonal);
                }
            }
        }

        /// <summary>
        /// Draws every point of every layer, hidden layers included; RenderNode decides what to
        /// skip.
        /// </summary>
        protected virtual void RenderNodes(SKCanvas canvas)
        {
            foreach (var layer in Layers)
                for (int i = 0; i < layer?.Points?.Count; i++)
                    RenderNode(layer, layer?.Points?[i], canvas);
        }

        /// <summary>
        /// Recolours items on the part of the path being altered. This applies only in Start mode
        /// when both an edit start point and a selected point are set.
        /// </summary>
        protected void ApplyAlterPathColour(ref SKColor lineColor, BravaFen.BravodexPoint point, bool inclusive = false)
        {
            if (!(CurrentEditMode == EditMode.Start && EditStartPoint != -1 && SelectedPoint != -1))
                return;

            if (point == null)
                return;

            // With the start at 3 and the selected point at 7, inclusive mode recolours indices 3
            // to 7 and exclusive mode 4 to 7; the upper end is always included.
            var min = Math.Min(EditStartPoint, SelectedPoint);
            var max = Math.Max(EditStartPoint, SelectedPoint);

            // Positions are looked up in the selected layer's list, so points from other layers
            // give an index below zero and are left alone.
            var layer = Layers[SelectedLayer];
            var index = layer?.Points?.IndexOf(point);
            if (index != null && index >= 0 && index < layer?.Points?.Count && (index >= min && inclusive || (index > min && !inclusive))
                && index <= max)
            {
                lineColor = Theme.AlterPathColor;
            }
        }

        /// <summary>
        /// Picks a colour by applying rules in order, each overriding the last: primary, tagged,
        /// finish point, ignore point, warning, dimming, selection fading, new-layer fading, then
        /// the edit start point and the altered path. It then draws the marker and records whether
        /// the point is on screen.
        /// </summary>
        protected virtual void RenderNode(SkiaLayerData layer, BravodexPoint point, SKCanvas canvas)
        {
            // Returns for points that fail IsIgnoreOrDefaultPoint, so only ignore and default
            // points are drawn here.
            if (point != null && !point.IsIgnoreOrDefaultPoint())
                return;

            SKColor markColor = Theme.PrimaryColor;

            if (point.UserTag != null)
                markColor = Theme.LabelColor;

            if (point.ID == layer?.Result?.FinishPoint?.ID)
                markColor = Theme.LastPointColor;

            if (point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint)
                markColor = Theme.IgnoreColor;


            // Warning colours need the setting, warnings on the point, the theme's highlight flag
            // and ShouldShowWarnings all at once.
            if (Settings.MeasurementModeOptionSettings.ShowWarnings && point.HasWarnings && Theme.HighlightWarnings && ShouldShowWarnings)
            {
                var hasWarning = SkiaLibUtils.DoesWarningApplyToPoint(point, SelectedConsolidatedWarning, Warnings);
                var level = SkiaLibUtils.HighestWarningLevelForPoint(point, Warnings);
                var disabledWarning = SelectedConsolidatedWarning?.FeedbackType == FeedbackType.Summary;

                markColor = Theme.WarningColor;

                // A warning is faded unless its level is Confirmation, the selected warning is a
                // summary, or it applies to the selected warning.
                if (level != FeedbackLevel.Confirmation && !disabledWarning && !hasWarning)
                    markColor = markColor.AlphaColorForSelectedUI(true);

                if (point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint && !hasWarning)
                    markColor = Theme.IgnoreColor;
            }

            // Points in other layers are faded while DimUnselectedLayers holds.
            if (SelectedLayer != layer.LayerIndex && DimUnselectedLayers)
                markColor = markColor.AlphaColorForOtherLayerSelectedUI(true);


            if (HasSelection)
                markColor = markColor.AlphaColorForSelectedUI(true);

            if (NewLayerMode)
                markColor = markColor.AlphaColorForInProgressLayer(layer.InProgress);


            // True for the point at EditStartPoint in this layer, matched by ID.
            var alterPathInd = EditStartPoint >= 0
                && EditStartPoint < layer?.Points?.Count
                && point.ID == layer?.Points[EditStartPoint].ID;

            if (alterPathInd)
                markColor = Theme.AlterPathColor;

            ApplyAlterPathColour(ref markColor, point, true);

            // PointPaint is shared theme state, so its colour is saved here and restored at the
            // end of the method.
            var originalColor = Theme.PointPaint.Color;
            Theme.PointPaint.Color = markColor;

            var x = (float)point.ProjXYZ_Display[0];
            var y = -(float)point.ProjXYZ_Display[1];

            // The start point is drawn as a square, untagged points as circles, and tagged points
            // as the larger filled circle further down.
            if (point.ID == layer?.Result?.StartPoint?.ID)
            {
                canvas.DrawRect(x - Theme.NodeRadius, y - Theme.NodeRadius, Theme.NodeRadius * 2, Theme.NodeRadius * 2, Theme.PointPaint);
            }
            else if (point.UserTag == null)
            {
                canvas.DrawCircle(x, y, Theme.NodeRadius, Theme.PointPaint);
            }

            if (alterPathInd)
                canvas.DrawCircle(x, y, Theme.NodeSelectedRadius, Theme.AlterPathLinePaint);

            // The selected point is redrawn at full opacity with a ring, because HasSelection
            // faded it above.
            if (SelectedLayer == layer?.LayerIndex && SelectedPoint >= 0
                && SelectedPoint < layer?.Points?.Count
                && point.ID == layer?.Points[SelectedPoint].ID)
            {
                Theme.PointPaint.Color = markColor.AlphaColorForSelectedUI(false);
                canvas.DrawCircle(x, y, Theme.NodeRadius, Theme.PointPaint);
                canvas.DrawCircle(x, y, Theme.NodeSelectedRadius, Theme.SelectedLinePaint);
            }

            // Tagged points are drawn as a filled circle sized to sit inside the selection ring.
            if (point.UserTag != null)
                canvas.DrawCircle(x, y, Theme.NodeSelectedRadius - Theme.SelectedLinePaint.StrokeWidth, Theme.PointPaint);



            // Only the first on-screen node needs testing; later ones keep the flag true.
            if (!IsDrawingVisible)
                IsDrawingVisible = FastPointInsideLocalClipRegion(x, y);

            Theme.PointPaint.Color = originalColor;
        }
        /// <summary>
        /// SKPoints here are treated like display coordinates and have their Y negated by the main
        /// overload.
        /// </summary>
        protected bool RenderTextOnEdge(string text, SKPoint point_one, SKPoint point_two, SKCanvas canvas, float angleInRadians, SKPaint textPaint = null, bool blockTruncation = false, bool flipSide = false, bool alignToCenter = true, string altText = null, bool allowShortening = false, Boolean offsetText = true, SKPaint backgroundPaint = null) 
            => RenderTextOnEdge(text, point_one.X, point_one.Y, point_two.X, point_two.Y, canvas, angleInRadians, textPaint, blockTruncation, flipSide, alignToCenter, altText, allowShortening, offsetText, backgroundPaint);

        /// <summary>
        /// Takes the projected display coordinates of both points; a null point draws nothing and
        /// returns false.
        /// </summary>
        protected bool RenderTextOnEdge(string text, BravodexPoint point_one, BravodexPoint point_two, SKCanvas canvas, float angleInRadians, SKPaint textPaint = null, bool blockTruncation = false, bool flipSide = false, bool alignToCenter = true, string altText = null, bool allowShortening = false)
        {
            if (point_one == null || point_two == null)
                return false;

            float point_one_x = (float)point_one.ProjXYZ_Display[0];
            float point_one_y = (float)point_one.ProjXYZ_Display[1];
            float point_two_x = (float)point_two.ProjXYZ_Display[0];
            float point_two_y = (float)point_two.ProjXYZ_Display[1];
            return RenderTextOnEdge(text, point_one_x, point_one_y, point_two_x, point_two_y, canvas, angleInRadians, textPaint, blockTruncation, flipSide, alignToCenter, altText, allowShortening);
        }

        /// <summary>
        /// Draws a label along a line in display coordinates and returns whether it fitted. Sizes
        /// are divided by _currentScale so the fit test runs in local units.
        /// </summary>
        protected bool RenderTextOnEdge(string text, double startX, double startY, double endX, double endY, SKCanvas canvas, float angleInRadians, SKPaint textPaint = null, bool blockTruncation = false, bool flipSide = false, bool alignToCenter = true, string altText = null, bool allowShortening = false, Boolean offsetText = true, SKPaint backgroundPaint = null)
        {

            var fullText = text;

            if (!Theme.RenderText || string.IsNullOrEmpty(fullText))
            {
                return false;
            }

            var paint = textPaint ?? Theme.LabelText;

            var deltaY = endY - startY;
            var deltaX = endX - startX;

            var lineLengthSqrd = (deltaX * deltaX) + (deltaY * deltaY);
            var text_height = paint.TextSize / _currentScale;

            float text_width;

            float textSizeSqrd;
            bool textWillFit;

            // Updates the captured text, width and fit flag for a candidate string; forceWillFit
            // makes any string count as fitting.
            void sizeTry(string newText, bool forceWillFit)
            {
                text = newText.Trim();
                text_width = paint.MeasureText(text) / _currentScale;

                textSizeSqrd = (text_width * text_width) + (text_height * text_height);
                textWillFit = textSizeSqrd <= _dimLineFactor * lineLengthSqrd || forceWillFit;
            }

            sizeTry(text, blockTruncation);

            // Shortening first replaces the last character with "..", then drops the character
            // just before the dots until it fits or is five characters long. "12345678" goes
            // through "1234567..", "123456.." and so on down to "123..".
            if (allowShortening)
            {
                if (!textWillFit)
                    sizeTry(text.Remove(text.Length - 1) + "..", blockTruncation);

                while (!textWillFit && text.Length > 5)
                {
                    sizeTry(text.Remove(text.Length - 3, 1), blockTruncation);
                }
            }

            // The alternative text is forced to fit when side labels are hidden.
            if (!textWillFit && altText != null)
                sizeTry(altText, !ShowEdgeSideLabels);

            if (textWillFit)
            {
                // Midpoint of the line, with Y negated into canvas coordinates.
                _point.X = (float)(startX + endX) / 2;
                _point.Y = -(float)(startY + endY) / 2;

                float verticalShift;

                // With an offset, the label sits above the line by the stroke width and the
                // descent; without one, it shifts by the descent only.
                if (offsetText)
                    verticalShift = -(Theme.LinePaint.StrokeWidth * _currentScale) - paint.FontMetrics.Descent;
                else
                    verticalShift = paint.FontMetrics.Descent;

                // Flipping multiplies the shift by -3.5, moving the label to the other side of the
                // line.
                if (flipSide)
                    verticalShift *= -3.5f;

                float angle = (float)Math.Atan2(deltaY, deltaX);
                _projectedPointOne = CanvasMatrix.MapPoint((float)startX, -(float)startY);
                _projectedPointTwo = CanvasMatrix.MapPoint((float)endX, -(float)endY);

                // If the line runs right to left on screen, the text is turned by π so it never
                // reads upside down; for non-centred labels the alignment is switched to match.
                if (_projectedPointOne.X > _projectedPointTwo.X)
                {
                    angle += (float)Math.PI;
                    if (!alignToCenter)
                    {
                        paint.TextAlign = SKTextAlign.Right;
                    }
                }
                else
                {
                    if (!alignToCenter)
                    {
                        paint.TextAlign = SKTextAlign.Left;
                    }
                }

                var projectedWidth = text_width * _currentScale;
                var projectedHeight = text_height * _currentScale;

                // Centred labels sit at the midpoint; others are anchored at the start point.
                var basePoint = alignToCenter ? _point : new SKPoint((float)startX, -(float)startY);

                using (new SKAutoCanvasRestore(canvas))
                {
                    // Scaling by 1/scale about the anchor makes paint sizes screen pixels, and the
                    // rotation is negated because Y is flipped.
                    canvas.Scale(1 / _currentScale, 1 / _currentScale, basePoint.X, basePoint.Y);
                    canvas.RotateRadians(-angle, basePoint.X, basePoint.Y);
                    canvas.Translate(0, verticalShift);

                    if (backgroundPaint != null)
                    {
                        // The background rectangle is padded by the vertical shift around the
                        // label's screen size.
                        var rect = new SKRect(basePoint.X - projectedWidth / 2 - verticalShift,basePoint.Y - projectedHeight / 2 - verticalShift, basePoint.X + projectedWidth / 2 + verticalShift, basePoint.Y + projectedHeight / 2 - verticalShift);
                        canvas.DrawRect(rect, backgroundPaint);
                    }

                    canvas.DrawText(text, basePoint, paint);
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Vector2 coordinates are treated as display coordinates, as in the double overload.
        /// </summary>
        protected bool RenderTextOnEdgeFixedSide(string text, Vector2 point_one, Vector2 point_two, SKCanvas canvas, float angleInRadians, SKPaint textPaint = null, bool blockTruncation = false, string altText = null)
            => RenderTextOnEdgeFixedSide(text, point_one.X, point_one.Y, point_two.X, point_two.Y, canvas, angleInRadians, textPaint, blockTruncation, altText);

        /// <summary>
        /// Like RenderTextOnEdge but without shortening. The label keeps the same visual side of
        /// the line whichever way the line runs on screen.
        /// </summary>
        protected bool RenderTextOnEdgeFixedSide(string text, double startX, double startY, double endX, double endY, SKCanvas canvas, float angleInRadians, SKPaint textPaint = null, bool blockTruncation = false, string altText = null)
        {

            if (!Theme.RenderText || string.IsNullOrEmpty(text))
            {
                return false;
            }

            var paint = textPaint ?? Theme.LabelText;

            var deltaY = endY - startY;
            var deltaX = endX - startX;

            var lineLengthSqrd = (deltaX * deltaX) + (deltaY * deltaY);

            bool textWillFit(string checkText)
            {
                var text_width = paint.MeasureText(checkText) / _currentScale;
                var text_height = paint.TextSize / _currentScale;

                float textSizeSqrd = (text_width * text_width) + (text_height * text_height);
                return textSizeSqrd <= _dimLineFactor * lineLengthSqrd || blockTruncation;
            }

            // Uses the full text if it fits, otherwise the alternative text if that fits,
            // otherwise draws nothing.
            string final_text = null;
            if (textWillFit(text))
                final_text = text;
            else if (!string.IsNullOrEmpty(altText) && textWillFit(altText))
                final_text = altText;

            if (!string.IsNullOrEmpty(final_text))
            {
                _projectedPointOne = CanvasMatrix.MapPoint((float)startX, -(float)startY);
                _projectedPointTwo = CanvasMatrix.MapPoint((float)endX, -(float)endY);

                _point.X = (float)(startX + endX) / 2;
                _point.Y = -(float)(startY + endY) / 2;

                float verticalShift = -(Theme.LinePaint.StrokeWidth * _currentScale) - paint.FontMetrics.Descent;

                float angle = (float)Math.Atan2(deltaY, deltaX);

                // When the line runs right to left on screen, the angle turns by π and the shift
                // changes to the cap height plus twice the stroke width, keeping the label on the
                // same visual side.
                if (_projectedPointOne.X > _projectedPointTwo.X)
                {
                    angle += (float)Math.PI;
                    verticalShift = paint.FontMetrics.CapHeight + Theme.LinePaint.StrokeWidth * _currentScale * 2;
                }

                using (new SKAutoCanvasRestore(canvas))
                {
                    canvas.Scale(1 / _currentScale, 1 / _currentScale, _point.X, _point.Y);

                    canvas.RotateRadians(-angle, _point.X, _point.Y);
                    canvas.Translate(0, verticalShift);
                    canvas.DrawText(final_text, _point, paint);
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Draws text along a path when its diagonal fits within the path's measured length, or
        /// when truncation is blocked.
        /// </summary>
        protected bool RenderTextOnPath(string text, SKPath path, SKCanvas canvas, float angleInRadians, bool fixed_orientation = false, float vOffset = 0, bool warpGlyphs = true, SKPaint textPaint = null, bool blockTruncation = false)
        {
            if (!Theme.RenderText || string.IsNullOrEmpty(text))
                return false;

            var paint = textPaint ?? Theme.LabelText;

            var text_width = paint.MeasureText(text) / _currentScale;
            var text_height = paint.TextSize / _currentScale;

            var textSizeSqrd = (text_width * text_width) + (text_height * text_height);

            _pathMeasure.SetPath(path);
            var pathLengthSqrd = _pathMeasure.Length * _pathMeasure.Length;

            if (textSizeSqrd <= _dimLineFactor * pathLengthSqrd || blockTruncation)
            {
                using (new SKAutoCanvasRestore(canvas))
                {
                    // Transform changes the passed path itself, so the caller's path stays scaled
                    // by _currentScale afterwards.
                    path.Transform(SKMatrix.CreateScale(_currentScale, _currentScale));
                    canvas.Scale(1 / _currentScale);

                    // With fixed orientation, the canvas rotation is undone so the text keeps its
                    // screen angle.
                    if (fixed_orientation)
                        canvas.RotateRadians(-angleInRadians);

                    canvas.DrawTextOnPath(text, path, new SKPoint(0, vOffset), warpGlyphs, paint);
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Draws a label below a point, counter-rotated so it stays level on screen. With min_width
        /// at -1 there is no fit check; otherwise the text diagonal is tested against min_width.
        /// </summary>
        protected bool RenderTextAtFixedPoint(string text, double x, double y, SKCanvas canvas, float angleInRadians, float min_width = -1, bool showReplacement = false, SKPaint textPaint = null, bool blockTruncation = false)
        {
            if (!Theme.RenderText || string.IsNullOrEmpty(text))
            {
                return false;
            }

            var paint = textPaint ?? Theme.LabelText;
            // Drops the text by the cap height plus the selection ring's diameter so it clears the
            // node marker.
            var yDelta = paint.FontMetrics.CapHeight + (Theme.NodeSelectedRadius * 2 * _currentScale);

            var text_width = paint.MeasureText(text) / _currentScale;
            var text_height = paint.TextSize / _currentScale;

            var minSizeSqrd = min_width * min_width;
            var textSizeSqrd = (text_width * text_width) + (text_height * text_height);

            if ((min_width == -1 || textSizeSqrd <= _dimLineFactor * minSizeSqrd) || blockTruncation)
            {
                using (new SKAutoCanvasRestore(canvas))
                {
                    _point.X = (float)x;
                    _point.Y = -(float)y;
                    canvas.Scale(1 / _currentScale, 1 / _currentScale, _point.X, _point.Y);
                    canvas.RotateRadians(-angleInRadians, _point.X, _point.Y);
                    canvas.Translate(0, yDelta);
                    canvas.DrawText(text, _point, paint);
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Resets the matrix so the point is in device pixels, then moves the baseline down half
        /// the text size to roughly centre the text vertically.
        /// </summary>
        protected bool RenderTextAsOverlay(string text, SKPoint point, SKCanvas canvas, SKPaint paint = null)
        {
            if (!Theme.RenderText || string.IsNullOrEmpty(text))
            {
                return false;
            }

            using (new SKAutoCanvasRestore(canvas))
            {
                canvas.ResetMatrix();
                var actual_paint = paint == null ? Theme.LabelLeftText : paint;
                point.Y += actual_paint.TextSize / 2;
                canvas.DrawText(text, point, actual_paint);
            }
            return true;
        }

        /// <summary>
        /// The triangle path is built on the first call from PointSize and reused afterwards. It is
        /// equilateral with side 2×PointSize and height √3/2 of that; PointSize 5 gives vertices
        /// (0,-4.33), (-5,4.33) and (5,4.33).
        /// </summary>
        protected void RenderTriangle(SKCanvas canvas, float x, float y, SKPaint paint)
        {
            if (_trianglePath.IsEmpty)
            {
                var size = Theme.PointSize * 2;
                var height = 0.5f * (float)_rootThree * size;

                var halfHeight = height / 2.0f;
                var halfSize = size / 2.0f;

                _trianglePath.Reset();

                _trianglePath.MoveTo(0, (float)-halfHeight);
                _trianglePath.LineTo((float)-halfSize, (float)halfHeight);
                _trianglePath.LineTo((float)halfSize, (float)halfHeight);
                _trianglePath.Close();
            }

            // Scaled by 1/scale and counter-rotated by the current angle so the marker keeps its
            // size and stays upright on screen.
            using (new SKAutoCanvasRestore(canvas))
            {
                canvas.Scale(1 / _currentScale, 1 / _currentScale, x, y);
                canvas.RotateRadians(-_currentAngle, x, y);
                canvas.Translate(x, y);
                canvas.DrawPath(_trianglePath, paint);
            }
        }

        /// <summary>
        /// Draws the module at each end of an orientation when that module has 2D points, unless
        /// modules are switched off in settings or the theme.
        /// </summary>
        protected void DrawBravodexs(SkiaLibUtils.DrawMode mode, BravaFen.BravodexOrientation orientation, Vector2 start, Vector2 end, SKCanvas canvas, float moduleScale, float pointSize)
        {
            if (!Settings.AppDeviceSettings.ShowModulesInMeasurements || !Theme.RenderModules)
                return;

            var module1 = orientation.ModuleAtPoint1;
            if (module1 != null && module1.Points2D != null)
                DrawModule(mode, canvas, start, module1, orientation, moduleScale, pointSize);
            var module2 = orientation.ModuleAtPoint2;
            if (module2 != null && module2.Points2D != null)
                DrawModule(mode, canvas, end, module2, orientation, moduleScale, pointSize);
        }

        /// <summary>
        /// Draws one module at pos from its projected points, showing only the faces that touch its
        /// point nearest the viewer. The LED is drawn lit on top when the top face is among them
        /// and as rays otherwise.
        /// </summary>
        private void DrawModule(SkiaLibUtils.DrawMode mode, SKCanvas canvas, Vector2 pos, BravaFen.BravodexModulePoints modulePoints, BravaFen.BravodexOrientation orientation, float moduleScale, float pointSize)
        {
            if (!Settings.AppDeviceSettings.ShowModulesInMeasurements || !Theme.RenderModules)
                return;

            // The draw mode is a flag set; each part is drawn only when its flag is present.
            var renderFaces = (mode & SkiaLibUtils.DrawMode.Faces) > 0;
            var renderPoints = (mode & SkiaLibUtils.DrawMode.Points) > 0;
            var renderEdges = (mode & SkiaLibUtils.DrawMode.Edges) > 0;
            var renderLED = (mode & SkiaLibUtils.DrawMode.LED) > 0;

            // The LED sits 15% of the way from projected point 1 to point 3, scaled by moduleScale
            // and moved to pos.
            var p1 = SkiaLibUtils.ToVector2(modulePoints.Points2D[1]);
            var p2 = SkiaLibUtils.ToVector2(modulePoints.Points2D[3]);
            var distance = p2 - p1;

            var ledOffset = 0.15f;
            var ledPos = p1 + distance * ledOffset;
            ledPos *= moduleScale;
            ledPos += pos;

            var ledBulbRadiusLarge = 0.05f * moduleScale;
            var ledBulbRadiusSmall = ledBulbRadiusLarge * 0.66f;

            // if we can see the top of the module, render the led and its bulb, otherwise dont
            // to do this, find which point is closest to the plane of the module view vector
            // the closer it is, the neared to the viewer it is

            int pIndex = -1;
            double pDist = double.MaxValue;
            double maxDist = double.MinValue;
            double ppDist = double.MaxValue;

            var viewPlaneNormal = -SkiaLibUtils.ToVector3(orientation.ViewVector);
            var viewPlaneCentre = SkiaLibUtils.ToVector3(orientation.Point1);
            // Moves the plane centre 10 units along the view vector so all module points fall on
            // one side of it.
            viewPlaneCentre += 10 * -viewPlaneNormal;// do this so we are sure the centre is always in front
            for (int i = 0; i < modulePoints.PointsXYZ.Count; i++)
            {
                var pointOnWorldPlane = SkiaLibUtils.ToVector3(modulePoints.PointsXYZ[i]);
                var distToPlane = SkiaLibUtils.DistancePointToPlane(pointOnWorldPlane, viewPlaneCentre, viewPlaneNormal);

                // Records the nearest point and the largest distance; the first point always takes
                // the nearest branch.
                if (distToPlane < pDist)
                {
                    pIndex = i;
                    pDist = distToPlane;
                }
                else if (distToPlane > maxDist)
                {
                    maxDist = distToPlane;
                }

                // The distance of point 1 is kept to size the lit LED later.
                if (i == 1)
                    ppDist = distToPlane;

            }

            // keep only the faces that contain the point closest to the view plane
            var subFaces = SkiaLibUtils.Module_Faces.Where(x => x.point_a == pIndex || x.point_b == pIndex || x.point_c == pIndex || x.point_d == pIndex).ToArray();

            // True when the top face is among the faces around the nearest point, which means the
            // top is facing the viewer.
            var ledLit = (subFaces?.Any(x => 
                                x.point_a == SkiaLibUtils.TopFace.point_a &&
                                x.point_b == SkiaLibUtils.TopFace.point_b &&
                                x.point_c == SkiaLibUtils.TopFace.point_c &&
                                x.point_d == SkiaLibUtils.TopFace.point_d
                            ) == true);

            // render the led
            if (!ledLit && renderLED)
            {
                // The unlit LED is drawn as eight rays at 45° steps, running from half the radius
                // out to the full radius.
                var radius = moduleScale / 4;
                var radius2 = radius / 2;

                double v = Math.PI / 4;

                for (int i = 0; i < 8; i++)
                {
                    var angle = v * i;

                    var v0 = SkiaLibUtils.RotateBy(ledPos, angle, radius2);
                    var v1 = SkiaLibUtils.RotateBy(ledPos, angle, radius);

                    canvas.DrawLine(v0.X, -v0.Y, v1.X, -v1.Y, Theme.ModuleLEDLine);
                }
            }

            // start drawing the module, faces first, and make sure we use "using" to avoid leaking memory
            if (renderFaces)
            {
                // Each face path is disposed after drawing; the array only holds it while the face
                // is painted.
                SKPath[] faces = new SKPath[subFaces.Length];
                for (int i = 0; i < subFaces.Length; i++)
                {
                    using (var path = new SKPath())
                    {
                        var mp1 = SkiaLibUtils.ToVector2(modulePoints.Points2D[subFaces[i].point_a]);
                        var mp2 = SkiaLibUtils.ToVector2(modulePoints.Points2D[subFaces[i].point_b]);
                        var mp3 = SkiaLibUtils.ToVector2(modulePoints.Points2D[subFaces[i].point_c]);
                        var mp4 = SkiaLibUtils.ToVector2(modulePoints.Points2D[subFaces[i].point_d]);

                        mp1 *= moduleScale;
                        mp2 *= moduleScale;
                        mp3 *= moduleScale;
                        mp4 *= moduleScale;

                        mp1 += pos;
                        mp2 += pos;
                        mp3 += pos;
                        mp4 += pos;

                        path.MoveTo(mp1.X, -mp1.Y);
                        path.LineTo(mp2.X, -mp2.Y);
                        path.LineTo(mp3.X, -mp3.Y);
                        path.LineTo(mp4.X, -mp4.Y);
                        path.LineTo(mp1.X, -mp1.Y);
                        path.Close();

                        faces[i] = path;

                        SKPaint facePaint;
                        // The top and bottom faces have their own paints, and side faces alternate
                        // between two paints by their position in the filtered list.
                        if (subFaces[i] == SkiaLibUtils.TopFace) facePaint = Theme.ModuleFaceTop;
                        else if (subFaces[i] == SkiaLibUtils.BottomFace) facePaint = Theme.ModuleFaceBottom;
                        else if (i % 2 == 0) facePaint = Theme.ModuleFaceSideA;
                        else facePaint = Theme.ModuleFaceSideB;

                        canvas.DrawPath(faces[i], facePaint);
                    }
                }
            }

            // Only module points on one of the remaining faces get a node.
            if (renderPoints)
            {
                for (int i = 0; i < modulePoints.Points2D.Count; i++)
                {
                    // skip points that are not part of any of the remaining faces
                    if (subFaces != null && !subFaces.Any((f) => f.point_a == i || f.point_b == i || f.point_c == i || f.point_d == i))
                        continue;

                    var mp = SkiaLibUtils.ToVector2(modulePoints.Points2D[i]);
                    mp *= moduleScale;
                    mp += pos;

                    canvas.DrawCircle(mp.X, -mp.Y, pointSize, Theme.ModuleWireframeNode);
                }
            }

            // An edge is drawn only when both its ends lie on one remaining face.
            if (renderEdges)
            {
                var edges = SkiaLibUtils.Module_WireFrame;
                for (int i = 0; i < edges.Length; i++)
                {
                    var edge = edges[i];

                    // only render edges whose points both lie on one of the remaining faces
                    if (subFaces != null && !subFaces.Any((f) => 
                                                            (f.point_a == edge.Item1 || 
                                                              f.point_b == edge.Item1 || 
                                                              f.point_c == edge.Item1 ||
                                                              f.point_d == edge.Item1)
                                                            
                                                            &&

                                                            (f.point_a == edge.Item2 || 
                                                              f.point_b == edge.Item2 || 
                                                              f.point_c == edge.Item2 ||
                                                              f.point_d == edge.Item2)
                            )) continue;

                    var mp1 = SkiaLibUtils.ToVector2(modulePoints.Points2D[edge.Item1]);
                    mp1 *= moduleScale;
                    mp1 += pos;
                    var mp2 = SkiaLibUtils.ToVector2(modulePoints.Points2D[edge.Item2]);
                    mp2 *= moduleScale;
                    mp2 += pos;

                    canvas.DrawLine(mp1.X, -mp1.Y, mp2.X, -mp2.Y, Theme.ModuleWireframeEdge);
                }
            }

            // render the led at the end, so is not obstructed by any faces
            if (ledLit && renderLED)
            {
                // Point 1's distance is normalised between the nearest and farthest and inverted,
                // so a nearer LED is drawn larger. With nearest 2, farthest 6 and point 1 at 3,
                // this gives 0.75; at moduleScale 1 the radius is 0.033 + 0.75 × 0.017 = 0.04575.
                ppDist -= pDist;
                ppDist /= maxDist - pDist;
                ppDist = 1 - ppDist;

                var ledSize = ledBulbRadiusSmall + (ledBulbRadiusLarge - ledBulbRadiusSmall) * ppDist;

                canvas.DrawCircle(ledPos.X, -ledPos.Y, (float)ledSize, Theme.ModuleLED);
            }
        }

        /// <summary>
        /// These test against the inset device clip rectangle set in Render, so they are valid only
        /// during or after a render.
        /// </summary>
        protected bool FastPointInsideLocalClipRegion(float x, float y) => SkiaLibUtils.FastPointInsideLocalClipRegion(CanvasMatrix, _deviceClipRect, x, y);
        protected bool FastPointInsideLocalClipRegion(double x, double y) => FastPointInsideLocalClipRegion((float)x, (float)y);
        /// <summary>
        /// Vector2 points are display coordinates, so their Y is negated before the test.
        /// </summary>
        protected bool FastPointInsideLocalClipRegion(Vector2 p) => FastPointInsideLocalClipRegion(p.X, -p.Y);

        /// <summary>
        /// Same Y flip as the point overloads. The BravodexPoint overload flips the projected
        /// display coordinates.
        /// </summary>
        protected bool FastEdgeIntersectWithLocalClipRegion(Vector2 p1, Vector2 p2) => FastEdgeIntersectWithLocalClipRegion(p1.X, -p1.Y, p2.X, -p2.Y);
        protected bool FastEdgeIntersectWithLocalClipRegion(BravaFen.BravodexPoint p1, BravaFen.BravodexPoint p2) => FastEdgeIntersectWithLocalClipRegion((float)p1.ProjXYZ_Display[0], (float)-p1.ProjXYZ_Display[1], (float)p2.ProjXYZ_Display[0], (float)-p2.ProjXYZ_Display[1]);
        /// <summary>
        /// Passes both the device rectangle and its local-space corners so the helper can test
        /// edges in either space.
        /// </summary>
        protected bool FastEdgeIntersectWithLocalClipRegion(float p1x, float p1y, float p2x, float p2y) =>
            SkiaLibUtils.FastEdgeIntersectWithLocalClipRegion(
                                            CanvasMatrix,
                                            _deviceClipRect,
                                            _topLeftClipPoint,
                                            _topRightClipPoint,
                                            _botLeftClipPoint,
                                            _botRightClipPoint,
                                            p1x,
                                            p1y,
                                            p2x,
                                            p2y);


        /// <summary>
        /// Called by Render under PointsLock after the matrices, clip region and theme scale have
        /// been set up.
        /// </summary>
        protected abstract void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale);
    }
}
