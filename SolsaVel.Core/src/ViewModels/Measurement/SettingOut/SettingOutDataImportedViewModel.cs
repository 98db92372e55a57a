/*
 * Shows a Skia preview of a SettingOutModel's points and starts measuring from it. Prepare turns
 * the point data into Targets for a SettingOutPreviewRenderer, wraps that in a SkiaSceneExtended,
 * and raises Redraw on every animation tick. The canvas draw, resize and double-tap commands
 * forward to the scene, resetting it to a canvas size. OnStart saves the model with a new LastUsed
 * time, builds Targets with computed radii, and either returns them at once when the compass is
 * unsupported or passes them to SettingOutIntroViewModel.
 */
using System.Windows.Input;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Strings;
using CanvasDoubleTapCommand = MvvmCross.Commands.IMvxCommand;
using CanvasDrawCommand = MvvmCross.Commands.IMvxCommand<System.Tuple<SkiaSharp.SKCanvas, SkiaSharp.SKImageInfo>>;
using CanvasResizeCommand = MvvmCross.Commands.IMvxCommand<System.Tuple<int, int>>;
using SolsaVel.Core.Models;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.CSV;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SkiaSharp;

namespace SolsaVel.Core.ViewModels.Measurement.SettingOut
{
    /// <summary>
    /// Returns the prepared List&lt;Target&gt; to the caller when the compass step is skipped.
    /// </summary>
    public class SettingOutDataImportedViewModel : BaseViewModelReturn<SettingOutModel, List<Target>>, ISkiaViewModel
    {
        readonly IBrowserService _browserService;
        readonly ISettingOutService _settingOutService;
        readonly ICompassService _compassService;
        SettingOutPreviewRenderer _skiaRenderer;

        public SettingOutDataImportedViewModel(IMvxNavigationService navigationService, IBrowserService _browserService,
            ISettingOutService _settingOutService,
            ICompassService _compassService)
            : base(navigationService)
        {
            this._browserService = _browserService;
            this._settingOutService = _settingOutService;
            this._compassService = _compassService;
        }

        // Override Properties
        protected override bool CloseOnRestoreFromProcessDeath => true;

        public string Title => Localisation.Setting_Out_Preview_Title;

        public string MainText => Localisation.Setting_Out_Import_Successful;

        private ICommand _startMeasuringCommand;
        public ICommand StartMeasuringCommand => _startMeasuringCommand ??=
            new MvxAsyncCommand(OnStart);
        #region Skia drawing related

        public GestureMode GestureMode => GestureMode.Camera;
        SkiaSceneExtended _skiaScene;
        public SkiaSceneExtended SkiaScene
        {
            set => SetProperty(ref _skiaScene, value);
            get => _skiaScene;
        }

        private CanvasDrawCommand _canvasDrawCommand;
        public CanvasDrawCommand CanvasDrawCommand => _canvasDrawCommand ??=
            new MvxCommand<Tuple<SKCanvas, SKImageInfo>>((t) => OnCanvasDraw(t.Item1, t.Item2));

        private CanvasResizeCommand _canvasResizeCommand;
        public CanvasResizeCommand CanvasResizeCommand => _canvasResizeCommand ??=
            new MvxCommand<Tuple<int, int>>((t) => OnCanvasResize(t.Item1, t.Item2));

        private CanvasDoubleTapCommand _canvasDoubleTapCommand;
        public CanvasDoubleTapCommand CanvasDoubleTapCommand => _canvasDoubleTapCommand ??=
            new MvxCommand(OnCanvasDoubleTap);

        /// <summary>
        /// No single-tap handling is offered on this screen.
        /// </summary>
        public IMvxCommand<SKPoint> CanvasSingleTapCommand => null;

        private ICommand _helpCommand;
        public ICommand HelpCommand => _helpCommand ??= new MvxAsyncCommand(OnHelp);
        Task OnHelp()
            => _browserService.OpenBrowser(BrowserService.LayoutModeAboutUrl);

