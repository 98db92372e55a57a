/*
 * Draws layers of measured paths onto a Skia canvas through a camera, handing each path to a
 * renderer chosen by its path type and drawing decorations behind and in front of the layers.
 * Initialise builds a set of shared controllers (projection, visibility, edge labels, selection
 * and colour), registers the path renderers and decorations, and gives every decoration the same
 * controllers. When the drawing data changes, layer bounds are recomputed and pushed to the
 * decorations and the camera. Each render pass prepares the controllers, then draws
 * behind-decorations, rise and ground lines, edges, nodes and front-decorations for the visible
 * layers. Selection state lives in the selection controller; the overridden selection properties
 * and the tap handler forward to it.
 */
using System.Diagnostics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Utilities;
using SolsaVel.Core.ViewModels.Measurement;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.SkiaLib;

/// <summary>
/// Pan, rotation and zoom handlers at the end all return false, so this renderer reports that it
/// handled none of those gestures.
/// </summary>
public class OpenCloseShapeRenderer : SkiaRenderer, ISkiaCameraRenderer, ISkiaBackgroundRenderer
{
    #region Fields

    /// <summary>
    /// Every constructor replaces this instance with one whose animation callback raises
    /// OnAnimationTick.
    /// </summary>
    private readonly SkiaCamera _camera = new();

    /// <summary>
    /// Set by SetOrientation; read through a lambda by BackgroundImageDecoration and passed to the
    /// camera on reset and when the projection is set.
    /// </summary>
    private ViewInformation _savedViewInformation;

    /// <summary>
    /// Created in Initialise and shared by the path renderers and decorations, so per-pass state
    /// such as the current layer is common to all of them.
    /// </summary>
    private IColorController _colorController;
    private ISelectionController _selectionController;
    private IEdgeLabelController _edgeLabelController;
    private IProjectionController _projectionController;
    private ISkiaVisibiltyController _visibiltyController;

    /// <summary>
    /// Lookups use the indexer, so a path type with no entry throws KeyNotFoundException; inside
    /// DoRender that is caught and logged. Trace and SmoothTrace get separate TracePathRenderer
    /// instances, and Arc and Circle get separate ArcPathRenderer instances.
    /// </summary>
    private readonly Dictionary<BravodexPath.BravodexPathType, IPathRenderer> _pathRenderers =
        new Dictionary<BravodexPath.BravodexPathType, IPathRenderer>();

    /// <summary>
    /// Within the Behind and InFront groups, decorations render in list order, so the order of Add
    /// calls in Initialise decides which draws over which.
    /// </summary>
    private readonly List<IRendererDecoration> _decorations = new();

    /// <summary>
    /// Reused for every layer and frame; Rewind clears each one before use, and both are disposed
    /// in Dispose.
    /// </summary>
    private readonly SKPath _layerPath = new();
    private readonly SKPath _riseGroundPath = new();

    #endregion

    #region Properties

    public BackgroundImage Background { get; set; }
    public NewLayerState NewLayerState { get; set; } = NewLayerState.SetOrigin;
    public bool ShowMeasurementBox { get; set; } = false;

    /// <summary>
    /// These selection properties hold no state here; reads and writes go straight to
    /// _selectionController.
    /// </summary>
    public override BravodexEdge SelectedBravodexEdge
    {
        get => _selectionController.SelectedEdgeData;
        set => _selectionController.SelectedEdgeData = value;
    }

    public override int SelectedLayer
    {
        get => _selectionController.SelectedLayer;
        set => _selectionController.SelectedLayer = value;
    }

    public override int SelectedPath
    {
        get => _selectionController.SelectedPath;
        set => _selectionController.SelectedPath = value;
    }

    public override int SelectedEdge
    {
        get => _selectionController.SelectedEdge;
        set => _selectionController.SelectedEdge = value;
    }

    public override int SelectedPoint
    {
        get => _selectionController.SelectedPoint;
        set => _selectionController.SelectedPoint = value;
    }

