/*
 * Loads, clears and rebuilds the current measurement result, and keeps the renderer, the ribbon
 * and bound properties in step with it. LoadMeasurement moves to the main thread and hands the
 * result to ProcessResult. ProcessResult stores it in CurrentSkiaResult, passes it to the
 * measurement controller, picks the starting layer and raises change notifications. Message
 * handlers for units, layers, labels, background, tips and floor plan each redraw or rebuild the
 * same shared result. The rest covers tap selection and ribbon visibility, serialized background
 * autosave, crash recovery from autosaves, the deep-link finish dialog and starting a new room
 * from a selected door.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BravaFen;
using SytaRia.Model;
using SytaRia.Model.Outputs.Walls;
using SolsaVel.Core.Audio;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.DeepLink;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.SurfaceMesh;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.RibbonState;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Measurement.Models;
using SolsaVel.Core.ViewModels.OnBoarding;
using SolsaVel.Core.ViewModels.Settings;
using Microsoft.Maui.ApplicationModel;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using SkiaScene;
using SkiaSharp;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public partial class MeasurementModeViewModel : BaseSkiaViewModel, ISkiaResultViewModel, IRibbonView, IRibbonViewModel, IRibbonFile, IRibbonEdit, IRibbonEditBasic, IRibbonLayers, IRibbonFloor
    {
        /// <summary>
        /// Makes the given result current and resets view state around it; a null result is allowed
        /// and leaves the screen with no result and layer 0.
        /// </summary>
        private void ProcessResult(MeasurementResult result)
        {
            CanSave = true;
            EmptyResultsHintText = string.Empty;
            // POI IDs are kept in a static collection on SkiaLibUtils, so they are emptied here
            // before the new result is drawn.
            SkiaLibUtils.All_POI_IDs.Clear();

            CurrentSkiaResult = result;
            _skiaMeasurementController.SetResult(CurrentSkiaResult);

            // Default to first floor in scene so users don't have to dig for where scene is on import
            var layer = result?.Visible == true
                ? 0
                : (result?.Layers?.IndexOf(x => x?.Visible == true) ?? -1) + 1;

            // Layer 0 means the whole result is shown; otherwise the first visible layer is
            // chosen, shifted by one. If Layers[2] is the first visible layer, SelectedLayer is 3.
            // A null result or null Layers gives -1 + 1 = 0.
            SelectedLayer = layer;
            // The same layer index is also written onto the result itself, but only when there is
            // a result.
            if (CurrentSkiaResult != null) CurrentSkiaResult.SelectedLayer = layer;

            SetWarnings(CurrentSkiaResult);
            RefreshRibbonItems();
            Renderer?.Invalidate();

            // Redraw entire screen will analytics marker categories, ruler sizes, etc.
            CalculateDistanceValues();
            // Distances are calculated before Reset so the reset view works with up-to-date
            // values.
            Reset();
            // The notifications run on a background task that is not awaited, so ProcessResult
            // stays synchronous and they may arrive after it returns.
            Task.Run(async () =>
            {
                await RaisePropertyChanged(() => ProjectionMode);
                await RaisePropertyChanged(() => GestureMode);
                await RaisePropertyChanged(() => CurrentSkiaResult);
                await RaisePropertyChanged(() => Redraw);
            });
        }

        /// <summary>
        /// The result is set to null first, so SetWarnings and the controller below both receive
        /// null and drop their state for the old result.
        /// </summary>
        private async Task ClearResult()
        {
            CanSave = false;
            CurrentSkiaResult = null;

            Ribbon?.Close();

            // Clear result out of all systems
            SetWarnings(CurrentSkiaResult);
            // With no result loaded, the fixed app title and the empty-screen hint are shown
            // again.
            Title = "Bravodex";
            EmptyResultsHintText = Localisation.Measurement_Mode_Draw_Section_Measurement_Hint;

            _skiaMeasurementController.SetResult(CurrentSkiaResult);
            RefreshRibbonItems();
            Renderer?.Invalidate();

            await RaisePropertyChanged(() => ProjectionMode);
            await RaisePropertyChanged(() => GestureMode);
            await RaisePropertyChanged(() => CurrentSkiaResult);
            await RaisePropertyChanged(() => Redraw);
        }

        /// <summary>
        /// The import's SaveThenClear flag decides whether this load replaces _mostRecentLoad. When
        /// it is set, the earlier most-recent load is kept (unless there was none), and the
        /// imported measurement is saved straight away.
        /// </summary>
        private async void OnMeasurementImported(object sender, TransferImportEventArgs args)
        {
            await LoadMeasurement(args.Measurement, !args.SaveThenClear);

            // Save existing measurement then clear so we don't have to ask. This logic is only used within floorprint widget
            if (args.SaveThenClear)
            {
                await OnSaveMeasurement(SaveTypeEnum.Save, args.Measurement);
            }

            // The transfer service is told the import is done and the busy state is lifted,
            // whether or not a save took place.
            _transferService.ProcessImportCompleted();
            IsBusy = false;
        }

        private void OnImportStarted(object sender, TransferImportProgressEventArgs args)
        {
            ImportInProgress = true;
        }

        /// <summary>
        /// Single imports only clear ImportInProgress. After a multi import, the screen goes back
        /// to the last measurement recorded in _mostRecentLoad, or to a fresh Initialize when none
        /// was ever loaded.
        /// </summary>
        private async void OnImportEnded(object sender, TransferImportProgressEventArgs args)
        {
            ImportInProgress = false;

            // We don't really update when we import singular results. Might be a better idea to have that happen, but on 
            // our side and not the client. And only when the client has started a multi import process.
            if (!args.IsMulti)
            {
                return;
            }

            // Load most recent & reset after 
            if (_mostRecentLoad == null)
            {
                await Initialize();
            }
            else
            {
                await LoadMeasurement(_mostRecentLoad);
            }

        }

        /// <summary>
        /// The ribbon is closed before navigating so it is not left open behind the settings
        /// screen.
        /// </summary>
        private Task ShowSettings()
        {
            Ribbon?.Close();
            return NavigationService.Navigate<SettingsViewModel>();
        }

        private Task OnShowHelp()
        {
            return NavigationService.Navigate<MeasurementHelpViewModel>();
        }

        /// <summary>
        /// Turns the help screen's choice into an action; any value not matched falls through to a
        /// completed task that does nothing.
        /// </summary>
        private Task OnHelpViewModelReturn(ViewModelResultMessage message)
        {
            var result = message.GetResult<MeasurementHelpResult>();
            switch (result)
            {
                case MeasurementHelpResult.LearnBasics:
                    return _appStartupService.GoToCurrentStage();
                case MeasurementHelpResult.Paths:
                    return NavigationService.Navigate<OnBoardingPathsViewModel, OnBoardingViewModelParameter>(new OnBoardingSetStageViewModelParameter { LaunchedFromHelpMenu = true, Stage = OnBoardingSettings.Stage.Paths });
                case MeasurementHelpResult.Support:
                    // The support email category is Device when no result is loaded and
                    // Measurement when one is.
                    return NavigationService.Navigate<SupportEmailViewModel, SupportCategory>(CurrentSkiaResult == null ? SupportCategory.Device : SupportCategory.Measurement);
                case MeasurementHelpResult.HelpCenter:
                    return _browserService.OpenBrowser(BrowserService.HelpCenterUrl);
                case MeasurementHelpResult.Tutorial:
                    return _browserService.OpenBrowser(BrowserService.TutorialUrl);
                case MeasurementHelpResult.ScreenGuide:
                    // The screen guide interaction is raised from a background task rather than
                    // inline.
                    return Task.Run(() =>
                    {
                        ShowScreenGuideInteraction?.Raise();
                    });
                case MeasurementHelpResult.UserGuide:
                    return _browserService.OpenBrowser(BrowserService.UserGuideUrl);
                default:
                    return Task.CompletedTask;
            }

        }

        /// <summary>
        /// Rebuilds the scene for a new canvas size. With a camera renderer, the saved view sets
        /// its orientation; otherwise the 2D scene is rotated to the saved view's default for the
        /// current projection mode, or 0 with no saved view.
        /// </summary>
        protected override void Reset(int width, int height)
        {
            _skiaScene.Reset(width, height);
            if (CameraRenderer != null) CameraRenderer?.SetOrientation(CurrentSavedViewInformation);
            else _skiaScene.Rotate(CurrentSavedViewInformation?.GetDefaultRotation(ProjectionMode) ?? 0);

            // Any camera state cached while switching renderers is applied once and then dropped,
            // so a later Reset does not restore it again.
            CameraRenderer?.RestoreFromBundle(_cachedCameraStateForRendererSwitching);
            // Blank out the cache
            _cachedCameraStateForRendererSwitching = null;
        }

        /// <summary>
        /// Applies a loaded measurement. overrideMostRecent false keeps an existing _mostRecentLoad
        /// and only fills it when it is null.
        /// </summary>
        private async Task LoadMeasurement(MeasurementLoadResult measurement, bool overrideMostRecent = true)
        {
            if (measurement == null)
            {
                Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Trying to load a null measurement.");
                return;
            }

            // Mode is set before the main-thread work, so ProcessResult and the code after it see
            // the new mode.
            Mode = measurement.Mode;
            await InvokeOnMainThreadAsync(() =>
            {
                _mostRecentLoad = overrideMostRecent ? measurement : _mostRecentLoad ?? measurement;

                var result = measurement.Result;
                ProcessResult(result);
                // This runs after ProcessResult and prefers the cached camera over the stored view
                // information.
                CurrentSavedViewInformation = measurement.CachedCamera ?? measurement.ViewInformation;

                if (measurement.IsSurface)
                {
                    // Surface measurements also get a surface model built from the same result in
                    // normal render mode; the null-forgiving operator assumes a surface load
                    // always carries a result.
                    SurfaceModelControl = new SurfaceModel(BravodexResultGLModelData.Create(SurfaceModel.RenderMode.Normal, result!));
                }
            });
        }

        /// <summary>
        /// Recomputes the derived data of the current result and redraws, clearing selection unless
        /// told otherwise; with no result it still redraws and refreshes the ribbon.
        /// </summary>
        public void RebuildSkiaResult(bool clearSelection = true)
        {
            if (CurrentSkiaResult != null)
            {
                Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Rebuilding Skia Result");

                // The specific result is computed first because both warning calls take it as
                // input; each layer below gets the same three steps in the same order.
                CurrentSkiaResult.SpecificResult = _resultHandler.GetSpecificResult(CurrentSkiaResult.Result, CurrentSkiaResult.Mode);
                CurrentSkiaResult.Warnings = _resultHandler.GetWarnings(CurrentSkiaResult.Result, CurrentSkiaResult.SpecificResult);
                CurrentSkiaResult.ConsolidatedWarnings = _resultHandler.GetConsolidatedWarnings(CurrentSkiaResult.Result, CurrentSkiaResult.SpecificResult);

                // A null Layers collection is treated as empty, so only the top-level result is
                // rebuilt.
                foreach (var layer in CurrentSkiaResult.Layers ?? new List<MeasurementResultLayer>())
                {
                    layer.SpecificResult = _resultHandler.GetSpecificResult(layer.Result, layer.Mode);
                    layer.Warnings = _resultHandler.GetWarnings(layer.Result, layer.SpecificResult);
                    layer.ConsolidatedWarnings = _resultHandler.GetConsolidatedWarnings(layer.Result, layer.SpecificResult);
                }

                SetWarnings(CurrentSkiaResult);
                // The controller gets the rebuilt result only after warnings are set, so it works
                // with fresh derived data.
                _skiaMeasurementController.SetResult(CurrentSkiaResult);
                
            }

            if (clearSelection) ClearSkiaSelectionState();

            Renderer?.Invalidate();
            // These notifications are not awaited.
            RaisePropertyChanged(() => CurrentSkiaResult);
            RaisePropertyChanged(() => Redraw);

            RefreshRibbonItems();

            Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Rebuilt Skia Result");
        }

        private void OnMeasurementUnitsChangedMessage(MeasuringUnitsChangedMessage a)
        {
            OnMeasurementUnitsChanged();
        }

        /// <summary>
        /// Re-applies unit-dependent display: surface colour mode, contours, ribbon, distances and
        /// redraw.
        /// </summary>
        private void OnMeasurementUnitsChanged()
        {
            if (SurfaceModelControl != null)
            {
                var mode = SurfaceModelControl.Mode;
                // The Greyscale flag follows the setting: it is added when the setting is on and
                // removed when off. Normal|Greyscale with the setting off becomes Normal, and
                // other flags are kept.
                if (AppDeviceSettings.ShowSurfaceInGreyscale) mode |= SurfaceModel.RenderMode.Greyscale;
                else if (mode.HasFlag(SurfaceModel.RenderMode.Greyscale)) mode &= ~SurfaceModel.RenderMode.Greyscale;
                SurfaceModelControl.Mode = mode;
                SurfaceModelControl.Refresh();
            }


            // Contours are drawn only when already showing; clearing the backing field before the
            // toggle forces them to be drawn again.
            if (IsShowingContours)
            {
                // Force re-render of contours
                _isShowingContours = false;
                ToggleContoursView(true);
            }

            RefreshRibbonItems();
            Renderer?.Invalidate();

            // All items using units will need to be recalculated
            CalculateDistanceValues();

            RaisePropertyChanged(() => CurrentSkiaResult);
            RaisePropertyChanged(() => Redraw);
        }

        private void OnMeasurementFontSizeChangedMessage(DimensionLabelSizeChangedMessage a)
        {
            // Label sizes change the theme, so the theme is rebuilt before redrawing.
            Renderer?.RebuildTheming();
            RaisePropertyChanged(() => Redraw);
        }

        private void OnBackgroundToggleMessage(BackgroundToggleMessage message)
        {
            // Does nothing when no background is loaded; otherwise only its visibility changes.
            if (BackgroundRenderer?.Background == null) return;
            BackgroundRenderer.Background.Visible = message.ShouldBeVisible;
            RaisePropertyChanged(() => Redraw);
        }

        private void OnMeasurementLayersChangedMessage(MeasuringLayersChangedMessage a)
        {
            // A layer change rebuilds the whole result and clears the current selection.
            RebuildSkiaResult();
            RaisePropertyChanged(() => SelectedLayer);
            RaisePropertyChanged(() => Redraw);
        }

        private void OnMeasurementSelectedLayerChangedMessage(SelectedLayersChangedMessage message)
        {
            // The chosen layer is stored on both the view model and the result, the same pair that
            // ProcessResult keeps in step.
            SelectedLayer = message.SelectedLayer;
            CurrentSkiaResult.SelectedLayer = SelectedLayer;
            Renderer?.Invalidate();

            // RebuildSkiaResult invokes redraws, but we refresh ribbon with this
            RaisePropertyChanged(() => CurrentSkiaResult);
            RaisePropertyChanged(() => SelectedLayer);
            RaisePropertyChanged(() => Redraw);

            RefreshRibbonItems();
        }

        private void OnMeasurementTipsChangedMessage(MeasurementTipSettingsChangedMessage message)
        {
            // Warnings are re-applied to the current result so changed tip settings take effect.
            SetWarnings(CurrentSkiaResult);
        }

        /// <summary>
        /// Switches the display to a 2D plan: volume and contour views are toggled if showing, then
        /// the renderer is set up before the scene is built and given drawing data, and the
        /// projection is forced to plan view before Reset.
        /// </summary>
        private void OnFloorPlanToggleMessage(FloorPlanToggleMessage message)
        {
            if (IsShowingVolume) ToggleVolumeView();
            if (IsShowingContours) ToggleContoursView(true);
            SetupSkiaRenderer();
            BuildSkiaScene();
            Renderer.OnDrawingDataChanged(CurrentDrawingData);
            _skiaMeasurementController.SetProjectionMode(ProjectionModeEnum.PlanView);
            Reset();

            RefreshRibbonItems();

            RaisePropertyChanged(() => Redraw);
            RaisePropertyChanged(() => EmptyResultsHintText);
        }

        private async Task OnFinishDeepLinkMeasurement()
        {
            // The cancel wording is used when there is no result to return and the confirm wording
            // when there is. The body names the calling app only when AppApiName is not empty.
            var title = CurrentSkiaResult?.Result is null ?
                Localisation.App_Api_Cancel_Dialog_Title :
                Localisation.App_Api_Confirm_Dialog_Title;
            var body = CurrentSkiaResult?.Result is null ?
                string.IsNullOrEmpty(AppApiName) ? Localisation.App_Api_Cancel_Dialog_Body_Default : string.Format(Localisation.App_Api_Cancel_Dialog_Body_Custom, AppApiName) :
                string.IsNullOrEmpty(AppApiName) ? Localisation.App_Api_Confirm_Dialog_Body_Default : string.Format(Localisation.App_Api_Confirm_Dialog_Body_Custom, AppApiName);
            await _dialogService.ShowConfirmationCancelAsync(title, body,
                confirmationText: Localisation.Common_Yes,
                cancelText: Localisation.Common_Cancel,
                icon: DialogIcon.None,
                confirmationAction: async () =>
                {
                    IsBusy = true;
                    // The result and floor-plan data go to the deep-link service only when the
                    // user confirms; IsBusy is set for the length of that call.
                    await _deepLinkService.OnMeasurementFinished(CurrentSkiaResult, CurrentFloorPlanData);
                    IsBusy = false;
                },
                cancelAction: null, Orientation.Vertical, false, ButtonStyle.Positive);
        }

        /// <summary>
        /// Autosaves on a background task and returns at once; modes that BravodexModesHelper
        /// rejects are skipped.
        /// </summary>
        private void AutoSaveInBackground()
        {
            // Don't autosave while in these modes
            if (!BravodexModesHelper.CanAutosave(Mode)) return;

            Task.Run(async () =>
            {
                // AutoSaveLock lets only one autosave write at a time; a later call waits and then
                // saves whatever CurrentSkiaResult is when it gets the lock.
                await AutoSaveLock.WaitAsync();
                try
                {
                    Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Autosaving");
                        await _fileService.AutosaveMeasurement(CurrentSkiaResult, CameraRenderer?.Camera?.GetViewInformation());
                    Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Autosaved");
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, and the finally block releases the lock
                    // so later autosaves are not blocked.
                    Logger.Singleton.Error(nameof(MeasurementModeViewModel), $"Error trying to Autosave -> {ex.Message}");
                    Logger.Singleton.LogSilentException(ex);
                }
                finally
                {
                    AutoSaveLock.Release();
                }
            });
        }

        /// <summary>
        /// Passes the tap to the base and to the renderer, then reacts to changes in selection.
        /// </summary>
        public override bool OnTap(SKPoint viewPoint)
        {
            var prevSelection = TappableRenderer?.CurrentSelection;
            var prevRoomSelection = TappableRenderer?.CurrentRoomSelection;
            var prevLabelSelection = TappableRenderer?.CurrentLabelSelection;

            // Despite its name, this is true when anything was selected before the tap: a point,
            // edge or path index of 0 or more, or any renderer selection.
            var startedWithNoSelections = (SelectedPoint >= 0 || SelectedEdge >= 0 || SelectedPath >= 0 || prevSelection != null || prevRoomSelection != null || prevLabelSelection != null);

            var result = base.OnTap(viewPoint);

            // The renderer works in canvas coordinates, so the view point is converted through the
            // scene first.
            var point = _skiaScene.GetCanvasPointFromViewPoint(viewPoint);
            TappableRenderer?.OnDrawingTapped(point);

            // If renderer selection changes, unfocus any other selection (code picks first render selection if available)
            if (prevSelection != TappableRenderer?.CurrentSelection
                || prevRoomSelection != TappableRenderer?.CurrentRoomSelection
                || prevLabelSelection != TappableRenderer?.CurrentLabelSelection)
            {
                OnPointOrEdgeSelected();
                RaisePropertyChanged(() => Redraw);
            }


            // Close ribbon if canvas is touched
            if (!startedWithNoSelections
                && SelectedPoint < 0
                && SelectedEdge < 0
                && SelectedPath < 0
                && TappableRenderer?.CurrentSelection == null
                && TappableRenderer?.CurrentRoomSelection == null
                && TappableRenderer?.CurrentLabelSelection == null)
            {
                Ribbon?.Close();
            }

            return result;
        }

        /// <summary>
        /// After the base handling, shows or hides the floor ribbon to match renderer selection and
        /// refreshes edit-related bindings.
        /// </summary>
        protected override void OnPointOrEdgeSelected()
        {
            base.OnPointOrEdgeSelected();

            // Manage floor ribbon visibility
            if (CurrentEditMode == EditMode.None)
            {
                // This only applies outside edit modes. A selection opens the floor ribbon if it
                // is closed, no selection closes it if open, and with no renderer (HasSelection
                // null) neither happens.
                if ((TappableRenderer?.HasSelection ?? false) && !Ribbon.IsFloorRibbonOpen)
                {
                    Ribbon?.ShowRibbon(RibbonTypeEnum.Floor);
                }
                else if (TappableRenderer?.HasSelection == false && Ribbon.IsFloorRibbonOpen)
                {
                    Ribbon?.Close();
                }
            }

            RefreshRibbonItems();
            RaisePropertyChanged(() => CanFinishEditMode);
            RaisePropertyChanged(() => CanSplitPath);
            RaisePropertyChanged(() => CanJoinPath);
            RaisePropertyChanged(() => CanChangePath);
            RaisePropertyChanged(() => HasPathEditButton);

            // Extrapolated points in cross-section mode display a banner if they're selected or the edit start point.
            if (CurrentEditMode == EditMode.CrossSection)
            {
                // In cross-section mode the extrapolated-point hint appears when either the edit
                // start point or the selected point is extrapolated; the early return keeps that
                // hint, and every other path clears it.
                var editStart = GetEditStartPoint();
                var selected = GetSelectedPoint();
                if ((editStart != null && editStart.IsExtrapolatedPoint()) || (selected != null && selected.IsExtrapolatedPoint()))
                {
                    EditModeHintText = Strings.Localisation.Cross_Section_Extrapolated_Hint;
                    return;
                }
            }

            EditModeHintText = string.Empty;
        }

        protected override void SetProjectionMode(ProjectionModeEnum mode)
        {
            // No need for a material to track if they're in flat mode
            if (mode == ProjectionModeEnum.Free3D) _coachService.MarkFeatureAccessed(FeedbackType.Try3d);

            // The base call switches the projection first; the result is rebuilt afterwards for
            // the new mode.
            base.SetProjectionMode(mode);

            // Rebuild result will help clear existing surface mesh data
            RebuildSkiaResult();
        }

        private void ClearCrashRecovery() => AppDeviceSettings.HasCrashed = false;

        /// <summary>
        /// Runs only when the crashed flag is set: an error notice is shown first, then a restore
        /// is offered if any autosaves exist.
        /// </summary>
        private async Task RecoverFromCrashIfNeeded()
        {
            try
            {
                if (AppDeviceSettings.HasCrashed)
                {
                    // Yielding lets the caller continue before the dialogs start.
                    await Task.Yield();

                    await _dialogService.ShowOkAsync(Localisation.App_Restore_From_Unexpected_Error_Dialog_Title, Localisation.App_Restore_From_Unexpected_Error_Dialog_Body, DialogIcon.None, Orientation.Vertical, false);

                    // Load existing autosaves
                    await _fileService.Initialize();
                    var autosaves = await _fileService.GetAllAutosaveMeasurements();
                    if (autosaves?.Any() == true)
                    {
                        await _dialogService.ShowConfirmationCancelAsync(Localisation.App_Restore_From_Unexpected_Restore_Dialog_Title, Localisation.App_Restore_From_Unexpected_Restore_Dialog_Body,
                            confirmationText: Localisation.Common_Yes,
                            cancelText: Localisation.Common_Cancel,
                            icon: DialogIcon.None,
                            async () =>
                            {
                                LoadResult result = await _fileService.RestoreLastAutosaveMeasurement();
                                // A restore that returns no result shows a failure toast instead
                                // of loading.
                                if (result?.Result != null) await LoadMeasurement(result?.Result);
                                else _toastService.Show(Localisation.App_Restore_From_Unexpected_Error_Toast_Failed);
                            },
                            null,
                            Orientation.Vertical, false, ButtonStyle.Positive);
                    }

                    // The flag is cleared whether the user restored or cancelled; if anything
                    // above throws, it stays set and recovery is offered again next time.
                    ClearCrashRecovery();
                }
            }
            catch(Exception ex)
            {
                Logger.Singleton.Error(nameof(MeasurementModeViewModel), $"Error when trying to restore from a crash");
                Logger.Singleton.LogException(ex);
            }
        }

        public void OnBrowserOpenUrl(string url)
        {
            // The browser is opened on the main thread, dispatched from a background task so the
            // caller is not held up.
            Task.Run(() => { InvokeOnMainThread(() => _browserService.OpenBrowser(url)); });
        }

        private Task StartSettingOutCSVImport()
        {
            _analyticsService.Track(AnalyticsConstants.UserEvents.LayoutModeSelected);

            return NavigationService.Navigate<SettingOut.SettingOutImportFileViewModel>();
        }

        /// <summary>
        /// Opens the measurement start options after the stick view check and the save prompt;
        /// either of these can stop it.
        /// </summary>
        private async Task ShowMeasurementOptions()
        {
            // BravodexStick view must show first if it's supposed to appear, otherwise
            // Measurement Options appears then pops up immediately after, which is annoying.
            if (await ShowBravodexStickViewIfRequired()) return;

            var didContinue = await HandleSaveIfNeededPrompt();

            if (!didContinue)
            {
                Logger.Singleton.Warn(nameof(MeasurementModeViewModel), $"Cancelling Show measurement options as user wants to save (or cancel)");
                return;
            }

            await NavigationService.Navigate<MeasurementStartOptionsViewModel>();
        }

        private async Task AddNewRoom()
        {
            try
            {
                // A new room needs a loaded result and a door as the current selection; otherwise
                // it returns with no prompt.
                if (CurrentSkiaResult == null || CurrentSelection is not Door door) return;
                var didContinue = await HandleSaveIfNeededPrompt();

                if (!didContinue)
                {
                    Logger.Singleton.Warn(nameof(MeasurementModeViewModel), $"Cancelling AddNewRoom as user wants to save (or cancel)");
                    return;
                }

                Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Adding New Room");

                // Room configured to use door for now
                var anchor = door.CreateAnchor(CurrentRoomSelection, System.Numerics.Vector2.Zero, Wall.CoordinatesType.DeltaFromMidPoint, Anchor.AnchorPosition.SnapToMidPointSurface);
                Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Anchor generated -> {anchor.XYZ}");

                // The in-progress flag and start sound come before the flow starts; the catch
                // clears the flag if any step throws.
                IsMeasurementInProgress = true;
                _audioControlService.Play(BravodexSFX.StartMeasurement);

                // The result carries the saved view, or the live camera view when none is saved,
                // into the add-room flow.
                CurrentSkiaResult.ViewInformation = CurrentSavedViewInformation ?? CameraRenderer?.Camera?.GetViewInformation();
                await _measurementOnBoardingService.GoToAddRoomFlow(anchor, CurrentSkiaResult);
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(MeasurementModeViewModel), $"Error trying to add new room to floorplan -> {ex.Message}");
                Logger.Singleton.LogException(ex);
                IsMeasurementInProgress = false;
            }
        }

        public void SetVolumeProjectionMode(MeasurementModeOptionSettings.VolumeProjectionEnum volumeProjectionValue)
        {
            // Does nothing without a result or when the value is unchanged, so the event is
            // tracked and the volume view rebuilt only on a real change.
            if (CurrentSkiaResult == null || CurrentSkiaResult.VolumeProjectionSelection == volumeProjectionValue) return;

            CurrentSkiaResult.VolumeProjectionSelection = volumeProjectionValue;
            _analyticsService.Track(AnalyticsConstants.UserEvents.VolumeReferencePlaneChangeEvent, (AnalyticsConstants.Properties.PlaneType, volumeProjectionValue.ToString()));

            SetVolumeView(true);
        }

        public void VolumeProjectionModeHelp()
        {
            // The dialog is started on a background task and not awaited, so analytics is tracked
            // at once rather than after the dialog closes.
            Task.Run(() => _dialogService.ShowOkAsync(Localisation.Volume_Projection_Help_Dialog_Title, Localisation.Volume_Projection_Help_Dialog_Body, DialogIcon.Information, Orientation.Vertical, false));
            _analyticsService.Track(AnalyticsConstants.UserEvents.VolumeReferencePlaneInformationEvent);
        }
    }
}
