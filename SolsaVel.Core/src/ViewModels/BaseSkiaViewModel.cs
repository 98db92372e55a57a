/*
 * Base view model that shows a measurement result on a SkiaSharp canvas. It picks a renderer for
 * the current measurement mode, wraps it in a scene that handles view transforms and gestures, and
 * turns canvas taps, double taps, arrow presses, resizes and draw calls into renderer calls.
 * Drawing and floor-plan data arrive as events from the measurement controller; the latest of each
 * is cached and passed to the renderer, and a PropertyChanged on Redraw tells the view to repaint.
 * Selection indices live in the renderer and are reached through optional interface casts.
 * Selected points or paths can be tagged through a navigation round trip to a point-of-interest
 * editor, and coach feedback is filtered and shown from the same state.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using SolsaVel.Core.ViewModels.PointOfInterest;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.ViewModels
{
    /// <summary>
    /// Subclasses supply whether a measurement is still in progress; renderer flags, tag editing
    /// and feedback context all depend on it.
    /// </summary>
    public abstract class BaseSkiaViewModel : BaseViewModelReturn<BaseSkiaViewModelParameter, MeasurementResult>, ISkiaSelectableViewModel, ISkiaViewModel
    {
        protected abstract bool InProgressMeasurement { get; }

        // Skia Variables
        protected readonly ISkiaMeasurementController _skiaMeasurementController;
        protected readonly IDeviceInfoService _deviceInfoService;
        protected readonly IDialogService _dialogService;
        protected readonly ISaveStateService _saveStateService;
        protected readonly ICoachService _coachService;
        
        /// <summary>
        /// Last canvas size seen by Draw, reused by the parameterless Reset and by resize and
        /// data-change handlers.
        /// </summary>
        private SKImageInfo _imageInfo;
        private bool _didSelectDifferentLayer;

        /// <summary>
        /// Latest payloads from the controller's events; GetSelectedLayer and the tag helpers read
        /// from the drawing data.
        /// </summary>
        protected SkiaDrawingEventArgs _currentDrawingData;
        protected FloorPlanEventArgs _currentFloorPlanData;
        
        protected SkiaDrawingEventArgs CurrentDrawingData { get => _currentDrawingData; }
        protected FloorPlanEventArgs CurrentFloorPlanData { get => _currentFloorPlanData; }

        protected SkiaSceneExtended _skiaScene;
        public SkiaSceneExtended SkiaScene {
            get => _skiaScene;
            set => SetProperty(ref _skiaScene, value); 
        }
        /// <summary>
        /// The value is always true; only the change notification matters, as the view repaints
        /// whenever Redraw is raised.
        /// </summary>
        public bool Redraw { get => true; }

        private bool _isBusy = false;
        public bool IsBusy {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public MeasurementMode Mode {
            // With no parameter the mode reads as MultiPath. The setter creates a parameter on
            // demand so the mode is never lost, and raises the change itself because the backing
            // value lives on the parameter.
            get => Parameter?.Mode ?? MeasurementMode.MultiPath;
            set {
                if (Parameter == null) Parameter = new BaseSkiaViewModelParameter();
                Parameter.Mode = value;

                base.RaisePropertyChanged(() => Mode);
            }
        }

        protected bool _isShowingContours;
        public virtual bool IsShowingContours
        {
            get => _isShowingContours;
            set => SetProperty(ref _isShowingContours, value);
        }

        protected bool _contoursIn3D;
        public virtual bool ContoursIn3D
        {
            get => _contoursIn3D;
            set => SetProperty(ref _contoursIn3D, value);
        }

        /// <summary>
        /// Contour state used by subclasses; SetupSkiaRenderer only checks IsShowingContours.
        /// </summary>
        protected List<MeasurementContourLayer> Contours { get; set; }
        protected float ContourStepAmount { get; set; }
        protected Exception ContourError { get; set; }

        /// <summary>
        /// Holds the renderer's background across a renderer swap so the new renderer can show it
        /// again.
        /// </summary>
        protected BackgroundImage _cachedBackgroundDuringContourToggling;

        public ISkiaRenderer Renderer { get; protected set; }

        /// <summary>
        /// Each of these casts returns null when the current renderer does not implement that
        /// facet, so callers use null-conditional access to treat the facet as optional.
        /// </summary>
        public ISkiaSelectableRenderer SelectableRenderer => Renderer as ISkiaSelectableRenderer;


        public ISkiaEditableRenderer EditableRenderer => Renderer as ISkiaEditableRenderer;


        public ISkiaCoachableRenderer CoachableRenderer => Renderer as ISkiaCoachableRenderer;

        public ISkiaFloorPlanRenderer FloorPlanRenderer => Renderer as ISkiaFloorPlanRenderer;
        
        public ISkiaBackgroundRenderer BackgroundRenderer => Renderer as ISkiaBackgroundRenderer;

        public ISkiaTargetRenderer TargetRenderer => Renderer as ISkiaTargetRenderer;

        public ISkiaTappableRenderer TappableRenderer => Renderer as ISkiaTappableRenderer;

        public ISkiaAnimateableRenderer AnimateableRenderer => Renderer as ISkiaAnimateableRenderer;

        public ISkiaCameraRenderer CameraRenderer => Renderer as ISkiaCameraRenderer;

        public ISkiaLayerRenderer LayerRenderer => Renderer as ISkiaLayerRenderer;

        public ContourRenderer ContourRenderer => Renderer as ContourRenderer;

        /// <summary>
        /// Camera state saved when switching away from or into the contour renderer; Reset restores
        /// it once and then clears it.
        /// </summary>
        protected IDictionary<string, object> _cachedCameraStateForRendererSwitching;

        public bool CanChangeProjection => Mode == MeasurementMode.Draw2D ||
            Mode == MeasurementMode.Draw3D ||
            Mode == MeasurementMode.Trace ||
            Mode == MeasurementMode.MultiPath;

        public bool CanToggleDistanceMode => BravodexModesHelper.IsDistanceMode(Mode);

        public bool CanToggleAngles => Mode == MeasurementMode.AngleBetweenSurfaces ||
                Mode == MeasurementMode.AngleBetweenLines;

        public bool CanToggleCircleArc =>
            Mode == MeasurementMode.Circle ||
            Mode == MeasurementMode.Arc;

        public MeasurementToggleOption CurrentAnglesLinesMode =>
            Mode == MeasurementMode.AngleBetweenLines ? MeasurementToggleOption.AnglesSurfaces : MeasurementToggleOption.AnglesLines;

        public MeasurementToggleOption CurrentArcCircleMode => 
            Mode == MeasurementMode.Circle ? MeasurementToggleOption.Circle : MeasurementToggleOption.Arc;

        public EditMode CurrentEditMode
        {
            // Edit mode is read from and written to the editable renderer; with no such renderer
            // it reads None and writes are dropped.
            get => EditableRenderer?.CurrentEditMode ?? EditMode.None;
            set
            {
                if (EditableRenderer != null)
                    EditableRenderer.CurrentEditMode = value;
            }
        }
        // selection state
        public int SelectedPoint
        {
            // -1 means no point is selected; the same applies to edge and path. Setters do nothing
            // when the renderer has no selection support.
            get => SelectableRenderer?.SelectedPoint ?? -1;
            set
            {
                if (SelectableRenderer != null)
                    SelectableRenderer.SelectedPoint = value;
            }
        }

        public int SelectedEdge
        {
            get => SelectableRenderer?.SelectedEdge ?? -1;
            set
            {
                if (SelectableRenderer != null)
                    SelectableRenderer.SelectedEdge = value;
            }
        }
        public int SelectedPath
        {
            get => SelectableRenderer?.SelectedPath ?? -1;
            set
            {
                if (SelectableRenderer != null)
                    SelectableRenderer.SelectedPath = value;
            }
        }

        public int SelectedLayer
        {
            // Layer 0 is the measurement itself and layer n is Layers[n - 1]; GetSelectedLayer and
            // AutoSelectPoint follow this mapping.
            get => SelectableRenderer?.SelectedLayer ?? 0;
            set
            {
                if (SelectableRenderer != null)
                    SelectableRenderer.SelectedLayer = value;
            }
        }

        public Wall CurrentSelection => TappableRenderer?.CurrentSelection;

        public Room CurrentRoomSelection => TappableRenderer?.CurrentRoomSelection;
        public IRoomLabelController.LabelInformation CurrentLabelSelection => TappableRenderer?.CurrentLabelSelection;

        /// <summary>
        /// True when the tappable renderer has a wall, room or label selected.
        /// </summary>
        public bool HasSelection => CurrentSelection != null || CurrentRoomSelection != null || CurrentLabelSelection != null;

        public FloorPlanFeatureType? SelectedFeatureType => TappableRenderer?.GetSelectedType();

        private bool _isDrawingVisible;
        /// <summary>
        /// The setter raises a change on every assignment, even when the value stays the same; Draw
        /// assigns it on every frame.
        /// </summary>
        public bool IsDrawingVisible {
            get { return _isDrawingVisible; }
            set {
                _isDrawingVisible = value;
                RaisePropertyChanged(() => IsDrawingVisible);
            }
        }
        
        private bool _allLayersHidden;
        public bool AllLayersHidden {
            get { return _allLayersHidden; }
            set {
                _allLayersHidden = value;
                RaisePropertyChanged(() => AllLayersHidden);
            }
        }

        private List<IFeedbackItem> _feedbackItems;
        public List<IFeedbackItem> FeedbackItems {
            get => _feedbackItems;
            set => SetProperty(ref _feedbackItems, value);
        }

        private List<IFeedbackItem> _filteredFeedbackItems;
        public List<IFeedbackItem> FilteredFeedbackItems {
            get => _filteredFeedbackItems;
            set => SetProperty(ref _filteredFeedbackItems, value);
        }
 
        private IFeedbackItem _activeFeedbackItem;
        public IFeedbackItem ActiveFeedbackItem {
            get => _activeFeedbackItem;
            set => SetProperty(ref _activeFeedbackItem, value);
        }

        private bool _coachBannerCanShow = true;
        public bool CoachBannerCanShow {
            get => _coachBannerCanShow;
            set => SetProperty(ref _coachBannerCanShow, value);
        }

        public ProjectionModeEnum ProjectionMode => _skiaMeasurementController.ProjectionMode;

        /// <summary>
        /// Camera gestures are used whenever the renderer exposes a camera; otherwise gestures pan
        /// and zoom the canvas.
        /// </summary>
        public virtual GestureMode GestureMode => CameraRenderer == null ? GestureMode.Canvas : GestureMode.Camera;

        private Action _showPathTypeRibbon;
        public Action ShowPathTypeRibbonAction
        {
            get => _showPathTypeRibbon;
            set => _showPathTypeRibbon = value;
        }

        // view model commands
        private IMvxCommand<SKPoint> _canvasSingleTapCommand;
        /// <summary>
        /// Commands are created lazily on first access and then reused.
        /// </summary>
        public IMvxCommand<SKPoint> CanvasSingleTapCommand => _canvasSingleTapCommand
            ?? (_canvasSingleTapCommand = new MvxCommand<SKPoint>(OnSingleTap));

        private IMvxCommand<Tuple<SKCanvas, SKImageInfo>> _canvasDrawCommand;
        public IMvxCommand<Tuple<SKCanvas, SKImageInfo>> CanvasDrawCommand => _canvasDrawCommand
            ?? (_canvasDrawCommand = new MvxCommand<Tuple<SKCanvas, SKImageInfo>>((t) => Draw(t.Item1, t.Item2)));

        private IMvxCommand _canvasDoubleTapCommand;
        public IMvxCommand CanvasDoubleTapCommand => _canvasDoubleTapCommand
            ?? (_canvasDoubleTapCommand = new MvxCommand<SKPoint>(OnCanvasDoubleTapCommand));
        
        private IMvxCommand<Tuple<int, int>> _canvasResizeCommand;
        public IMvxCommand<Tuple<int, int>> CanvasResizeCommand => _canvasResizeCommand
            ?? (_canvasResizeCommand = new MvxCommand<Tuple<int, int>>((t) => OnCanvasResizedCommand(t.Item1, t.Item2)));

        private IMvxCommand _leftArrowCommand;
        public IMvxCommand LeftArrowCommand => _leftArrowCommand ?? (_leftArrowCommand = new MvxCommand(
            OnLeftArrowTapped));

        private IMvxCommand _rightArrowCommand;
        public IMvxCommand RightArrowCommand => _rightArrowCommand ?? (_rightArrowCommand = new MvxCommand(
            OnRightArrowTapped));

        private IMvxAsyncCommand _editTagCommand;
        public IMvxAsyncCommand EditTagCommand => _editTagCommand ?? (_editTagCommand = new MvxAsyncCommand(
            OnEditTag));

        private IMvxAsyncCommand _editZValueCommand;
        public IMvxAsyncCommand EditZValueCommand => _editZValueCommand ?? (_editZValueCommand = new MvxAsyncCommand(
            OnEditZValue));

        public virtual bool CanRotateScene => true;

        public BaseSkiaViewModel(IDeviceInfoService deviceInfoService, ISkiaMeasurementController skiaMeasurementController, 
            IDialogService dialogService, ISaveStateService saveStateService, ICoachService coachService, IMvxNavigationService navigationService) 
            : base(navigationService) 
        {
            _deviceInfoService = deviceInfoService;
            _skiaMeasurementController = skiaMeasurementController;
            _dialogService = dialogService;
            _saveStateService = saveStateService;
            _coachService = coachService;
        }

        /// <summary>
        /// The renderer must exist before BuildSkiaSceneAndData, because the scene is built around
        /// the current Renderer and its gesture mode.
        /// </summary>
        public override Task Initialize()
        {
            SetupSkiaRenderer();
            BuildSkiaSceneAndData();
            // listen for measurement events
            _skiaMeasurementController.OnDrawingDataChanged -= OnDrawingDataChanged;
            // Removing each handler before adding it keeps a single subscription, even though
            // Initialize and ViewCreated both subscribe.
            _skiaMeasurementController.OnDrawingDataChanged += OnDrawingDataChanged;
            _skiaMeasurementController.OnFloorPlanDataChanged -= OnFloorPlanDataChanged;
            _skiaMeasurementController.OnFloorPlanDataChanged += OnFloorPlanDataChanged;
            return base.Initialize();
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            // Subscribes again when the view is recreated; ViewDestroy only unsubscribes when the
            // view is finishing.
            _skiaMeasurementController.OnDrawingDataChanged -= OnDrawingDataChanged;
            _skiaMeasurementController.OnDrawingDataChanged += OnDrawingDataChanged;
            _skiaMeasurementController.OnFloorPlanDataChanged -= OnFloorPlanDataChanged;
            _skiaMeasurementController.OnFloorPlanDataChanged += OnFloorPlanDataChanged;

        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // A non-finishing destroy keeps the subscriptions and the controller alive so a
            // recreated view can continue.
            if (viewFinishing)
            {
                // stop listening for measurement events
                _skiaMeasurementController.OnDrawingDataChanged -= OnDrawingDataChanged;
                _skiaMeasurementController.OnFloorPlanDataChanged -= OnFloorPlanDataChanged;

                // After this the controller is disposed, so this view model should not drive
                // further measurement work through it.
                _skiaMeasurementController.Dispose();
            }

            base.ViewDestroy(viewFinishing);
        }

        protected override async Task OnResultReturned(Messages.ViewModelResultMessage message)
        {
            // Only results from the point-of-interest editor are handled; they carry the edited
            // tag name back to OnPointOfInterestReturn.
            if (message.IsFrom<PointOfInterestEditViewModel>())
            {
                var result = message.GetResult<PointOfInterestResultAndParam>();
                await OnPointOfInterestReturn(result);
            }
        }

        protected virtual void SetupSkiaRenderer()
        {
            // Before the old renderer is disposed, its background and camera state are saved when
            // contours are involved on either side of the swap. Leaving contours needs this as
            // much as entering them, which is why an existing ContourRenderer also triggers it.
            if (IsShowingContours || ContourRenderer != null)
            {
                _cachedBackgroundDuringContourToggling = BackgroundRenderer?.Background;

                if (_cachedCameraStateForRendererSwitching == null)
                    _cachedCameraStateForRendererSwitching = new Dictionary<string, object>();

                CameraRenderer?.Camera?.SaveToBundle(_cachedCameraStateForRendererSwitching);
            }

            // The old renderer is disposed before a new one is built, so one renderer is live at a
            // time.
            Renderer?.Dispose();
            Renderer = null;

            // The first arm matches any mode, so contours win over the mode. NewLayerMode is set
            // when the parameter has a current item and is not a coach parameter; unlisted modes
            // get a default OpenCloseShapeRenderer.
            Renderer = Mode switch
            {
                _ when IsShowingContours => new ContourRenderer(),
                MeasurementMode.Draw2D or MeasurementMode.Draw3D or MeasurementMode.Trace or MeasurementMode.MultiPath =>
                    new OpenCloseShapeRenderer
                    {
                        MeasurementInProgress = InProgressMeasurement,
                        NewLayerMode = Parameter?.Current != null && Parameter is not CoachSkiaViewModelParameter
                    },
                MeasurementMode.HorizontalLevel or MeasurementMode.HorizontalLevelAndDistance or
                MeasurementMode.VerticalLevel or MeasurementMode.VerticalLevelAndDistance or MeasurementMode.DigitalLevel or
                MeasurementMode.Gradient or MeasurementMode.GradientAndDistance or MeasurementMode.RiseAndRun =>
                    new GradientRenderer(),
                MeasurementMode.AngleBetweenLines or MeasurementMode.AngleBetweenSurfaces =>
                    new AngleRenderer(),
                MeasurementMode.Object or MeasurementMode.Space or MeasurementMode.HeightDifference or MeasurementMode.Thickness =>
                    new DistanceRenderer() {
                        MeasurementInProgress = InProgressMeasurement,
                    },
                MeasurementMode.Target => new TargetRenderer() {
                        MeasurementInProgress = InProgressMeasurement,
                    },
                MeasurementMode.Floorplan => new FloorPlanRenderer()
                {
                    MeasurementInProgress = InProgressMeasurement
                },
                _ => new OpenCloseShapeRenderer(),
            };

            // Animation ticks only raise Redraw; the renderer advances its own animation state.
            if (AnimateableRenderer != null)
            {
                AnimateableRenderer.OnAnimationTick += (sender, args) =>
                {
                    RaisePropertyChanged(() => Redraw);
                };
            }

            // The cached background is applied once to a renderer that can show it and then
            // dropped; renderers without a background leave it cached for a later swap.
            if (BackgroundRenderer != null && _cachedBackgroundDuringContourToggling != null)
            {
                BackgroundRenderer.Background = _cachedBackgroundDuringContourToggling;
                _cachedBackgroundDuringContourToggling = null;
            }
        }

        public virtual void Draw(SKCanvas canvas, SKImageInfo info)
        {
            // Nothing is drawn until both renderer and scene exist, which is after Initialize.
            if (Renderer == null || _skiaScene == null) return;
            // When rotation is not allowed, the scene is forced back to zero rotation on every
            // frame, undoing any rotation gesture.
            if (!CanRotateScene)
                _skiaScene.Rotate(0);

            // The canvas size is stored for later resets and passed to the renderer before the
            // scene renders through it.
            _imageInfo = info;
            Renderer.ImageInfo = info;
            _skiaScene.Render(canvas);

            // Visibility flags are read back after rendering so bindings reflect what this frame
            // actually drew.
            IsDrawingVisible = Renderer.IsDrawingVisible;
            AllLayersHidden = Renderer.AllLayersHidden;
        }

        protected void OnSingleTap(SKPoint point)
        {
            int oldSelectedPoint = SelectedPoint;
            // Returns without redrawing when OnTap already raised Redraw for a changed selection,
            // or when the selected point index is unchanged.
            if (OnTap(point) || oldSelectedPoint == SelectedPoint)
                return; // Nothing was selected, don't re-draw

            // view model notifies the view to invalidate skiaview
            RaisePropertyChanged(() => Redraw);
        }

        protected void OnCanvasDoubleTapCommand(SKPoint point)
        {
            // A double tap first selects like a single tap; if that leaves no point, edge or path
            // selected, the view is reset to fit the drawing.
            OnTap(point);

            if (SelectedPoint == -1 && SelectedEdge == -1 && SelectedPath == -1)
            {
                Reset();
            }

            // Whenever tagging is allowed the tag editor opens, after a redraw so the new
            // selection is shown behind it.
            if (CanSetUserTag())
            {
                RaisePropertyChanged(() => Redraw);
                EditTagCommand?.Execute();
            }
        }

        public virtual bool OnTap(SKPoint viewPoint)
        {
            // Every selection index is captured before the tap so any change, including a change
            // of layer alone, can be detected afterwards.
            int previousPoint = SelectedPoint;
            int previousEdge = SelectedEdge;
            int prevPath = SelectedPath;
            int previousLayer = SelectedLayer;

            // The view point is converted into canvas coordinates through the scene's current pan,
            // zoom and rotation before hit testing.
            SKPoint tappedPoint = _skiaScene.GetCanvasPointFromViewPoint(viewPoint);

            SelectableRenderer?.OnDrawingTapped(tappedPoint);

            _didSelectDifferentLayer = previousLayer != SelectedLayer;

            // A change in point, edge, path or layer notifies subclasses, asks for a redraw and
            // sets CheckTutorial; the return value tells callers whether anything changed.
            if(previousPoint != SelectedPoint ||
            previousEdge != SelectedEdge || prevPath != SelectedPath || _didSelectDifferentLayer)
            {
                OnPointOrEdgeSelected();
                RaisePropertyChanged(() => Redraw);
                CheckTutorial = true;
                return true;
            }
            return false;
        }

        protected void Reset()
        {
            // Resets with the last canvas size recorded by Draw or by a resize.
            Reset(_imageInfo.Width, _imageInfo.Height);
        }

        private void OnCanvasResizedCommand(int width, int height)
        {
            // Only a width change resets the view, so a height-only change keeps the current zoom
            // and pan. The first resize always resets, because the stored width starts at zero.
            if (_imageInfo.Width != width)
                Reset(width, height);
        }

        protected virtual void Reset(int width, int height)
        {
            // The scene is reset before orientation is applied so the rotation or camera
            // orientation starts from the new fitted view.
            _skiaScene.Reset(width, height);

            // Camera renderers take the measurement's view information directly; other renderers
            // rotate the scene to that view's default for the current projection, or to 0 when no
            // view information exists.
            if (CameraRenderer != null)
                CameraRenderer?.SetOrientation(CurrentDrawingData?.Measurement?.ViewInformation);
            else
                _skiaScene.Rotate(CurrentDrawingData?.Measurement?.ViewInformation?.GetDefaultRotation(ProjectionMode) ?? 0f);

            // Camera state saved during a renderer swap is restored once and then discarded, so
            // later resets keep the default orientation.
            CameraRenderer?.RestoreFromBundle(_cachedCameraStateForRendererSwitching);
            _cachedCameraStateForRendererSwitching = null;
        }

        protected virtual void OnDrawingDataChanged(object sender, SkiaDrawingEventArgs e)
        {
            // The data is cached in every mode so selection and tag helpers work, but in Floorplan
            // mode it is not passed to the renderer.
            _currentDrawingData = e;
            if (Mode == MeasurementMode.Floorplan)
                return;
            Renderer.OnDrawingDataChanged(e);

            // The view is refitted when the event asks for it or the result has an empty point
            // list; a null list does not trigger a reset.
            if (e.ResetProjection || e.Measurement?.Result?.Points?.Count == 0)
                Reset(_imageInfo.Width, _imageInfo.Height);

            // Notifies the view to re-draw so surfaces using the layers data can render it again on each measurement change
            RaisePropertyChanged(() => Redraw);
        }

        protected virtual void OnFloorPlanDataChanged(object sender, FloorPlanEventArgs e)
        {
            _currentFloorPlanData = e;
            // Mode can only read Floorplan when Parameter is set, because a null parameter reads
            // as MultiPath, so Parameter.Anchor is safe to read here.
            if (Mode != MeasurementMode.Floorplan)
                return;
            e.AddRoomAnchor = Parameter.Anchor;
            FloorPlanRenderer?.OnFloorPlanChanged(e);

            // Every floor-plan change refits the view.
            Reset(_imageInfo.Width, _imageInfo.Height);
            RaisePropertyChanged(() => Redraw);
        }

        protected virtual void SetProjectionMode(ProjectionModeEnum mode)
        {
            // ProjectionMode and GestureMode are computed from other state, so their changes are
            // raised explicitly.
            _skiaMeasurementController.SetProjectionMode(mode);
            RaisePropertyChanged(() => ProjectionMode);
            RaisePropertyChanged(() => GestureMode);
        }

        protected void BuildSkiaSceneAndData()
        {
            // Cached event data is cleared before the controller reset so no stale payload
            // survives a rebuild.
            _currentDrawingData = null;
            _currentFloorPlanData = null;
            BuildSkiaScene();
            _skiaMeasurementController.Reset();
        }
        
        protected void BuildSkiaScene()
        {
            // The scene takes the current renderer and gesture mode at construction, so it has to
            // be rebuilt after SetupSkiaRenderer swaps renderers. Scale is limited to the range
            // 150 to 300000.
            SkiaScene = new SkiaSceneExtended(Renderer)
            {
                MaxScale = 300000,
                MinScale = 150,
                SkiaGestureMode = GestureMode,
            };
        }

        public virtual BravodexPoint GetSelectedPoint()
        {
            if (SelectedPoint == -1)
                return null;

            MeasurementResultLayer layer = GetSelectedLayer();
            // The bounds check also covers a null layer, result or point list: comparing against a
            // null count is false, so null is returned instead of throwing.
            if (SelectedPoint >= 0 && SelectedPoint < layer?.Result?.Points?.Count)
                return layer.Result.Points[SelectedPoint];

            return null;
        }

        public void DeselectPoint()
        {
            // Clearing only the point still notifies subclasses so selection-dependent UI updates.
            SelectedPoint = -1;
            OnPointOrEdgeSelected();
        }

        public virtual void ClearSkiaSelectionState()
        {
            SelectedPoint = -1;
            SelectedEdge = -1;
            SelectedPath = -1;
            OnPointOrEdgeSelected();
        }

        public void RefreshSkiaRender()
        {
            // Clears the selection before invalidating so the renderer rebuilds without stale
            // highlights.
            ClearSkiaSelectionState();
            Renderer?.Invalidate();

            RaisePropertyChanged(() => Redraw);
        }

        public virtual MeasurementResultLayer GetSelectedLayer()
        {
            // Example: with 3 layers, SelectedLayer 2 returns Layers[1], while SelectedLayer 4
            // fails the bounds check and returns the measurement itself. SelectedLayer 0 also
            // returns the measurement. When Layers is null, SelectedLayer 2 passes the check and
            // the result is null.
            return (SelectedLayer > 0 && !(SelectedLayer - 1 >= _currentDrawingData?.Measurement?.Layers?.Count)) ? _currentDrawingData?.Measurement?.Layers?[SelectedLayer - 1] : _currentDrawingData?.Measurement;
        }

        protected BravodexPath GetSelectedPath()
        {
            if (SelectedPath < 0)
                return null;

            MeasurementResultLayer layer = GetSelectedLayer();
            // Returns null when no path index is selected, when the layer has no paths, or when
            // the index is past the end.
            if (layer?.Result?.Paths == null)
                return null;

            if (SelectedPath >= layer.Result.Paths.Count)
                return null;

            return layer.Result.Paths[SelectedPath];
        }

        protected virtual bool IsCurrentPointIgnorePoint()
        {
            BravodexPoint selectedPoint = GetSelectedPoint();
            // Only an actual IgnorePoint counts; a null point gives false.
            return selectedPoint?.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint;
        }

        protected bool IsCurrentPointAPathStartFinishPoint()
        {
            BravodexPoint selectedPoint = GetSelectedPoint();
            if (selectedPoint != null)
            {
                MeasurementResultLayer layer = GetSelectedLayer();
                return IsCurrentPointAPathStartFinishPoint(selectedPoint, layer);
            }
            return false;
        }

        private bool IsCurrentPointAPathStartFinishPoint(BravodexPoint selectedPoint, MeasurementResultLayer layer)
        {
            // Points from a layer with no result are treated as not being a start or finish point.
            return layer.Result?.IsPointAPathStartFinishPoint(selectedPoint) ?? false;
        }
        protected bool IsCurrentPointAPathStartPoint()
        {
            BravodexPoint selectedPoint = GetSelectedPoint();
            if (selectedPoint != null)
            {
                MeasurementResultLayer layer = GetSelectedLayer();
                // A start point is a start or finish point that is not the last point of its
                // layer.
                return IsCurrentPointAPathStartFinishPoint(selectedPoint, layer) && !IsCurrentPointAPathEndPoint(selectedPoint, layer);
            }
            return false;
        }

        protected bool IsCurrentPointAPathEndPoint(BravodexPoint selectedPoint, MeasurementResultLayer layer)
        {
            // Requires a layer whose result has a non-empty point list; Last throws on an empty
            // sequence. Comparison is by reference or by the point type's equality.
            return selectedPoint == layer.Result.Points.Last();
        }

        protected bool IsCurrentPointADefaultOrIgnorePoint()
        {
            var type = GetSelectedPoint()?.BravodexPointType;
            // A null point type matches no case and falls through to false.
            switch (type)
            {
                case BravodexPoint.BravodexPointTypeEnum.IgnorePoint:
                case BravodexPoint.BravodexPointTypeEnum.Default:
                    return true;
            }

            return false;
        }

        protected bool IsCurrentPointAnExtrapolatedPoint()
        {
            var selectedPoint = GetSelectedPoint();
            return selectedPoint?.IsExtrapolatedPoint() ?? false;
        }

        protected bool IsCurrentPointUnextrapolateable()
        {
            var selectedPoint = GetSelectedPoint();
            return selectedPoint?.IsExtrapolatedPointUnextrapolateable() ?? false;
        }

        protected bool IsCurrentPointADefaultOrIgnorePointOrWallPoint()
        {
            var type = GetSelectedPoint()?.BravodexPointType;
            switch (type)
            {
                case BravodexPoint.BravodexPointTypeEnum.IgnorePoint:
                case BravodexPoint.BravodexPointTypeEnum.Default:
                case BravodexPoint.BravodexPointTypeEnum.WallPoint:
                    return true;
            }
            return false;
        }

        protected bool IsCurrentPointOnANullPath()
        {
            BravodexPoint selectedPoint = GetSelectedPoint();
            if (selectedPoint == null) return false;

            // True when any path of type Null contains the selected point; a missing layer, result
            // or path list gives false.
            return GetSelectedLayer()?.Result?.Paths?.Where(x => x.PathType == BravodexPath.BravodexPathType.Null)
                                                     .Any(x => x.ContainsPoint(selectedPoint)) ?? false;
        }

        public string GetSelectedTitle()
        {
            if (CurrentDrawingData?.Measurement?.Result == null) return string.Empty;

            // The tappable renderer's title takes precedence, and the selectable renderer's is
            // used only when the first returns null.
            return TappableRenderer?.GetSelectedTitle() ?? SelectableRenderer?.GetSelectedTitle() ?? string.Empty;
        }

        public string[] GetSelectedData()
        {
            // The fallback is a four-element array of nulls rather than an empty array, so callers
            // can index four slots.
            if (CurrentDrawingData?.Measurement?.Result == null) return new string[4];

            return TappableRenderer?.GetSelectedData() ?? SelectableRenderer?.GetSelectedData() ?? new string[4];
        }

        protected string _originalPOI;

        private string GetSelectedPOI()
        {
            if (CurrentDrawingData?.Measurement?.Result == null) return null;

            BravodexPoint selectedPoint = GetSelectedPoint();
            // A selected point's tag takes precedence over the selected path's tag.
            if (selectedPoint != null)
                return selectedPoint.UserTag;

            BravodexPath selectedPath = GetSelectedPath();
            return selectedPath?.UserTag;
        }

        private void OnLeftArrowTapped()
        {
            if (CurrentDrawingData?.Measurement?.Result?.Points == null)
                return;

            // The tappable renderer steps its own selection; then the selectable renderer steps
            // only the most specific active kind, checked in the order path, edge, point. Example:
            // with path 2 and point 5 both selected, only the path moves.
            TappableRenderer?.IncrementSelection(false);
            
            if (SelectedPath >= 0)
                SelectableRenderer?.IncrementSelectedPath(false);
            else if (SelectedEdge >= 0)
                SelectableRenderer?.IncrementSelectedEdge(false);
            else if (SelectedPoint >= 0)
                SelectableRenderer?.IncrementSelectedPoint(false);

            OnPointOrEdgeSelected();
            RaisePropertyChanged(() => Redraw);
            CheckTutorial = true;
        }

        private void OnRightArrowTapped()
        {
            if (CurrentDrawingData?.Measurement?.Result?.Points == null)
                return;

            // Same stepping as the left arrow, moving forward instead of back.
            TappableRenderer?.IncrementSelection(true);
            
            if (SelectedPath >= 0)
                SelectableRenderer?.IncrementSelectedPath(true);
            else if (SelectedEdge >= 0)
                SelectableRenderer?.IncrementSelectedEdge(true);
            else if (SelectedPoint >= 0)
                SelectableRenderer?.IncrementSelectedPoint(true);

            OnPointOrEdgeSelected();
            RaisePropertyChanged(() => Redraw);
            CheckTutorial = true;
        }

        /// <summary>
        /// By default tags can only be edited after the measurement has finished.
        /// </summary>
        public virtual bool CanSetUserTag() => !InProgressMeasurement;
        
        public async Task OnEditTag()
        {
            EditMode currentEditMode = CurrentEditMode;
            // Tag editing is skipped while moving or removing points, so a tap in those modes does
            // not open the editor.
            if (currentEditMode == EditMode.EditMoveMode || currentEditMode == EditMode.EditRemovePoint)
                return;

            // The current tag is kept so the returned name can be compared and unchanged edits
            // ignored.
            _originalPOI = GetSelectedPOI();
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedEditLabelEvent,
                (AnalyticsConstants.Properties.MeasurementIdProperty, CurrentDrawingData?.Measurement?.Id),
                (AnalyticsConstants.Properties.MeasurementTypeProperty, CurrentDrawingData?.Measurement?.Mode.ToString()),
                (AnalyticsConstants.Properties.ContextProperty, InProgressMeasurement ? "Measurement" : "Post Measurement"));

            // Listening starts before navigating so the editor's result reaches OnResultReturned.
            StartListeningForReturnResults();
            await NavigationService.Navigate<PointOfInterestEditViewModel, PointOfInterestResultAndParam>(new PointOfInterestResultAndParam(_originalPOI));
        }

        protected virtual async Task OnPointOfInterestReturn(PointOfInterestResultAndParam result)
        {
            // Only a returned name that differs from the original is applied, tracked and marked
            // as a change to the measurement.
            if (result != null && result.POIName != _originalPOI)
            {
                AnalyticsService.Track(AnalyticsConstants.UserEvents.AppliedEditLabelEvent,
                    (AnalyticsConstants.Properties.MeasurementIdProperty, CurrentDrawingData?.Measurement?.Id),
                    (AnalyticsConstants.Properties.MeasurementTypeProperty, CurrentDrawingData?.Measurement?.Mode.ToString())); 
                SetTagForSelected(result.POIName);
                _saveStateService.MarkAsChanged(CurrentDrawingData?.Measurement);
                await RaisePropertyChanged(() => Redraw);
            }
        }

        protected void SetTagForSelected(string tag)
        {
            BravodexPoint point = GetSelectedPoint();
            MeasurementResultLayer selectedLayer = GetSelectedLayer();

            if (selectedLayer != null)
            {
                BravodexResult result = selectedLayer.Result;
                // A selected point is tagged when there is one; otherwise the selected path, if
                // any.
                if(point != null)
                {
                    result.SetUserTag(point, tag);
                    // If no point index is set, the point is located again so the tagged point
                    // ends up selected.
                    if (SelectedPoint == -1)
                        AutoSelectPoint(point);
                }
                else
                {
                    BravodexPath path = GetSelectedPath();
                    if(path != null)
                        result.SetUserTag(path, tag);
                }

            if (point != null)
            {
                // A null tag clears the selection and removes the point's ID from the shared POI
                // set; any other tag adds it.
                if (tag == null)
                {
                    SelectedPoint = -1;
                    SelectedPath = -1;
                    SelectedEdge = -1;
                    SkiaLibUtils.All_POI_IDs.Remove(point.ID);
                }
                else // if POI was not existed, create a new POI
                {
                    SkiaLibUtils.All_POI_IDs.Add(point.ID);
                }
            }
            RaisePropertyChanged(() => Redraw);
            }
        }

        private void AutoSelectPoint(BravodexPoint point)
        {
            // Searches the measurement's own points first, which maps to layer 0; otherwise it
            // scans each layer and selects layer i + 1. When a point appears in several layers,
            // the last match is kept.
            var foundIndex = _currentDrawingData?.Measurement?.Result?.Points?.IndexOf(point);
            if (foundIndex != null && foundIndex != -1)
            {
                SelectedLayer = 0;
                SelectedPoint = foundIndex.Value;
            }
            else
                for (int i = 0; i < _currentDrawingData?.Measurement?.Layers?.Count; i++)
                {
                    var foundLayerIndex = _currentDrawingData?.Measurement?.Layers[i]?.Result?.Points?.IndexOf(point);
                    if (foundLayerIndex == null || foundLayerIndex == -1)
                        continue;

                    SelectedLayer = i + 1;
                    SelectedPoint = foundLayerIndex.Value;
                }
        }

        protected virtual void OnActiveFeedbackItemChange(IFeedbackItem feedbackItem) {
            // The renderer gets the full feedback list plus the active item so it can mark
            // warnings on the drawing.
            CoachableRenderer?.SetWarnings(FeedbackItems, feedbackItem);
            RaisePropertyChanged(() => Redraw);
        }

        protected async Task OnEditZValue()
        {
            // The current Z coordinate is formatted with the invariant culture; the redraw follows
            // once the navigation task completes.
            await NavigationService.Navigate<UnitValueEditViewModel, UnitValueEditParameter>(new UnitValueEditParameter { Title = Strings.Localisation.Measurement_Z_Value_Edit_Title, CurrentValue = GetSelectedPoint()?.XYZ[2].ToString(System.Globalization.CultureInfo.InvariantCulture) });
            await RaisePropertyChanged(() => Redraw);
        }

        protected void SetWarnings(MeasurementResult result)
        {
            // A null result leaves the current feedback untouched.
            if (result == null) return;
            var feedbackContext = InProgressMeasurement ? FeedbackContext.InProgress : FeedbackContext.Editing;
            FeedbackItems = _coachService.GetAllFeedbackItems(feedbackContext, result);
            DisplayFeedback(FeedbackItems);
        }

        protected void DisplayFeedback(List<IFeedbackItem> feedbackItems) { 
            var feedbackContext = InProgressMeasurement ? FeedbackContext.InProgress : FeedbackContext.Editing;
            // Target mode overrides both the in-progress and editing contexts.
            if (Mode == MeasurementMode.Target)
                feedbackContext = FeedbackContext.TargetMode;
            FeedbackSummary feedbackSummary = _coachService.GetFeedbackSummary(feedbackItems, feedbackContext, CurrentDrawingData?.Measurement?.Id);

            FilteredFeedbackItems = feedbackSummary.FeedbackItems;
            // The coach's priority item becomes active, or the first filtered item when there is
            // none; both can be null.
            ActiveFeedbackItem = feedbackSummary.PriorityFeedbackItem ?? FilteredFeedbackItems?.FirstOrDefault();

            // Some feedback asks for the path-type ribbon, which is opened through the action the
            // view supplied.
            if (feedbackSummary.FeedbackAction == FeedbackAction.OpenRibbonToPaths)
                ShowPathTypeRibbonAction?.Invoke();
        }
        
        /// <summary>
        /// Hook called after any selection change from taps, arrows or clearing; the base does
        /// nothing.
        /// </summary>
        protected virtual void OnPointOrEdgeSelected()
        {

        }

        public override void ViewAppearanceChanged()
        {
            base.ViewAppearanceChanged();
            // Renderer theming is rebuilt and the canvas repainted whenever the view's appearance
            // changes.
            Renderer?.RebuildTheming();
            RaisePropertyChanged(() => Redraw);
        }
    }
}
