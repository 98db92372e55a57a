/*
 * Shows a cut-and-fill surface for a measurement result and lets the user move the cut level that
 * splits it. Initialize starts a background build of the surface model from Parameter.Parent,
 * applies the stored level, and closes the screen behind an error dialog when the model has no
 * vertices. The zero-cut, zero-fill, net-zero and typed-input commands each set a new level on
 * SurfaceModelControl and raise CutLevelSet with it, so a listener can follow every change made
 * here. Close writes the current level back to the parent result and marks it as changed when it
 * differs from the stored one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.SurfaceMesh;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Buffers.Text;
using SolsaVel.Core.ViewModels;
using BravaFen;
using SolsaVel.Core.GarneRio.Models;


namespace SolsaVel.Core.ViewModels.Measurement
{
    public class MeasurementCutAndFillViewModel : BaseViewModel<MeasurementCutAndFillViewModelParameter>
    {
        private readonly IBrowserService _browserService;
        private readonly ISaveStateService _saveStateService;

        /// <summary>
        /// Source for the net-zero calculation; each new net-zero request cancels the previous one,
        /// and a finishing view cancels the last.
        /// </summary>
        private CancellationTokenSource _cancellationSource;
        private SurfaceModel _surfaceModelControl;
        private bool _isBusy;
        
        private IMvxCommand _zeroVolumeCommand;
        private IMvxCommand _zeroFillCommand;
        private IMvxCommand _zeroCutCommand;
        private IMvxAsyncCommand _setCutLevelCommand;
        private IMvxAsyncCommand _onHelpCommand;

        public MeasurementCutAndFillViewModel(IMvxNavigationService navigationService, IBrowserService browserService, ISaveStateService saveStateService) : base(navigationService)
        {
            _browserService = browserService;
            _saveStateService = saveStateService;
        }

        protected override bool CloseOnRestoreFromProcessDeath => true;

        public SurfaceModel SurfaceModelControl
        {
            get => _surfaceModelControl;
            set => SetProperty(ref _surfaceModelControl, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public IMvxCommand ZeroVolumeCommand => _zeroVolumeCommand 
            ??= new MvxAsyncCommand(OnZeroVolume);

        public IMvxCommand ZeroFillCommand => _zeroFillCommand 
                                              ?? (_zeroFillCommand = new MvxAsyncCommand(OnZeroFill));

        public IMvxCommand ZeroCutCommand => _zeroCutCommand 
                                               ?? (_zeroCutCommand = new MvxAsyncCommand(OnZeroCut));

        public IMvxAsyncCommand SetCutLevelCommand => _setCutLevelCommand
                                                    ?? (_setCutLevelCommand = new MvxAsyncCommand(OnSetCutLevel));

        public IMvxAsyncCommand OnHelpCommand => _onHelpCommand 
            ?? (_onHelpCommand = new MvxAsyncCommand(OnHelpCommandTapped));

        /// <summary>
        /// Raised with the new cut level in metres whenever this view model sets it, including the
        /// stored level applied after the model is built.
        /// </summary>
        public event EventHandler<float> CutLevelSet;

        private bool _isMultiLayered;
        /// <summary>
        /// True when the parent does not report a single visible layer, including when there is no
        /// parent.
        /// </summary>
        public bool IsMultiLayered
        {
            get => _isMultiLayered;
            set => SetProperty(ref _isMultiLayered, value);
        }

        public override Task Initialize()
        {
            IsBusy = true;

            // The build is not awaited, so Initialize returns with IsBusy still true;
            // CaculateCutAndFill clears it when the build ends.
            Task.Run(CaculateCutAndFill);
            return base.Initialize();
        }

        private void CaculateCutAndFill()
        {
            // With no parent the lookup is null, GetValueOrDefault turns it into false, and the
            // screen is treated as multi-layered.
            IsMultiLayered = !(Parameter?.Parent?.HasSingleVisibleLayer()).GetValueOrDefault();
            // A failed build is only logged; SurfaceModelControl then stays null and the vertex
            // check below leads to the error dialog and close.
            try
            {
                SurfaceModelControl = new SurfaceModel(BravodexResultGLModelData.Create(SurfaceModel.RenderMode.CutFill, Parameter?.Parent, false));
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(MeasurementCutAndFillViewModel), $"Failed to create surface model: {ex}");
            }

            // Without a parent the level falls back to 0.
            var cutLevel = Parameter?.Parent?.CutAndFillLevel ?? default;

            SurfaceModelControl?.SetCutLevel(cutLevel);
            CutLevelSet?.Invoke(this, cutLevel);
            IsBusy = false;

            // Also true when the control, its model or its vertices are null, so both a failed
            // build and an empty one end here.
            if (SurfaceModelControl?.Model?.Vertices?.Any() is not true)
            {
                // This method runs on a worker thread started by Initialize, so the dialogs and
                // Close are moved to the main thread; the task is not awaited.
                _ = Task.Run(async () => await InvokeOnMainThreadAsync(async () =>
                {
                    TrackFailedGeneration();

                    // The missing-perimeter message is shown both when the parent has no perimeter
                    // layer and when there is no parent.
                    if (Parameter?.Parent?.HasPerimeterLayer() is not true)
                    {
                         await DialogService.ShowOkAsync(Localisation.Dialog_Surface_Error_Title,
                              Localisation.Dialog_Surface_Error_Body_No_Perimeter, DialogIcon.Error, Orientation.Vertical);
                    }
                    else
                    {
                         await DialogService.ShowOkAsync(Localisation.Dialog_Surface_Error_Title,
                             Localisation.Dialog_Surface_Error_Body, DialogIcon.Error, Orientation.Vertical);
                    }
                     
                     await Close();
                }));
            }
        }

        protected override Task Close()
        {
            // With no surface model the level used here is 0.
            var cutLevel = SurfaceModelControl?.CutLevel ?? default;
            // The level is written back and marked as changed only when it differs from the stored
            // value by more than float.Epsilon, so an unchanged level leaves the result untouched.
            if (Parameter?.Parent is not null && Math.Abs(Parameter.Parent.CutAndFillLevel - cutLevel) > float.Epsilon)
            {
                Parameter.Parent.CutAndFillLevel = cutLevel;
                _saveStateService?.MarkAsChanged(Parameter?.Parent);
            }

            return base.Close();
        }

        /// <inheritdoc />
        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Cancellation happens only when the view is finishing; otherwise a running net-zero
            // calculation is left alone.
            if (viewFinishing)
            {
                _cancellationSource?.Cancel();
                _cancellationSource = null;
            }
        }

        private async Task OnZeroCut()
        {
            // Set only by the confirm callback; if the dialog ends any other way it stays false
            // and the level is not changed.
            var doAction = false;
            await DialogService.ShowConfirmationCancelAsync(Localisation.Cut_Zero_Volume_Dialog_Title,
                Localisation.Cut_Zero_Volume_Dialog_Message, Localisation.Common_Yes,
                Localisation.Common_No, DialogIcon.None, () =>
                {
                    doAction = true;
                    return Task.CompletedTask;
                }, null, Orientation.Horizontal, confirmationButtonStyle: ButtonStyle.Positive);

            if (!doAction)
            {
                return;
            }

            AnalyticsService.Track(AnalyticsConstants.UserEvents.SetCutToZero);

            // The zero-cut action moves the level up to the surface's MaxHeight.
            var level = SurfaceModelControl.MaxHeight;
                SurfaceModelControl.SetCutLevel(level);
                CutLevelSet?.Invoke(this, level);
        }

        private async Task OnZeroFill()
        {
            var doAction = false;
            await DialogService.ShowConfirmationCancelAsync(Localisation.Fill_Zero_Volume_Dialog_Title,
                                        Localisation.Fill_Zero_Volume_Dialog_Message, Localisation.Common_Yes,
                                        Localisation.Common_No, DialogIcon.None, () =>
                                        {
                                            doAction = true;
                                            return Task.CompletedTask;
                                        }, null, Orientation.Horizontal, confirmationButtonStyle: ButtonStyle.Positive);

                                    if (!doAction)
                                    {
                                        return;
                                    }

                                    AnalyticsService.Track(AnalyticsConstants.UserEvents.SetFillToZero);
                                    // Mirrors OnZeroCut, but the level moves down to MinHeight.
                                    var level = SurfaceModelControl.MinHeight;
                                    SurfaceModelControl.SetCutLevel(level);
                                    CutLevelSet?.Invoke(this, level);
        }

        private async Task OnZeroVolume()
        {
            var surfaces = SurfaceModelControl?.Model?.Surfaces;
            // Refused only when there are no surfaces to read or more than one; a single surface
            // continues to the confirmation.
            if (surfaces is null || SurfaceModelControl.Model.Surfaces.Count > 1)
            {
                await DialogService.ShowOkAsync(Localisation.Cut_Fill_Net_Zero_Multi_Surface_Dialog_Title,
                    Localisation.Cut_Fill_Net_Zero_Multi_Surface_Dialog_Body, DialogIcon.None, Orientation.Vertical);

                return;
            }

            var doAction = false;
            await DialogService.ShowConfirmationCancelAsync(Localisation.Net_Zero_Volume_Dialog_Title,
                Localisation.Net_Zero_Volume_Dialog_Message, Localisation.Common_Yes,
                Localisation.Common_No, DialogIcon.None, () =>
                {
                    doAction = true;
                    return Task.CompletedTask;
                },  null, Orientation.Horizontal, confirmationButtonStyle: ButtonStyle.Positive);

            if (!doAction)
            {
                return;
            }

            AnalyticsService.Track(AnalyticsConstants.UserEvents.SetNetToZero);
            
            // Cancelling before replacing the source signals any earlier calculation still in
            // flight, so only the latest request owns the live token.
            _cancellationSource?.Cancel();
            _cancellationSource = new CancellationTokenSource();

            var volume = await SurfaceModelControl.Model.CalculageNetZeroVolume(_cancellationSource.Token);

            SurfaceModelControl.SetCutLevel(volume.CutLevel);
            CutLevelSet?.Invoke(this, volume.CutLevel);
        }

        private async Task OnSetCutLevel()
        {
            // The stored level is in metres; it is shown in the user's depth units with the "F"
            // format, so 1.5 displays as 1.50 with the current culture's decimal separator.
            var cutLevel = MeasuringUnitsSettings.FromMetreToDepthUnitValue(SurfaceModelControl.CutLevel);

            var result = await DialogService.ShowUnitUpdateInput(Localisation.Measurement_CutAndFill_Level_Set, cutLevel.ToString("F"));
            // Parsed with the current culture to match the formatting above; unparsable input,
            // including null, is logged and leaves the level unchanged.
            if (!float.TryParse(result, NumberStyles.Float, CultureInfo.CurrentCulture, out var cutLevelMeters))
            {
                Logger.Singleton.Error(nameof(MeasurementCutAndFillViewModel), $"Failed to parse Depth input value of {result} to a valid float");
                return;
            }

            // The parsed value is still in depth units here; it is only converted to metres on the
            // next step.
            AnalyticsService.Track(AnalyticsConstants.UserEvents.SetCutLevelViaDialog, (AnalyticsConstants.Properties.LevelProperty, cutLevelMeters));
            
            cutLevelMeters = MeasuringUnitsSettings.FromDepthUnitValueToMetre(cutLevelMeters);
            SurfaceModelControl?.SetCutLevel(cutLevelMeters);
            
            CutLevelSet?.Invoke(this, cutLevelMeters);
        }

        private void TrackFailedGeneration()
        {
            var pointsCount = 0;
            var depth = 0d;
            // Point count and vertical spread stay 0 when there are no points.
            if (Parameter?.Parent?.Result?.Points?.Any() == true)
            {
                pointsCount = Parameter.Parent.Result.Points.Count;
                // The spread is the range of the third coordinate: points at heights 2.0 and 5.5
                // give 3.5.
                depth = Parameter.Parent.Result.Points.Max(x =>x.XYZ[2]) - Parameter.Parent.Result.Points.Min(x => x.XYZ[2]);
            }

            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenCutAndFilLViewFailed, (AnalyticsConstants.Properties.PointsProperty, pointsCount), (AnalyticsConstants.Properties.ElevationProperty, depth));
        }
        
        private Task OnHelpCommandTapped() => _browserService.OpenBrowser(BrowserService.CutAndFillHelpUrl);
    }
}