    public override int EditStartLayer
    {
        get => _selectionController.EditStartLayer;
        set => _selectionController.EditStartLayer = value;
    }

    public override int EditStartPoint
    {
        get => _selectionController.EditStartPoint;
        set => _selectionController.EditStartPoint = value;
    }

    /// <summary>
    /// Passed to the path renderers' AppendEdges and read by PendingIgnorePointDecoration on each
    /// render.
    /// </summary>
    public override BravodexPoint PendingIgnorePoint { get; set; }

    public bool ScaledGridSupport { get; set; } = true;

    public SkiaCamera Camera => _camera;

    /// <summary>
    /// Raised from the camera's animation callback on each tick.
    /// </summary>
    public EventHandler OnAnimationTick { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// On Render to a Device, you should call <see cref="OnImageInfoSet"/> after this.
    /// </summary>
    public OpenCloseShapeRenderer(SkiaTheme theme, BackgroundImage bgImage) : base(theme)
    {
        // BackgroundImageDecoration reads Background through a lambda at render time, so later
        // assignments also take effect.
        Background = bgImage;
        _camera = new SkiaCamera(() =>
        {
            OnAnimationTick?.Invoke(this, EventArgs.Empty);
        });
        
        Initialise();
    }

    /// <summary>
    /// On Render to any other kind of Image, you should call <see cref="OnImageInfoSet"/> after this.
    /// </summary>
    public OpenCloseShapeRenderer(SkiaTheme theme) : base(theme)
    {
        _camera = new SkiaCamera(() =>
        {
            OnAnimationTick?.Invoke(this, EventArgs.Empty);
        });
        
        Initialise();
    }

    public OpenCloseShapeRenderer()
    {
        _camera = new SkiaCamera(() =>
        {
            OnAnimationTick?.Invoke(this, EventArgs.Empty);
        });
        
        Initialise();
    }

    /// <summary>
    /// Construction order matters: the projection, visibility and edge label controllers must exist
    /// before the selection and colour controllers and path renderers that take them. Most values
    /// are passed as lambdas, so decorations and controllers see current state at render time, not
    /// at construction.
    /// </summary>
    private void Initialise()
    {
        _projectionController = new ProjectionController();
        // The clip rectangle and camera are read lazily, so the values current at each render are
        // used.
        _visibiltyController = new SkiaVisibilityController(() => _localClipRect, () => Camera);
        _edgeLabelController = new EdgeLabelController();
        // The camera is given the edge label controller here, before any render pass uses either.
        _camera.RegisterEdgeLabelController(_edgeLabelController);
        _selectionController = new SelectionController(
            _projectionController, _edgeLabelController, () => Theme, () => Layers, LayerIsVisible, () => CurrentEditMode);
        _colorController = new ColorController(
            _selectionController, () => Theme, () => CurrentEditMode, () => NewLayerMode);
        
        _pathRenderers.Add(BravodexPath.BravodexPathType.Dot2Dot, new Dot2DotPathRenderer(_projectionController, _colorController, _edgeLabelController, _visibiltyController));
        _pathRenderers.Add(BravodexPath.BravodexPathType.StraightLine, new StraightLinePathRenderer(_projectionController, _colorController, _edgeLabelController, _visibiltyController));
        _pathRenderers.Add(BravodexPath.BravodexPathType.Trace, new TracePathRenderer(_projectionController, _colorController, _edgeLabelController, _visibiltyController));
        _pathRenderers.Add(BravodexPath.BravodexPathType.SmoothTrace, new TracePathRenderer(_projectionController, _colorController, _edgeLabelController, _visibiltyController));
        
        _pathRenderers.Add(BravodexPath.BravodexPathType.Arc, new ArcPathRenderer(_projectionController, _colorController, _edgeLabelController, _visibiltyController));
        _pathRenderers.Add(BravodexPath.BravodexPathType.Circle, new ArcPathRenderer(_projectionController, _colorController, _edgeLabelController, _visibiltyController));

        // The predicate passed to the Null and PointsPath renderers is true only in EditMode.None
        // or EditMode.Nodes.
        _pathRenderers.Add(BravodexPath.BravodexPathType.Null, new IgnorePathRenderer(_projectionController, _colorController, _edgeLabelController, _visibiltyController, () => CurrentEditMode == EditMode.None || CurrentEditMode == EditMode.Nodes));
        _pathRenderers.Add(BravodexPath.BravodexPathType.PointsPath, new PointsPathRenderer(_projectionController, _colorController, _edgeLabelController, _visibiltyController, () => CurrentEditMode == EditMode.None || CurrentEditMode == EditMode.Nodes));

        _pathRenderers.Add(BravodexPath.BravodexPathType.Wall, new WallPathRenderer(_projectionController, _colorController, _edgeLabelController, _visibiltyController));
        // LastLeg reuses the straight-line renderer with the theme's dashed paint; RenderEdges
        // draws it on its own instead of appending it to the joined layer path.
        _pathRenderers.Add(BravodexPath.BravodexPathType.LastLeg, new StraightLinePathRenderer(
            _projectionController, _colorController, _edgeLabelController, _visibiltyController, theme => theme.DashedLinePaint));

        _decorations.Add(new GridDecoration(() => ScaledGridSupport));
        _decorations.Add(new BackgroundImageDecoration(() => VisibleLayers, () => CurrentEditMode, () => _savedViewInformation, () => Background));
        _decorations.Add(new ScaleGridDecoration(isFloorplan: false, null, () => ScaledGridSupport));
        _decorations.Add(new AxisDecoration());
        // Alignment is Left while a measurement is in progress and Right otherwise; the last
        // delegate is false whenever a measurement is in progress or scaled grid support is off.
        _decorations.Add(new ScaleMarkerDecoration(
            isFloorplan: false,
            () => MeasurementInProgress ? ScaleMarkerDecoration.Alignment.Left : ScaleMarkerDecoration.Alignment.Right,
            () => ScaledGridSupport && !MeasurementInProgress));
        // The arc renderer is fetched lazily; the as-cast yields null if the Arc entry is not an
        // ArcPathRenderer.
        _decorations.Add(new ArcRadiiDecoration(() => VisibleLayers, LayerIsVisible, () => _pathRenderers[BravodexPath.BravodexPathType.Arc] as ArcPathRenderer));

        _decorations.Add(new StartPointDecoration(LayerIsVisible, () => VisibleLayers));
        _decorations.Add(new FinishPointDecoration(LayerIsVisible, () => VisibleLayers, () => _pathRenderers));
        _decorations.Add(new CoachFeedbackDecoration(() => ShouldShowWarnings, () => VisibleLayers,
            () => Warnings,
            () => SelectedConsolidatedWarning,
            () => _pathRenderers));
        _decorations.Add(new SelectedPointDecoration(
            () => ProjectionMode,
            () => _pathRenderers,
            () => CurrentEditMode));
        _decorations.Add(new SelectedPathDecoration(path => _pathRenderers[path]));
        // The renderer instances are read from the dictionary at this point, so the path renderers
        // must be registered before this line.
        _decorations.Add(new SelectedEdgeDecoration(
            _pathRenderers[BravodexPath.BravodexPathType.Arc] as ArcPathRenderer,
            _pathRenderers[BravodexPath.BravodexPathType.Trace] as TracePathRenderer));
        _decorations.Add(new EditStartPointDecoration());
        _decorations.Add(new AlterPathDecoration(() => _pathRenderers, () => CurrentEditMode));
        // The index predicate passes a layer only when nothing is selected and the index is the
        // selected or edit-start layer; with SelectedLayer 2, EditStartLayer 0 and no selection,
        // layers 0 and 2 pass.
        _decorations.Add(new EdgeLengthDecoration(
            _edgeLabelController,
            () => IsExporting,
            LayerIsVisible,
            index => !HasSelection && (index == SelectedLayer || index == EditStartLayer),
            GetLayer));
        _decorations.Add(new CrossSectionDecoration());
        _decorations.Add(new NewLayerDecoration(() => Layers?.FirstOrDefault(), () => NewLayerMode, () => NewLayerState));
        _decorations.Add(new PendingIgnorePointDecoration(_visibiltyController, () => PendingIgnorePoint, () => VisibleLayers));
        // Follows behind selection buttons
        _decorations.Add(new UserTagDecoration(() =>
        {
            if (Theme.ShowPOILabels == false)
                return [];
            
            if (IsExporting)
                return Layers?
                    .SelectMany(x => x.Points?.Where(p => !string.IsNullOrEmpty(p.UserTag)), (layer, point) => (point, layer.LayerIndex))
                    .ToList();
            
            var layer = GetSelectedLayer();
            var point = GetSelectedPoint();
            
            return string.IsNullOrEmpty(point?.UserTag) ? [] : [(point, layer.LayerIndex)];
        }));
        _decorations.Add(new BoundsHighlightDecoration(() => ShowMeasurementBox, () => VisibleLayers));
        _decorations.Add(new ClipRegionDecoration(_visibiltyController));
        
        
        // Runs after all decorations are created, so each receives the same three controllers.
        foreach (var x in _decorations)
            x.SetControllers(_selectionController, _projectionController, _colorController);
    }

    #endregion

    #region DisposableObject implementation

    /// <summary>
    /// ToList copies the dictionary entries before each renderer is disposed, then the dictionary
    /// is cleared; the base class is disposed last.
    /// </summary>
    public override void Dispose()
    {
        _pathRenderers?.ToList()?.ForEach(x => x.Value?.Dispose());
        _pathRenderers?.Clear();
        _decorations?.ForEach(x => x.Dispose());
        _decorations?.Clear();
        _selectionController?.Dispose();
        _edgeLabelController?.Dispose();
        _visibiltyController?.Dispose();
        _camera?.Dispose();

        _layerPath?.Dispose();
        _riseGroundPath?.Dispose();

        base.Dispose();
    }

    #endregion

    #region SkiaRenderer

    /// <summary>
    /// The camera gets the new canvas size before the base class handles the change.
    /// </summary>
    public override void OnImageInfoSet()
    {
        _camera?.SetCanvasSize(ImageInfo);

        base.OnImageInfoSet();
    }

    /// <summary>
    /// With no layers this returns early, leaving the decorations and camera on the previous
    /// bounds. Otherwise the cached edge labels are invalidated, decorations get the new bounds,
    /// and the camera takes the first layer's result in MultiPath mode before its projection is
    /// reset with the saved view information.
    /// </summary>
    protected override void DoDrawingDataChanged()
    {
        base.DoDrawingDataChanged();

        if (Layers is not {Count: > 0})
            return;

        var bounds = Layers.GetBounds();

        _edgeLabelController.Invalidate();

        _decorations?.ForEach(x => x.OnDataUpdated(bounds));

        _camera.OnDataSet(Layers?.FirstOrDefault()?.Result, GarneRio.Models.MeasurementMode.MultiPath);
        _camera.SetProjection(ProjectionMode.GetValueOrDefault(), bounds, _savedViewInformation, true);
    }

    /// <summary>
    /// All controllers run PrerenderSetup before any drawing. Exceptions are logged and not
    /// rethrown, so a failing frame can be left partly drawn. The finally block ends the edge label
    /// pass even after an error or when there are no layers.
    /// </summary>
    protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
    {
        try
        {
            if (Layers?.Count > 0)
            {
                _edgeLabelController.PrerenderSetup();
                _projectionController.PrerenderSetup();
                _colorController.PrerenderSetup();

                _visibiltyController.PrerenderSetup();

                // Rise and ground lines are drawn for every visible layer before any edges, so
                // edges are drawn over them; nodes follow after all edges, so they lie above the
                // edges of every layer.
                RenderPreLayersDecorations(canvas);

                // Render the Rise and Ground Lines (so that the main line is clearly visible)
                // We go thru these in ascending order so the highlights come out.
                for (int i = 0; i < Layers.Count; i++)
                    if (LayerIsVisible(i)) RenderRiseAndGroundLines(canvas, Layers[i]);

                // Go thru the layers and render their edges, then their nodes
                for (int i = 0; i < Layers.Count; i++)
                    if (LayerIsVisible(i)) RenderEdges(canvas, Layers[i]);

                for (int i = 0; i < Layers.Count; i++)
                    if (LayerIsVisible(i)) RenderNodes(canvas, Layers[i]);

                RenderPostLayersDecorations(canvas);

                // Updated only when layers exist and the pass finished without an exception.
                IsDrawingVisible = _visibiltyController.IsDrawingVisible;
            }
        }
        catch (Exception e)
        {
            Logger.Singleton.Error(nameof(OpenCloseShapeRenderer),
                $"Error during rendering -> {e.Message}");
            Logger.Singleton.LogSilentException(e);
        }
        finally
        {
            _edgeLabelController.RenderPassComplete();
        }
    }

    private void RenderPreLayersDecorations(SKCanvas canvas)
    {
        foreach (var x in _decorations.Where(x => x.RenderAt == DetailLayer.Behind))
            x.Render(Theme, canvas, _camera);
    }

    private void RenderPostLayersDecorations(SKCanvas canvas)
    {
        foreach (var x in _decorations.Where(x => x.RenderAt == DetailLayer.InFront))
            x.Render(Theme, canvas, _camera);
    }

    /// <summary>
    /// Draws nothing unless the active camera is 3D or transitioning. The path starts at the
    /// layer's start point projected to the ground, and each path renderer appends its own
    /// segments.
    /// </summary>
    private void RenderRiseAndGroundLines(SKCanvas canvas, SkiaLayerData layer)
    {
        // Only do this for the 3D mode
        if (_camera.ActiveCamera is not Camera3D && _camera.ActiveCamera is not CameraTransition)
            return;

        if (layer == null) return;

        _riseGroundPath.Rewind();
        var firstPoint = _projectionController.GetProjection(layer.Result.StartPoint, _camera, groundPoint: true);
        _riseGroundPath.MoveTo(firstPoint.X, firstPoint.Y);
        // Setting CurrentLayer makes later projections in this layer's pass use this layer.
        _projectionController.CurrentLayer = layer.LayerIndex;

        foreach (var path in layer.Paths)
            _pathRenderers[path.PathType].AppendRiseAndGroundLines(_riseGroundPath, _camera, layer, path);

        RenderSKPathWithPaint(canvas, layer, _riseGroundPath, Theme.DottedLinePaint);
    }

    private void RenderEdges(SKCanvas canvas, SkiaLayerData layer)
    {
        if (layer == null) return;

        _projectionController.CurrentLayer = layer.LayerIndex;

        // In Paths edit mode each path draws its own edges. Otherwise every path except LastLeg is
        // appended to one SKPath starting at the layer's start point and drawn once with the line
        // paint.
        if (CurrentEditMode == EditMode.Paths)
        {
            foreach (var path in layer.Paths)
                _pathRenderers[path.PathType].RenderEdges(Theme, _camera, canvas, layer, path);
        }
        else
        {
            _layerPath.Rewind();
            var firstPoint = _projectionController.GetProjection(layer.Result.StartPoint, _camera, groundPoint: false);
            _layerPath.MoveTo(firstPoint.X, firstPoint.Y);
            foreach (var path in layer.Paths)
            {
                if (path.PathType == BravodexPath.BravodexPathType.LastLeg)
                    _pathRenderers[path.PathType].RenderEdges(Theme, _camera, canvas, layer, path);
                else
                    _pathRenderers[path.PathType].AppendEdges(_layerPath, _camera, layer, path, PendingIgnorePoint);
            }

            RenderSKPathWithPaint(canvas, layer, _layerPath, Theme.LinePaint);
        }
    }

    /// <summary>
    /// Temporarily overrides the shared theme paint's colour and blend mode and restores both after
    /// drawing, so later users of the paint see its original settings. The layer's own colour, if
    /// set, replaces the paint colour before alpha states are applied.
    /// </summary>
    private void RenderSKPathWithPaint(SKCanvas canvas, SkiaLayerData layer, SKPath path,
        SKPaint paint)
    {
        var originalPaintColour = paint.Color;
        var originalPaintBlend = paint.BlendMode;

        var colour = layer.Colour ?? paint.Color;
        _colorController.ApplyAlphaStates(ref colour, layer);

        paint.Color = colour;
        // Src writes the path's colour over the destination instead of blending it.
        paint.BlendMode = SKBlendMode.Src; // Any highlighting is done as a separate pass on these edges.
        canvas.DrawPath(path, paint);

        paint.Color = originalPaintColour;
        paint.BlendMode = originalPaintBlend;
    }

    private void RenderNodes(SKCanvas canvas, SkiaLayerData layer)
    {
        if (layer == null) return;

        _projectionController.CurrentLayer = layer.LayerIndex;

        foreach (var path in layer.Paths)
            _pathRenderers[path.PathType].RenderNodes(Theme, _camera, canvas, layer, path);
    }


    /// <summary>
    /// The enable flags are recomputed from the current modes on every tap before hit testing:
    /// layer selection is off in new-layer mode, and path selection works only in Paths edit mode.
    /// </summary>
    public override void OnDrawingTapped(SKPoint canvasPoint)
    {
        _selectionController.LayerSelectionEnabled = !NewLayerMode;
        _selectionController.PointSelectionEnabled = !BlockAllSelection;
        _selectionController.EdgeSelectionEnabled = !BlockAllSelection && !BlockEdgeSelection;
        _selectionController.PathSelectionEnabled = !BlockAllSelection && CurrentEditMode == EditMode.Paths;

        _selectionController.HandleTap(canvasPoint, _camera);
    }

    public override void IncrementSelectedPath(bool forward) => _selectionController.IncrementSelectedPath(forward);

    public override void IncrementSelectedEdge(bool forward) => _selectionController.IncrementSelectedEdge(forward);

    public override void IncrementSelectedPoint(bool forward) => _selectionController.IncrementSelectedPoint(forward);
    public override string[] GetSelectedData() => _selectionController.GetSelectedData();

    /// <summary>
    /// In cross-section mode the title is a fixed localised string instead of the base title.
    /// </summary>
    public override string GetSelectedTitle()
    {
        return CurrentEditMode == EditMode.CrossSection
            ? Localisation.Cross_Section_Button_Title
            : base.GetSelectedTitle();
    }

    #endregion

    #region ISkiaCameraRenderer

    /// <summary>
    /// Storing the view information and then resetting applies it to the camera immediately.
    /// </summary>
    public void SetOrientation(ViewInformation viewInformation)
    {
        _savedViewInformation = viewInformation;

        Reset();
    }

    public void SaveToBundle(IDictionary<string, object> bundle)
    {
        Camera?.SaveToBundle(bundle);
    }

    public void RestoreFromBundle(IDictionary<string, object> bundle)
    {
        Camera?.RestoreFromBundle(bundle);
    }
    
    /// <summary>
    /// The camera is reset to the bounds of the current layers, using the view information last
    /// given to SetOrientation.
    /// </summary>
    public void Reset()
    {
        Camera?.Reset(Layers.GetBounds(), _savedViewInformation);
    }

    public bool DidHandlePan(SKPoint canvasPoint, System.Numerics.Vector2 vector) => false;

    public bool DidHandleRotation(System.Numerics.Vector2 pivot, float radians) => false;

    public bool DidHandleZoom(System.Numerics.Vector2 pivot, float scale) => false;
    
    #endregion
}