        /// <summary>
        /// The value never changes; only the PropertyChanged notifications raised for it tell the
        /// view to draw again.
        /// </summary>
        public bool Redraw => true;


        #endregion

        /// <summary>
        /// Prepare is used to pass data to this view model.
        /// </summary>
        public override void Prepare(SettingOutModel parameter)
        {
            base.Prepare(parameter);

            // Create skia image 
            _skiaRenderer = new SettingOutPreviewRenderer(
                parameter.PointData.Select(
                    x => new Target
                    {
                        X = x.X,
                        Y = x.Y,
                        Unit = x.Unit,
                        RadiusSize = x.RadiusSizePreset
                    }).ToList());
            // Each animation tick asks the view to redraw.
            _skiaRenderer.OnAnimationTick += (sender, args) => RaisePropertyChanged(() => Redraw);

            // Setup skia scene golden values
            _skiaScene = new SkiaSceneExtended(_skiaRenderer)
            {
                MaxScale = 300000,
                MinScale = 150,
                SkiaGestureMode = GestureMode.Camera
            };
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            // The renderer is disposed only when the view is finishing, not when it is just torn
            // down to be recreated.
            if (viewFinishing)
                _skiaRenderer?.Dispose();
        }

        public override void ViewAppearanceChanged()
        {
            base.ViewAppearanceChanged();
            // Rebuilds the renderer's theming after an appearance change, then forces a redraw so
            // the new theme shows.
            _skiaRenderer?.RebuildTheming();
            RaisePropertyChanged(()=>Redraw);
        }
        
        async Task OnStart()
        {
            // Set before saving so the new time is stored with the model.
            Parameter.LastUsed = DateTime.UtcNow;

            await _settingOutService.SaveSettingOutModelAsync(Parameter);

            // Recalculate Point Radius size for Rich APP
            var targets = Parameter
                .PointData
                .Select(x =>
                {
                    // Radius is computed from the preset and unit, while the preview renderer
                    // built in Prepare was given no radius.
                    var target = new Target
                    {
                        X = x.X,
                        Y = x.Y,
                        Radius = SettingOutConversionHelper.CalculateRadius(x.RadiusSizePreset, x.Unit),
                        RadiusSize = x.RadiusSizePreset,
                        Unit = x.Unit
                    };
                    target.SetUnit(x.Unit, true);
                    return target;
                }).ToList();

            // Without a compass the targets go back to the caller right away through
            // DoReturn(false), and the intro screen is skipped.
            if (!_compassService.IsSupported)
            {
                Logger.Singleton.Warn("SettingOutDataImportedViewModel", "Compass not supported on this device, skipping phone alignment process");
                Result = new List<Target>();
                Result.AddRange(targets);
                DoReturn(false);
                return;
            }

            await NavigationService.Navigate<SettingOutIntroViewModel, List<Target>>(targets);
        }

        private void OnCanvasDraw(SKCanvas canvas, SKImageInfo info)
        {
            // Drawing does nothing until Prepare has created the renderer.
            if (_skiaRenderer == null) return;

            // The canvas size is stored before rendering; double-tap later reuses this size to
            // reset the scene.
            _skiaRenderer.ImageInfo = info;

            _skiaScene.Render(canvas);
        }

        private void OnCanvasResize(int width, int height) => Reset(width, height);
        private void OnCanvasDoubleTap()
        {
            // A double tap can arrive before Prepare has created the renderer.
            if (_skiaRenderer == null) return;

            // Resets the scene to the size of the last drawn canvas, which is zero before any
            // draw.
            Reset(_skiaRenderer.ImageInfo.Width, _skiaRenderer.ImageInfo.Height);
        }

        protected virtual void Reset(int width, int height)
        {
            _skiaScene?.Reset(width, height, false);
        }
    }
}
