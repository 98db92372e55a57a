/*
 * Adds a SkiaSharp tutorial canvas to an onboarding screen. Initialize builds an
 * OnBoardingSkiaTheme, asks the subclass's GetRenderer for a renderer and wraps that renderer in a
 * SkiaSceneExtended. The view then drives drawing, taps and resizes through the three canvas
 * commands. On every draw the canvas size is pushed to the renderer and the scene is reset before
 * it renders, and each tap is mapped from view to canvas coordinates before the renderer handles
 * it. Finishing the screen sets a flag so the renderer is reset the next time the view disappears,
 * and a finishing destroy disposes the renderer.
 */
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.OnBoardingTutorials;
using SolsaVel.Core.SkiaLib.Themeing;

using MvvmCross.Commands;
using MvvmCross.Navigation;

using SkiaSharp;

using System;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    /// <summary>
    /// Subclasses supply the renderer through GetRenderer. If it returns null, no scene is created
    /// and Draw does nothing.
    /// </summary>
    public abstract class BaseOnBoardingSkiaViewModel : BaseOnBoardingViewModel, ISkiaViewModel
    {
        private SKImageInfo _imageInfo;

        private BaseOnBoardingSkiaRenderer _skiaRenderer;
        private SkiaTheme _skiaTheme;
        /// <summary>
        /// Set by OnFinish and cleared in ViewDisappeared, so the reset after a finished tutorial
        /// happens once per finish.
        /// </summary>
        private bool _finished = false;

        protected abstract BaseOnBoardingSkiaRenderer GetRenderer(SkiaTheme theme);

        protected BaseOnBoardingSkiaRenderer Renderer => _skiaRenderer;

        public SkiaSceneExtended SkiaScene
        {
            get => _skiaScene;
            set => SetProperty(ref _skiaScene, value, nameof(SkiaScene));
        }

        private SkiaSceneExtended _skiaScene;

        /// <summary>
        /// The value is constant. The code raises PropertyChanged for it after renderer or
        /// selection changes, and that notification is how a repaint is requested.
        /// </summary>
        public bool Redraw => true;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value, nameof(IsBusy));
        }

        private bool _isBusy = false;

        /// <summary>
        /// Reads and writes go straight to the renderer and raise no notification here; OnTap and
        /// Reset raise SelectedPoint themselves.
        /// </summary>
        public int SelectedPoint
        {
            get => _skiaRenderer.SelectedPoint;
            set => _skiaRenderer.SelectedPoint = value;
        }

        public GestureMode GestureMode => GestureMode.Canvas;

        /// <summary>
        /// Each canvas command is created on first access and cached in its field, so every binding
        /// gets the same instance.
        /// </summary>
        public IMvxCommand<Tuple<SKCanvas, SKImageInfo>> CanvasDrawCommand => _canvasDrawCommand
            ?? (_canvasDrawCommand = new MvxCommand<Tuple<SKCanvas, SKImageInfo>>(t => Draw(t.Item1, t.Item2)));

        private IMvxCommand<Tuple<SKCanvas, SKImageInfo>> _canvasDrawCommand;

        public IMvxCommand<SKPoint> CanvasSingleTapCommand => _canvasSingleTapCommand
            ?? (_canvasSingleTapCommand = new MvxCommand<SKPoint>(OnTap));

        private IMvxCommand<SKPoint> _canvasSingleTapCommand;

        public IMvxCommand<Tuple<int, int>> CanvasResizeCommand => _canvasResizeCommand
            ?? (_canvasResizeCommand = new MvxCommand<Tuple<int, int>>(t => OnCanvasResizedCommand(t.Item1, t.Item2)));

        private IMvxCommand<Tuple<int, int>> _canvasResizeCommand;
        /// <summary>
        /// Taps are ignored unless a subclass overrides this to return true.
        /// </summary>
        public virtual bool TapEnabled => false;

        public IMvxCommand CanvasDoubleTapCommand => null;

        public BaseOnBoardingSkiaViewModel(Controllers.ICalnoFen deviceController, Services.IAppStartupService appStartupService, IMvxNavigationService navigationService) : base(deviceController, appStartupService, navigationService)
        {

        }

        protected BaseOnBoardingSkiaViewModel(Services.IAccountService accountService, Services.IAppStartupService appStartupService, IMvxNavigationService navigationService) : base(accountService, appStartupService, navigationService)
        {
        }

        public override Task Initialize()
        {
            // The theme, renderer and scene are built before the base initialization runs.
            SetupSkia();
            return base.Initialize();
        }

        public override void ViewAppearanceChanged()
        {
            base.ViewAppearanceChanged();
            // The renderer rebuilds its theming for the new appearance, and the Redraw
            // notification then asks for a repaint with it.
            Renderer?.RebuildTheming();
            RaisePropertyChanged(() => Redraw);
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Only a finishing destroy releases the renderer and scene; otherwise both are kept.
            if (viewFinishing)
            {
                CleanupSkia();
            }
            base.ViewDestroy(viewFinishing);
        }

        protected virtual void SetupSkia()
        {
            // Any existing renderer is disposed first, so calling SetupSkia again replaces the old
            // renderer instead of keeping two.
            CleanupSkia();
            _skiaTheme = new OnBoardingSkiaTheme();
            _skiaRenderer = GetRenderer(_skiaTheme);

            if (_skiaRenderer != null)
            {
                // The scene is assigned to the field directly, so no SkiaScene change is raised
                // here; the Redraw notification below asks the view to paint.
                _skiaScene = new SkiaSceneExtended(_skiaRenderer)
                {
                    MaxScale = 7500,
                    MinScale = 150
                };
                RaisePropertyChanged(() => Redraw);

            }
        }

        protected virtual void CleanupSkia()
        {
            // The scene is dropped before the renderer it wraps is disposed.
            _skiaScene = null;
            _skiaRenderer?.Dispose();
            _skiaRenderer = null;
        }

        private void Draw(SKCanvas canvas, SKImageInfo info)
        {
            if (_skiaRenderer != null)
            {
                // The latest canvas size is kept and handed to the renderer, and the scene is
                // reset to that width and height on every draw, before it renders.
                _imageInfo = info;
                _skiaRenderer.ImageInfo = info;
                Reset(_imageInfo.Width, _imageInfo.Height);
                _skiaScene.Render(canvas);
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // A finished tutorial is reset once the user has left it, and the flag is cleared so
            // later disappearances do not reset it again.
            if (_finished)
            {
                _finished = false;
                Reset();
            }
        }

        protected virtual void Reset()
        {
            _skiaRenderer?.Reset();
            // A renderer reset can change the selection, so SelectedPoint is re-announced along
            // with a repaint.
            RaisePropertyChanged(() => SelectedPoint);
            RaisePropertyChanged(() => Redraw);
        }

        protected override Task OnFinish()
        {
            _finished = true;
            return base.OnFinish();
        }

        protected void OnTap(SKPoint viewPoint)
        {
            if (!TapEnabled)
                return;

            // The old index is compared after the renderer handles the tap, so notifications go
            // out only when the tap changed the selected point; a tap on empty space raises
            // nothing.
            int oldSelectedIndex = SelectedPoint;

            // Tap positions arrive in view coordinates and are mapped into the scene's canvas
            // space before the renderer sees them.
            var point = _skiaScene.GetCanvasPointFromViewPoint(viewPoint);

            _skiaRenderer.OnDrawingTapped(point);

            if (oldSelectedIndex != SelectedPoint)
            {
                RaisePropertyChanged(() => SelectedPoint);
                RaisePropertyChanged(() => Redraw);
            }
        }

        private void OnCanvasResizedCommand(int width, int height) => Reset(width, height);

        protected virtual void Reset(int width, int height)
        {
            // The null-conditional call makes a resize before setup or after cleanup do nothing.
            _skiaScene?.Reset(width, height, false);
        }
    }
}
