/*
 * Shows a measurement's surface as a depth render and lets the user read and change the cut depth
 * level stored on the parent measurement. Initialize starts CalculateDepth on a background task,
 * which builds the SurfaceModel, applies the stored level and raises DepthLevelSet. If the model
 * has no vertices, an error dialog is shown and the screen closes. OnSetDepthLevel lets the user
 * type a new level in display units, which is converted to metres before it is applied. Close
 * writes the final cut level back to the parent and marks it changed only when the value differs.
 */
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SurfaceMesh;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using ZalleVik;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Measurement
{

    public class MeasurementDepthViewModel : BaseViewModel<MeasurementDepthViewModelParameter>
    {
        #region Private Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IBrowserService _browserService;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ISaveStateService _saveStateService;

        #endregion

        #region Constructors

        public MeasurementDepthViewModel(IMvxNavigationService navigationService, IBrowserService browserService, ISaveStateService saveStateService) : base(navigationService)
        {
            _browserService = browserService;
            _saveStateService = saveStateService;
        }

        #endregion
        
        #region Properties
        
        protected override bool CloseOnRestoreFromProcessDeath => true;
        private SurfaceModel _surfaceModelControl;
        public SurfaceModel SurfaceModelControl 
        { 
            get => _surfaceModelControl;
            set => SetProperty(ref _surfaceModelControl, value);
        }
        private bool _isBusy;
        public bool IsBusy 
        { 
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        private IMvxAsyncCommand _setDepthLevelCommand;
        public IMvxAsyncCommand SetDepthLevelCommand => _setDepthLevelCommand ?? (_setDepthLevelCommand = new MvxAsyncCommand(OnSetDepthLevel));
        private IMvxAsyncCommand _onHelpCommand;
        public IMvxAsyncCommand OnHelpCommand => _onHelpCommand ?? (_onHelpCommand = new MvxAsyncCommand(OnHelpCommandTapped));
        
        #endregion

        #region Events
        
        public event EventHandler<float> DepthLevelSet;
        
        #endregion
        
        /// <summary>
        /// The depth calculation is not awaited, so initialization completes while the model
        /// builds. IsBusy is set first and cleared by CalculateDepth once the level is applied.
        /// </summary>
        public override Task Initialize()
        {
            IsBusy = true;
            Task.Run(CalculateDepth);
            return base.Initialize();
        }

        private void CalculateDepth()
        {
            // Greyscale is OR-ed in as an extra flag on the depth mode rather than replacing it,
            // so the render stays a depth render.
            var mode = SurfaceModel.RenderMode.Depth;
            if (AppDeviceSettings.ShowSurfaceInGreyscale) mode |= SurfaceModel.RenderMode.Greyscale;
            // A failed build is only logged. SurfaceModelControl then stays unset, and the vertex
            // check below takes the error path.
            try
            {
                SurfaceModelControl = new SurfaceModel(BravodexResultGLModelData.Create(mode, Parameter?.Parent));
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(MeasurementDepthViewModel), $"Failed to create surface model: {ex}");
            }
            // A missing parameter or parent gives level 0, which is still applied and announced so
            // listeners start from a defined value.
            var level = Parameter?.Parent?.DepthLevel ?? 0;
            SurfaceModelControl?.SetCutLevel(level);
            DepthLevelSet?.Invoke(this, level);
            IsBusy = false;
            // This check covers both a null model and a model with no vertices. The dialog and
            // Close run on the main thread inside a Task.Run that is not awaited, so
            // CalculateDepth returns at once.
            if (!(SurfaceModelControl?.Model?.Vertices?.Any() ?? false))
            {
                Task.Run(() => InvokeOnMainThreadAsync(async () =>
                {
                    TrackFailedGeneration();
                    // A parent without a perimeter layer gets its own message, separate from other
                    // generation failures.
                    if (!(Parameter?.Parent?.HasPerimeterLayer() ?? false))
                    {
                        await DialogService.ShowOkAsync(Localisation.Dialog_Surface_Error_Title, Localisation.Dialog_Surface_Error_Body_No_Perimeter, DialogIcon.Error);
                    }
                    else
                    {
                        await DialogService.ShowOkAsync(Localisation.Dialog_Surface_Error_Title, Localisation.Dialog_Surface_Error_Body, DialogIcon.Error);
                    }
                    await Close();
                }));
            }
        }

        protected override Task Close()
        {
            // With no surface model the level falls back to 0, which is then compared with the
            // stored level like any other value.
            var level = SurfaceModelControl?.CutLevel ?? 0;
            // The float.Epsilon test skips the write and the change mark when nothing moved. For
            // example, a stored level of 1.5 and a cut level of 1.5 leave the parent untouched.
            if ((Parameter?.Parent != null) && (MathF.Abs(Parameter.Parent.DepthLevel - level) > float.Epsilon))
            {
                Parameter.Parent.DepthLevel = level;
                _saveStateService?.MarkAsChanged(Parameter?.Parent);
            }
            return base.Close();
        }
        
        private async Task OnSetDepthLevel()
        {
            var units = MeasuringUnitsSettings.LinearId;
            var unit = Units.FindLinearWithID(units);
            // The cut level is held in metres. The dialog shows it in the user's depth unit, using
            // the "F" fixed-point format of the current culture.
            float levelSource = MeasuringUnitsSettings.FromMetreToDepthUnitValue(SurfaceModelControl.CutLevel);
            var result = await DialogService.ShowUnitUpdateInput(
                Localisation.Measurement_Depth_Level_Set,
                levelSource.ToString("F", CultureInfo.CurrentCulture));
            // Parsing uses the same culture as the display, so a decimal comma shown in the dialog
            // parses back. Null, empty or invalid input is logged and leaves the level unchanged.
            if (!float.TryParse(result, NumberStyles.Float, CultureInfo.CurrentCulture, out var level))
            {
                Logger.Singleton.Error(nameof(MeasurementDepthViewModel), $"Failed to parse Depth input value of {result} to a valid float");
                return;
            }
                
            // The value is converted back to metres, the unit SetCutLevel receives and Close later
            // stores in the parent's DepthLevel.
            level = MeasuringUnitsSettings.FromDepthUnitValueToMetre(level);
            SurfaceModelControl?.SetCutLevel(level);
            DepthLevelSet?.Invoke(this, level);
            AnalyticsService.Track(AnalyticsConstants.UserEvents.SetDepthViaDialog,
                (AnalyticsConstants.Properties.LevelProperty, level));
        }
        
        /// <summary>
        /// Reports the point count and the elevation span of the result's points: the largest Z
        /// (XYZ[2]) minus the smallest. For example, Z values of 0.5, 1.2 and 2.0 give 1.5. Both
        /// values stay 0 when there are no points.
        /// </summary>
        private void TrackFailedGeneration()
        {
            var points = 0;
            var diff = 0.0;
            if (Parameter?.Parent?.Result?.Points?.Any() ?? false)
            {
                points = Parameter.Parent.Result.Points.Count;
                diff = Parameter.Parent.Result.Points.Max(x => x.XYZ[2]) - Parameter.Parent.Result.Points.Min(x => x.XYZ[2]);
            }
        
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedDepthViewFailed, 
                (AnalyticsConstants.Properties.PointsProperty, points),
                (AnalyticsConstants.Properties.ElevationProperty, diff));
        }

        private Task OnHelpCommandTapped() => _browserService.OpenBrowser(BrowserService.AddDepthHelpUrl);
    }
}
