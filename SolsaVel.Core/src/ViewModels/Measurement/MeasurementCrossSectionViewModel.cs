/*
 * Shows a Skia-drawn cross-section of one measurement result between two chosen points, with run,
 * rise, gradient and angle read-outs. Initialize selects the gradient view, sets the shared
 * distance-projection setting to 1, creates a renderer and wraps it in a scene, subscribes to the
 * measurement controller's drawing-data event, then hands the measurement and chosen endpoints to
 * the controller and renderer. Each drawing-data event is forwarded to the renderer, recomputes
 * the read-outs and triggers a repaint. Picking a ribbon view type switches the projection setting
 * between 1 (gradient) and 0 (plan) and records an analytics event.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.ViewModels.Measurement.Models;
using SkiaSharp;
using System.Linq.Expressions;
using SolsaVel.Core.Settings;
using Newtonsoft.Json;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.GarneRio;

namespace SolsaVel.Core.ViewModels.Measurement
{
    /// <summary>
    /// Navigation input: the measurement plus the layer and point indices of the two section ends,
    /// read again on every distance recalculation.
    /// </summary>
    public class MeasurementCrossSectionParameters
    {
        public MeasurementResult Measurement { get; set; }
        public int SelectedStartLayer { get; set; }
        public int SelectedStartPoint { get; set; }
        public int SelectedEndLayer { get; set; }
        public int SelectedEndPoint { get; set; }
    }

    public class MeasurementCrossSectionViewModel : BaseViewModelReturn<MeasurementCrossSectionParameters, bool>, ISkiaViewModel
    {
        private readonly ISkiaMeasurementController _skiaMeasurementController;

        private bool _isBusy = false;

        #region SkiaScene
        private IMvxCommand<Tuple<SKCanvas, SKImageInfo>> _canvasDrawCommand;
        private IMvxCommand _canvasDoubleTapCommand;
        private IMvxCommand<Tuple<int, int>> _canvasResizeCommand;

        RibbonTypeEnum _currentlySelectedViewType;

        public GestureMode GestureMode => GestureMode.Canvas;

        /// <summary>
        /// Single taps are not handled; this command is always null.
        /// </summary>
        public IMvxCommand<SKPoint> CanvasSingleTapCommand { get; } = null;
        public IMvxCommand<Tuple<SKCanvas, SKImageInfo>> CanvasDrawCommand => _canvasDrawCommand ?? (
                _canvasDrawCommand = new MvxCommand<Tuple<SKCanvas, SKImageInfo>>(t => Draw(t.Item1, t.Item2), (t) => true));
        public IMvxCommand CanvasDoubleTapCommand => _canvasDoubleTapCommand ?? (
                _canvasDoubleTapCommand = new MvxCommand(() => OnCanvasDoubleTapCommand()));
        public IMvxCommand<Tuple<int, int>> CanvasResizeCommand => _canvasResizeCommand ?? (
                _canvasResizeCommand = new MvxCommand<Tuple<int, int>>(t => OnCanvasResizedCommand(t.Item1, t.Item2), t => true));

        public RibbonTypeEnum CurrentlySelectedViewType { get => _currentlySelectedViewType; set => SetProperty(ref _currentlySelectedViewType, value); }

        public IMvxCommand<RibbonTypeEnum> SelectViewTypeCommand => _selectViewTypeCommand ?? (
            _selectViewTypeCommand = new MvxAsyncCommand<RibbonTypeEnum>(ViewTypeSelected));

        /// <summary>
        /// Always true; raising a change notification on it is how this class asks the view to
        /// repaint after invalidating or recalculating.
        /// </summary>
        public bool Redraw => true;

        public CrossSectionRenderer Renderer { get; set; }

        /// <summary>
        /// Last canvas size passed to Draw, reused by double-tap and data-change resets; until the
        /// first Draw it holds default values with zero width and height.
        /// </summary>
        protected SKImageInfo _imageInfo;

        protected SkiaDrawingEventArgs _currentDrawingData;

        protected SkiaSceneExtended _skiaScene;

        #region OverlayVisibilityManager

        private bool _isDrawingVisible;
        public bool IsDrawingVisible
        {
            get => _isDrawingVisible;
            set => SetProperty(ref _isDrawingVisible, value);
        }
        private bool _allLayersHidden;
        public bool AllLayersHidden
        {
            get => _allLayersHidden;
            set => SetProperty(ref _allLayersHidden, value);
        }
        #endregion
        #endregion

        #region SkiaProperties
        public bool IsBusy { get { return _isBusy; } set { SetProperty(ref _isBusy, value); } }

        public SkiaSceneExtended SkiaScene { get => _skiaScene; set => SetProperty(ref _skiaScene, value); }
        #endregion

        protected override bool CloseOnRestoreFromProcessDeath => true;
        private IMvxCommand<RibbonTypeEnum> _selectViewTypeCommand;
        public MeasurementCrossSectionViewModel(ISkiaMeasurementController skiaMeasurementController, IMvxNavigationService navigationService) : base(navigationService)
        {
            #region dependency Injection
            _skiaMeasurementController = skiaMeasurementController;
            #endregion
        }

        #region Overrides
        public override async Task Initialize()
        {
            // Gradient view and projection 1 are set together so the setting matches the selected
            // ribbon, and selecting gradient again is then a no-op in SetDistanceProjection.
            CurrentlySelectedViewType = RibbonTypeEnum.View_Distance_Gradient;

            MeasurementModeOptionSettings.MMO_Distance_Projection = 1;

            SetupSkiaRenderer();

            // Must follow SetupSkiaRenderer because the scene is built around the current
            // Renderer; it also clears stale drawing data and resets the controller before a
            // result is set.
            BuildSkiaScene();
            // Removing before adding keeps a single subscription even when ViewCreated or a
            // repeated Initialize subscribes again.
            _skiaMeasurementController.OnDrawingDataChanged -= OnDrawingDataChanged;
            _skiaMeasurementController.OnDrawingDataChanged += OnDrawingDataChanged;
            if (Parameter != null)
            {
                // The handler is already subscribed here, so drawing data produced for this result
                // reaches OnDrawingDataChanged.
                _skiaMeasurementController.SetResult(Parameter?.Measurement);

                Renderer.SetOrientation(Parameter.SelectedStartLayer, Parameter.SelectedStartPoint, Parameter.SelectedEndLayer, Parameter.SelectedEndPoint);

                Renderer.Invalidate();
                await RaisePropertyChanged(() => Redraw);
            }

            await base.Initialize();
        }

        public override void ViewAppearanceChanged()
        {
            base.ViewAppearanceChanged();
            // Theme colours are rebuilt on the existing renderer and then repainted, without
            // rebuilding the scene.
            Renderer?.RebuildTheming();

            RaisePropertyChanged(() => Redraw);
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            _skiaMeasurementController.OnDrawingDataChanged -= OnDrawingDataChanged;
            _skiaMeasurementController.OnDrawingDataChanged += OnDrawingDataChanged;
        }

        #region ViewModel interaction
        /// <summary>
        /// Only a finishing view unsubscribes and disposes the controller; a non-finishing destroy
        /// keeps both so ViewCreated can re-attach.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
            {
                _skiaMeasurementController.OnDrawingDataChanged -= OnDrawingDataChanged;
                _skiaMeasurementController.Dispose();
            }
            base.ViewDestroy(viewFinishing);
        }
        #endregion
        #endregion

        #region SkiaControl related

        /// <summary>
        /// Any previous renderer is disposed before being replaced so its resources are not left
        /// behind.
        /// </summary>
        protected void SetupSkiaRenderer()
        {
            if (Renderer != null)
            {
                Renderer.Dispose();
                Renderer = null;
            }

            Renderer = new CrossSectionRenderer { MeasurementInProgress = false };
        }

        /// <summary>
        /// Does nothing until both renderer and scene exist; the matrix is reset so no transform
        /// left on the canvas is applied on top of the scene's own, and the renderer's overlay
        /// flags are copied to bindable properties after each render.
        /// </summary>
        public virtual void Draw(SKCanvas canvas, SKImageInfo info)
        {
            if (Renderer == null || _skiaScene == null) return;
            _imageInfo = info;
            Renderer.ImageInfo = info;

            canvas.ResetMatrix();

            _skiaScene.Render(canvas);

            IsDrawingVisible = Renderer.IsDrawingVisible;
            AllLayersHidden = Renderer.AllLayersHidden;
        }

        private void OnCanvasDoubleTapCommand()
        {
            Reset(_imageInfo.Width, _imageInfo.Height);
        }

        private void OnCanvasResizedCommand(int width, int height)
        {
            Reset(width, height);
        }

        private void Reset(int width, int height)
        {
            _skiaScene.Reset(width, height, false);
        }

        /// <summary>
        /// The event data is stored first because CalculateDistanceValues reads
        /// _currentDrawingData.
        /// </summary>
        protected virtual void OnDrawingDataChanged(object sender, SkiaDrawingEventArgs e)
        {
            _currentDrawingData = e;

            Renderer.OnDrawingDataChanged(e);

            CalculateDistanceValues();

            // The view resets when the event asks for it or the result has zero points; if Points
            // is null the comparison is false, so no reset happens.
            if (e.ResetProjection || e.Measurement?.Result?.Points?.Count == 0) Reset(_imageInfo.Width, _imageInfo.Height);
            
            RaisePropertyChanged(() => Redraw);
            // Busy is cleared only once the data has been applied and the repaint requested.
            IsBusy = false;
        }
        
        protected void BuildSkiaScene()
        {
            _currentDrawingData = null;

            // Scale limits bound how far the scene can zoom, between 150 and 300000.
            SkiaScene = new SkiaSceneExtended(Renderer)
            {
                MaxScale = 300000,
                MinScale = 150
            };

            _skiaMeasurementController.Reset();
        }
        #endregion

        #region IPointMode Interactions

        /// <summary>
        /// Gradient maps to projection 1 and plan to 0; any other ribbon value leaves projection 0
        /// and an empty view name, switching to plan projection without changing the selected type.
        /// </summary>
        private async Task ViewTypeSelected(RibbonTypeEnum ribbonEnum)
        {
            var measurementProjection = 0;
            var view = string.Empty;
            if (ribbonEnum == RibbonTypeEnum.View_Distance_Gradient)
            {
                view = AnalyticsConstants.Values.GradientViewValue;
                measurementProjection = 1;
                CurrentlySelectedViewType = RibbonTypeEnum.View_Distance_Gradient;
            }
            else if (ribbonEnum == RibbonTypeEnum.View_Distance_Plan)
            {
                measurementProjection = 0;
                view = AnalyticsConstants.Values.PlanViewValue;
                CurrentlySelectedViewType = RibbonTypeEnum.View_Distance_Plan;
            }

            // Measurement details come through null-conditionals, so before any drawing data
            // arrives they are sent as null.
            AnalyticsService.Track(AnalyticsConstants.UserEvents.ViewedCrossSectionEvent, (AnalyticsConstants.Properties.MeasurementIdProperty, _currentDrawingData?.Measurement?.Id),
                (AnalyticsConstants.Properties.MeasurementTypeProperty, _currentDrawingData?.Measurement?.Mode.ToString()),
                (AnalyticsConstants.Properties.StickUsedProperty, _currentDrawingData?.Measurement?.StickUsed),
                (AnalyticsConstants.Properties.ViewProperty, view));

            await SetDistanceProjection(measurementProjection);
        }

        /// <summary>
        /// Returns early when the mode is unchanged, which skips a needless invalidate,
        /// recalculation and repaint.
        /// </summary>
        private async Task SetDistanceProjection(int mode)
        {
            if (MeasurementModeOptionSettings.MMO_Distance_Projection == mode) return;

            MeasurementModeOptionSettings.MMO_Distance_Projection = mode;

            Renderer?.Invalidate();

            CalculateDistanceValues();

            await RaisePropertyChanged(() => Redraw);
        }

        #endregion IPointMode Interactions

        #region View color elements
        private string _runText;
        private string _riseText;
        private string _gradientText;
        private string _angleText;

        public string RunText { get => _runText; set => SetProperty(ref _runText, value); }
        public string RiseText { get => _riseText; set => SetProperty(ref _riseText, value); }
        public string GradientText { get => _gradientText; set => SetProperty(ref _gradientText, value); }
        public string AngleText { get => _angleText; set => SetProperty(ref _angleText, value); }

        #endregion

        #region Utility
        /// <summary>
        /// Uses the current drawing data's result with the endpoints from Parameter; if the helper
        /// returns null, all four texts become null and the labels clear.
        /// </summary>
        private void CalculateDistanceValues()
        {
            var info = SkiaLibUtils.CalculateDistanceValues(_currentDrawingData?.Measurement?.Result, Parameter.SelectedStartLayer, Parameter.SelectedStartPoint, Parameter.SelectedEndLayer, Parameter.SelectedEndPoint);

            RunText = info?.RunText;
            RiseText = info?.RiseText;
            GradientText = info?.GradientText;
            AngleText = info?.AngleText;
        }
        #endregion
    }

    /// <summary>
    /// Holds a parent measurement result that JsonIgnore excludes from JSON serialization.
    /// </summary>
    public class MeasurementCutAndFillViewModelParameter
    {
        [JsonIgnore]
        public MeasurementResult Parent { get; set; }
    }
}
