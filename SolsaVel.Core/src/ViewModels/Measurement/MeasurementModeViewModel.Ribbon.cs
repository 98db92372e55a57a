/*
 * Connects the measurement screen's ribbon and toolbar to the ribbon file, edit, view and layers
 * services. The Can... flags decide which ribbon items are available. They combine whether a skia
 * result is loaded, the current measurement mode, and whether the volume or contour view is
 * showing. File commands set IsBusy and hand the current result, drawing data, renderer and view
 * information to _ribbonFileService. Their outcomes come back through message and event handlers,
 * which clear IsBusy and record the saved entry. Edit and view commands forward the selected layer
 * and drawing data to _ribbonEditService and _ribbonViewService. RefreshRibbonItems re-raises some
 * flags and refreshes the ribbon and toolbar icon.
 */
using System.Globalization;
using MvvmCross.ViewModels;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.RibbonState;
using SolsaVel.Core.RibbonState.Services;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Strings;
using SolsaVel.Core.SurfaceMesh;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Export;
using SolsaVel.Core.ViewModels.Measurement.Layers;
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System;
using SolsaVel.Core.Converters;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public partial class MeasurementModeViewModel : BaseSkiaViewModel, ISkiaResultViewModel, IRibbonView, IRibbonViewModel, IRibbonFile, IRibbonEdit, IRibbonEditBasic, IRibbonLayers, IRibbonFloor
    {
        protected async Task OnEditModeResetPathsCommand()
        {
            // With no selected layer the command does nothing and shows no dialog.
            var layer = GetSelectedLayer();
            if (layer != null)
            {
                // These locals are written inside the confirmation callback and read only after
                // the dialog task has been awaited. If the callback never runs, success stays
                // false and both strings stay empty, so neither the rebuild nor the error dialog
                // happens.
                bool success = false;
                var errorDialogTitle = string.Empty;
                var errorDialogBody = string.Empty;
                await _dialogService.ShowConfirmationCancelAsync(Localisation.Edit_Paths_Reset_Confirmation_Dialog_Title, Localisation.Edit_Paths_Reset_Confirmation_Dialog_Body, Localisation.Common_Continue, Localisation.Common_Cancel, DialogIcon.None, () =>
                {
                    try
                    {
                        Logger.Singleton.Info($"{nameof(MeasurementModeViewModel)}", $"Resetting all Paths");
                        // Resets every path of the selected layer's result to the Dot2Dot path
                        // type. An exception is logged silently and turned into the localized
                        // failure text instead of escaping the dialog callback.
                        layer.Result.ResetPaths(BravodexPath.BravodexPathType.Dot2Dot, true);
                        success = true;
                        Logger.Singleton.Info($"{nameof(MeasurementModeViewModel)}", $"Reset all Paths");
                    }
                    catch (Exception ex)
                    {
                        Logger.Singleton.LogSilentException(ex);
                        errorDialogTitle = Localisation.Edit_Paths_Reset_Fail_Dialog_Title;
                        errorDialogBody = Localisation.Edit_Paths_Reset_Fail_Dialog_Body;
                    }
                    // The reset work is synchronous, so the callback returns an already completed
                    // task.
                    return Task.CompletedTask;
                }, orientation: Orientation.Vertical);

                if (success)
                {
                    // Rebuilds the skia result with clearSelection set to true, so the scene
                    // reflects the reset paths.
                    RebuildSkiaResult(true);
                }
                else
                {
                    // An error dialog appears only when the catch block filled both the title and
                    // the body.
                    if (!string.IsNullOrEmpty(errorDialogTitle) && !string.IsNullOrEmpty(errorDialogBody))
                    {
                        await _dialogService.ShowOkAsync(errorDialogTitle, errorDialogBody, DialogIcon.None, Orientation.Vertical);
                    }
                }
            }
        }

        /// <summary>
        /// Only UpdateToolbarViewIcon writes this value; the setter is private.
        /// </summary>
        public RibbonTypeEnum ToolbarViewRibbonType { get => _toolbarViewRibbonType; private set => SetProperty(ref _toolbarViewRibbonType, value); }

        public IRibbon Ribbon
        {
            get => _ribbon;
            private set => this.SetProperty(ref _ribbon, value);
        }

        public SurfaceModel SurfaceModelControl { get => _surfaceModelControl; set => SetProperty(ref _surfaceModelControl, value); }

        public bool IsTargetMode => BravodexModesHelper.IsTargetMode(Mode);

        public bool IsFloorplanMode => BravodexModesHelper.IsFloorplanMode(Mode);

        /// <summary>
        /// Tools need a loaded skia result and a mode that BravodexModesHelper reports as editable.
        /// </summary>
        public bool CanShowTools => CurrentSkiaResult != null && BravodexModesHelper.IsEditableMode(Mode);

        public bool CanShowFiles => true;

        public bool CanShowSettings => true;

        /// <summary>
        /// CanAutoIgnore, CanEditStartPoint, CanEditPaths and CanSquareUp share one rule. A result
        /// must be loaded, neither the volume nor the contour view may be showing, and the mode
        /// must be a layer-and-paths mode.
        /// </summary>
        public bool CanAutoIgnore => CurrentSkiaResult != null && !IsShowingVolume && !IsShowingContours && BravodexModesHelper.IsLayerAndPathsMode(Mode);

        public bool CanEditStartPoint => CurrentSkiaResult != null && !IsShowingVolume && !IsShowingContours && BravodexModesHelper.IsLayerAndPathsMode(Mode);

        public bool CanEditPaths => CurrentSkiaResult != null && !IsShowingVolume && !IsShowingContours && BravodexModesHelper.IsLayerAndPathsMode(Mode);

        /// <summary>
        /// Unlike the editing flags, the cross section does not check the volume or contour view.
        /// It depends on the kind of point currently selected.
        /// </summary>
        public bool CanShowCrossSection => CurrentSkiaResult != null && BravodexModesHelper.IsLayerAndPathsMode(Mode) && IsCurrentPointADefaultOrIgnorePointOrWallPoint();

        public bool CanSquareUp => CurrentSkiaResult != null && !IsShowingVolume && !IsShowingContours && BravodexModesHelper.IsLayerAndPathsMode(Mode);

        /// <summary>
        /// Contours block background editing only when they are drawn in 3D. For example, contours
        /// showing with ContoursIn3D false in plan view still allow it. Any projection other than
        /// PlanView blocks it.
        /// </summary>
        public bool CanEditBackground => CurrentSkiaResult != null && !IsShowingVolume && (!IsShowingContours || !ContoursIn3D) && BravodexModesHelper.IsLayerAndPathsMode(Mode) && ProjectionMode == ProjectionModeEnum.PlanView;

        /// <summary>
        /// Floorplan and Target modes never allow a view change, even with a result loaded.
        /// </summary>
        public bool CanChangeView => Mode != MeasurementMode.Floorplan &&  Mode != MeasurementMode.Target && CurrentSkiaResult != null;

        /// <summary>
        /// Layers are unavailable while a measurement is in progress. Floorplan mode is allowed in
        /// addition to the layer-and-paths modes.
        /// </summary>
        public bool CanSupportLayers => !InProgressMeasurement && CurrentSkiaResult != null && (BravodexModesHelper.IsLayerAndPathsMode(Mode) || Mode == MeasurementMode.Floorplan);

        /// <summary>
        /// The comparison with true makes a missing selected layer count as not completable.
        /// </summary>
        public bool CanComplete => !InProgressMeasurement && CurrentSkiaResult != null && !IsShowingVolume && !IsShowingContours && BravodexModesHelper.IsLayerAndPathsMode(Mode) && GetSelectedLayer()?.CanBeCompleted() == true;

        /// <summary>
        /// Whether a corner can be extrapolated or undone is left to the edit service, given the
        /// selected layer and SelectableRenderer.
        /// </summary>
        public bool CanExtrapolateCorner => CurrentSkiaResult != null && BravodexModesHelper.IsLayerAndPathsMode(Mode) && _ribbonEditService.CornerCanBeExtrapolatedOrUndone(GetSelectedLayer(), SelectableRenderer);

        /// <summary>
        /// The current point must be a default or ignore point. It must not be a path start or
        /// finish point and must not lie on a null path.
        /// </summary>
        public bool CanToggleIgnorePoint => CurrentSkiaResult != null && BravodexModesHelper.IsLayerAndPathsMode(Mode) && IsCurrentPointADefaultOrIgnorePoint()&& !IsCurrentPointAPathStartFinishPoint() && !IsCurrentPointOnANullPath();

        /// <summary>
        /// The feature toggle is checked first, so the tool stays hidden whatever the measurement
        /// state.
        /// </summary>
        public bool CanInterpolateZ => FeatureToggle.InterpolateZToolEnabled && !InProgressMeasurement && CurrentSkiaResult != null && !IsShowingVolume && !IsShowingContours && BravodexModesHelper.IsLayerAndPathsMode(Mode);

        public bool CurrentIgnorePoint => IsCurrentPointIgnorePoint();

        public bool CanShowVolume => CurrentSkiaResult != null && BravodexModesHelper.IsLayerAndPathsMode(Mode);

        public bool CanShowContours => CurrentSkiaResult != null && BravodexModesHelper.IsLayerAndPathsMode(Mode);

        /// <summary>
        /// Canvas buttons appear only when both SelectedPoint and SelectedEdge equal -1, outside
        /// Floorplan mode, and in a mode that has canvas buttons.
        /// </summary>
        public bool CanShowCanvasButtons => Mode != MeasurementMode.Floorplan && CurrentSkiaResult != null && BravodexModesHelper.HasCanvasButtons(Mode) && SelectedPoint == -1 && SelectedEdge == -1;

        /// <summary>
        /// Gestures are turned off while the volume view is showing; otherwise the base class
        /// decides.
        /// </summary>
        public override GestureMode GestureMode => IsShowingVolume ? GestureMode.Off : base.GestureMode;

        public bool IsShowingVolume
        {
            get => _isShowingVolume;
            set
            {
                // The coach banner is updated before the property, and on every assignment even if
                // the value is unchanged. It is hidden whenever the volume view is on.
                CoachBannerCanShow = !value;
                SetProperty(ref _isShowingVolume, value);
            }
        }
        public float CurrentSurfaceVolume
        {
            get => _currentSurfaceVolume;
            set => SetProperty(ref _currentSurfaceVolume, value);
        }
        public float CurrentSurfaceArea
        {
            get => _currentSurfaceArea;
            set => SetProperty(ref _currentSurfaceArea, value);
        }

        /// <summary>
        /// After the base and tappable selections are cleared, the view model's SelectedLayer is
        /// written back onto the current result.
        /// </summary>
        public override void ClearSkiaSelectionState()
        {
            base.ClearSkiaSelectionState();
            TappableRenderer?.ClearSelection();
            if (CurrentSkiaResult != null)
            {
                CurrentSkiaResult.SelectedLayer = SelectedLayer;
            }
        }

        /// <summary>
        /// OnRebuildSkiaResult, OnProjectionModeChanged and OnBusyChanged have the (sender, value)
        /// event handler shape and forward the value to the matching member.
        /// </summary>
        private void OnRebuildSkiaResult(object sender, bool clearSelection)
        {
            RebuildSkiaResult(clearSelection);
        }

        private void OnProjectionModeChanged(object sender, ProjectionModeEnum mode)
        {
            SetProjectionMode(mode);
        }

        private void OnBusyChanged(object sender, bool isBusy)
        {
            IsBusy = isBusy;
        }
         
        /// <summary>
        /// Sets the mode and the title. The title is the saved measurement's name when there is
        /// one, otherwise the mode converted to text by _modeConverter.
        /// </summary>
        private void OnSetMeasurementMode(MeasurementMode mode)
        {
            Mode = mode;
            Title = (CurrentSavedMeasurement?.MeasurementDto != null) ? CurrentSavedMeasurement.MeasurementDto.Name : _modeConverter.Convert(Mode, typeof(string), null, CultureInfo.CurrentCulture) as string;
            // CurrentSkiaResult must not be null here. The mode is pushed to the result, to its
            // Bravodex result and to the controller so all three agree.
            CurrentSkiaResult.Mode = Mode;
            // The Bravodex result takes the mode converted by BravodexModesHelper rather than the
            // MeasurementMode value itself.
            CurrentSkiaResult.Result.Mode = BravodexModesHelper.ToBravodexMode(Mode);
            _skiaMeasurementController.SetMode(Mode);
            // Unit displays are updated for the new mode before Redraw is raised.
            OnMeasurementUnitsChanged();
            RaisePropertyChanged(() => Redraw);
        }

        /// <summary>
        /// Only these seven flags are raised here. The ribbon refresh and toolbar icon update
        /// follow, and CheckTutorial is set last.
        /// </summary>
        private void RefreshRibbonItems()
        {
            RaisePropertyChanged(nameof(CanChangeView));
            RaisePropertyChanged(nameof(CanShowTools));
            RaisePropertyChanged(nameof(CanShowFiles));
            RaisePropertyChanged(nameof(CanShowSettings));
            RaisePropertyChanged(nameof(CanSupportLayers));
            RaisePropertyChanged(nameof(CanShowCanvasButtons));
            RaisePropertyChanged(nameof(CanShowGridMode));
            Ribbon?.Refresh();
            UpdateToolbarViewIcon();

            CheckTutorial = true;
        }

        /// <summary>
        /// Picks the toolbar view icon by priority. Projection comes first (volume, then contours,
        /// then projection mode), then distance, then circle/arc, then angles. If none of those
        /// toggles apply, the icon keeps its previous value.
        /// </summary>
        private void UpdateToolbarViewIcon()
        {
            if (CanChangeProjection)
            {
                if (IsShowingVolume)
                {
                    ToolbarViewRibbonType = RibbonTypeEnum.View_Surface;
                }
                else if (IsShowingContours)
                {
                    ToolbarViewRibbonType = RibbonTypeEnum.View_Contours;
                }
                else
                {
                    switch (ProjectionMode)
                    {
                        case ProjectionModeEnum.PlanView:
                            ToolbarViewRibbonType = RibbonTypeEnum.View_Plan;
                            break;
                        case ProjectionModeEnum.BestFitPlane:
                            ToolbarViewRibbonType = RibbonTypeEnum.View_Fit;
                            break;
                        case ProjectionModeEnum.Free3D:
                            ToolbarViewRibbonType = RibbonTypeEnum.View_3D;
                            break;
                        default:
                            ToolbarViewRibbonType = RibbonTypeEnum.None;
                            break;
                    }
                }
            }
            else if (CanToggleDistanceMode)
            {
                // The stored setting is matched to the projection constants. Any value other than Plan or
                // Gradient shows no view icon.
                ToolbarViewRibbonType = MeasurementModeOptionSettings.MMO_Distance_Projection switch
                {
                    MeasurementModeOptionSettings.DistanceProjectionPlan => RibbonTypeEnum.View_Distance_Plan,
                    MeasurementModeOptionSettings.DistanceProjectionGradient => RibbonTypeEnum.View_Distance_Gradient,
                    _ => RibbonTypeEnum.None,
                };
            }
            else if (CanToggleCircleArc)
            {
                // Circle mode shows View_Circle; any other mode that reaches here shows View_Arc.
                ToolbarViewRibbonType = Mode == MeasurementMode.Circle ? RibbonTypeEnum.View_Circle : RibbonTypeEnum.View_Arc;
            }
            else if (CanToggleAngles)
            {
                // AngleBetweenLines shows View_Angle_Surface; any other mode that reaches here
                // shows View_Angle_Lines.
                ToolbarViewRibbonType = Mode == MeasurementMode.AngleBetweenLines ? RibbonTypeEnum.View_Angle_Surface : RibbonTypeEnum.View_Angle_Lines;
            }
        }

        public Task OnShowLayersCommand()
        {
            // The render is refreshed before the result and renderer are handed to the layers
            // service.
            RefreshSkiaRender();
            return _ribbonLayersService.OnShowLayers(CurrentSkiaResult, Renderer);
        }

        /// <summary>
        /// Handles the layers screen's result. A change in layer visibility resets the volume or
        /// contour view. At most one follow-up action runs: add, export or layout, checked in that
        /// order.
        /// </summary>
        private async Task OnLayersViewModelReturn(ViewModelResultMessage message)
        {
            Ribbon?.Close();
            var result = message.GetResult<MeasurementLayersViewModelResult>();
            if (result?.LayerVisibilityChanges == true)
            {
                // The flag is cleared before the toggle, so ToggleVolumeView starts from the
                // hidden state. The same order is used for the contours below.
                if (IsShowingVolume)
                {
                    IsShowingVolume = false;
                    ToggleVolumeView();
                }
                
                if (IsShowingContours)
                {
                    IsShowingContours = false;
                    ToggleContoursView(true);
                }
            }
            
            if (result?.AddLayer == true)
            {
                // Each follow-up yields first, so it runs as a continuation instead of inline in
                // the message handler.
                await Task.Yield();
                await AddNewLayer();
            }
            else if (result?.ExportLayer == true)
            {
                await Task.Yield();
                await OnExportLayer(result?.ExportedLayer);
            }
            else if(result?.LayoutLayer == true)
            {
                await Task.Yield();
                await OnLayoutLayer(result?.ExportedLayer);
            }
        }

        public Task OnExportMeasurements(bool multiExport = false)
        {
            // IsBusy is set here but not cleared; the return handlers such as OnMultiExportReturn
            // and the saved-event handlers reset it.
            IsBusy = true;
            if (multiExport)
            {
                return _ribbonFileService.OnExportMultipleMeasurements();
            }
            else
            {
                // A single export passes everything needed to redraw the current measurement, plus
                // whether it has more than one layer.
                return _ribbonFileService.OnExportMeasurements(CurrentSavedMeasurement, CurrentSkiaResult, CurrentDrawingData, 
                    _skiaScene, Renderer, GetMeasurementSaveViewInformation(), 
                    GetCurrentCameraTranslationIfRelevant(),
                    SurfaceModelControl?.GetOrienationMatrix(), HasMoreThanOneLayer);
            }
        }

        private void OnExportPDFLayersRebuiltMessage(ExportLayersRebuiltMessage msg)
        {
            RebuildSkiaResult(true);
        }

        private Task OnExportLayer(int? layerIndex)
        {
            // A null index means nothing was chosen, and no export starts.
            if(!layerIndex.HasValue)
            {
                return Task.CompletedTask;
            }

            // Index 0 means the whole result, and index n from 1 upward maps to Layers[n - 1]. For
            // example, 2 selects Layers[1].
            var layer = layerIndex == 0 ? CurrentSkiaResult : CurrentSkiaResult.Layers[layerIndex.Value-1];
            if (layer == null)
            {
                return Task.CompletedTask;
            }
            IsBusy = true;
            // The final argument is false here, where the whole-measurement export passes
            // HasMoreThanOneLayer.
            return _ribbonFileService.OnExportLayer(layer, CurrentSavedMeasurement, CurrentDrawingData, _skiaScene, Renderer, 
                GetMeasurementSaveViewInformation(), GetCurrentCameraTranslationIfRelevant(),
                SurfaceModelControl?.GetOrienationMatrix(), false);
        }

        private Task OnLayoutLayer(int? layerIndex)
        {
            if (!layerIndex.HasValue)
            {
                return Task.CompletedTask;
            }
            // Uses the same index mapping as OnExportLayer: 0 is the whole result, n is Layers[n -
            // 1].
            var layer = layerIndex == 0 ? CurrentSkiaResult : CurrentSkiaResult.Layers[layerIndex.Value - 1];
            if (layer == null)
            {
                return Task.CompletedTask;
            }

            return _ribbonFileService.OnLayoutLayer(layer);
        }

        public Task OnSaveMeasurement(SaveTypeEnum saveType = SaveTypeEnum.Save, MeasurementLoadResult loadedMeasurement = null)
        {
            // When saving is disabled the call completes immediately without marking the view
            // model busy.
            if (!CanSave)
            {
                return Task.CompletedTask;
            }

            // SaveTypeEnum is tested with HasFlag. An already saved measurement whose request did
            // not come via the prompt opens SaveTypeViewModel first, and the chosen type returns
            // through OnMeasurementSaveTypeEvent.
            bool alwaysPromptToSave = CurrentSavedMeasurement != null && !saveType.HasFlag(SaveTypeEnum.ViaPrompt);
            if (alwaysPromptToSave)
            {
                return NavigationService.Navigate<SaveTypeViewModel, MeasurementLoadResult>(loadedMeasurement);
            }

            IsBusy = true;
            // With no skia result the volume projection falls back to
            // MeasurementModeOptionSettings.VolumeProjectionDefault.
            return _ribbonFileService.OnSaveMeasurement(saveType, Mode, CurrentSkiaResult, CurrentSavedMeasurement, BackgroundRenderer?.Background,
                GetMeasurementSaveViewInformation(), CurrentSkiaResult?.VolumeProjectionSelection ?? MeasurementModeOptionSettings.VolumeProjectionDefault, FloorPlanRenderer?.SaveToBundle(), loadedMeasurement);
        }

        private Task OnMeasurementSaveTypeEvent(ViewModelResultMessage message)
        {
            // Busy is cleared first so that a None choice leaves the screen idle.
            IsBusy = false;
            var saveType = message.GetResult<SaveTypeEnum>();
            if (saveType == SaveTypeEnum.None)
                return Task.CompletedTask;

            IsBusy = true;
            // The loaded measurement passed to the save type screen comes back as the message
            // parameters.
            var loadedMeasurement = message.GetParameters<MeasurementLoadResult>();
            return _ribbonFileService.OnSaveMeasurement(saveType, Mode, CurrentSkiaResult, CurrentSavedMeasurement, 
                BackgroundRenderer?.Background, GetMeasurementSaveViewInformation(), CurrentSkiaResult.VolumeProjectionSelection,
                FloorPlanRenderer?.SaveToBundle(), loadedMeasurement);
        }

        /// <summary>
        /// Completion through the service event uses the view information carried by the event. An
        /// empty entry only clears IsBusy.
        /// </summary>
        private void OnMeasurementSavedEvent(object sender, MeasurementSavedEventArgs e)
        {
            IsBusy = false;
            if (e.Entry != null)
                OnMeasurementHasSaved(e.Entry, e.View);
        }

        private void OnMeasurementSaveReturn(ViewModelResultMessage message)
        {
            IsBusy = false;
            // Completion through a view model message takes the view information from the current
            // camera instead.
            var result = message.GetResult<MeasurementEntry>();
            if (result != null)
                OnMeasurementHasSaved(result, GetMeasurementSaveViewInformation());
        }

        /// <summary>
        /// Records the saved entry and view and enables saving. It marks the result as saved,
        /// stores the grouping name as the most recent project, and shows a toast.
        /// </summary>
        private void OnMeasurementHasSaved(MeasurementEntry entry, ViewInformation viewInformation)
        {
            CurrentSavedMeasurement = entry;
            CurrentSavedViewInformation = viewInformation;
            Title = entry.MeasurementDto.Name;
            CanSave = true;
            _saveStateService.MarkAsSaved(CurrentSkiaResult);
            RaisePropertyChanged(() => Redraw);

            AppDeviceSettings.MostRecentProject = CurrentSavedMeasurement.Grouping.Name;
            // The grouping name is wrapped in the B* and *B markers before being formatted into
            // the localized message.
            var name = "B*" + CurrentSavedMeasurement.Grouping.Name + "*B";
            var text = string.Format(Localisation.Load_Measurement_Saved, name);
            _toastService.Show("icon_down_arrow", text, ToastDuration.Long);
        }

        private ViewInformation GetMeasurementSaveViewInformation()
        {
            // The live camera's view is preferred; the last saved view is used when no camera is
            // available.
            return CameraRenderer?.Camera?.GetViewInformation() ?? CurrentSavedViewInformation;
        }

        private Vector3? GetCurrentCameraTranslationIfRelevant()
        {
            // Returns null when the renderer, camera or active camera is missing.
            return CameraRenderer?.Camera?.ActiveCamera?.Translation;
        }

        public async Task OnLoadMeasurement()
        {
            // A false result stops the load and logs a warning.
            bool didContinue = await HandleSaveIfNeededPrompt();
            if (!didContinue)
            {
                Logger.Singleton.Warn($"{nameof(MeasurementModeViewModel)}", $"Cancelling Load Measurement as user wants to save (or cancel)");
                return;
            }
            await _ribbonFileService.OnLoadMeasurement();
        }

        public async Task OnImportMeasurement()
        {
            bool didContinue = await HandleSaveIfNeededPrompt();
            if (!didContinue)
            {
                Logger.Singleton.Warn($"{nameof(MeasurementModeViewModel)}", $"Cancelling Import Measurement as user wants to save (or cancel)");
                return;
            }

            IsBusy = true;
            // The service gets a callback that clears IsBusy, and IsBusy is cleared again after
            // the await in any case.
            await _ribbonFileService.OnImportMeasurement(() => IsBusy = false);
            IsBusy = false;
        }

        /// <summary>
        /// A null or empty selection only clears IsBusy. Otherwise the sender's IsMultiSelect
        /// chooses export of all entries or loading of one.
        /// </summary>
        private async Task OnMeasurementFoldersReturn(ViewModelResultMessage message)
        {
            var mfvm = message.SenderAs<MeasurementFoldersViewModel>();
            var result = message.GetResult<List<MeasurementLoadResult>>();
            if (result?.Any() == true)
            {
                if (mfvm?.IsMultiSelect ?? false)
                {
                    await OnMultiExportReturn(result);
                }
                else
                {
                    await OnLoadReturn(result);
                }
            }
            else
            {
                IsBusy = false;
            }
        }

        private async Task OnLoadReturn(List<MeasurementLoadResult> result)
        {
            if (result != null)
            {
                // Only the first selected entry is loaded, with true as the second argument.
                await LoadMeasurement(result.FirstOrDefault(), true);
            }
        }

        private async Task OnMultiExportReturn(List<MeasurementLoadResult> measurementFoldersResult)
        {
            // Busy is cleared first and set again only when there is at least one measurement to
            // export.
            IsBusy = false;
            List<SolsaVel.Core.Services.Models.Export.ExportParameters> parameters = new List<SolsaVel.Core.Services.Models.Export.ExportParameters>();

            if (measurementFoldersResult != null && measurementFoldersResult.Count > 0)
            {
                foreach (var measurement in measurementFoldersResult)
                {
                    // Each export uses the measurement's first result and falls back to the folder
                    // name "Default" when it has no grouping.
                    parameters.Add(new SolsaVel.Core.Services.Models.Export.ExportParameters
                    {
                        Sender = typeof(MeasurementModeViewModel),
                        Name = measurement.DatabaseEntries.MeasurementDto.Name,
                        Measurement = measurement.Results.FirstOrDefault(),
                        FolderName = measurement.Grouping?.Name ?? "Default",
                        Background = measurement.Background,
                        ViewInformation = measurement.ViewInformation,
                        TargetsStatus = measurement.TargetStatus
                    });
                }

                IsBusy = true;
                await _exportService.StartExportProcess(parameters);
            }
        }

        public Task OnEditBackground()
        {
            // The ribbon is closed in every case, but background editing starts only when a
            // BackgroundRenderer exists.
            Ribbon?.Close();
            if (BackgroundRenderer != null)
            {
                return _ribbonEditService.StartEditBackground(CurrentSkiaResult, CurrentSavedViewInformation, CurrentDrawingData, BackgroundRenderer, _skiaScene);
            }
            else
            {
                return Task.CompletedTask;
            }
        }

        public Task OnShowCutAndFill()
        {
            Ribbon?.Close();
            return _ribbonEditService.StartCutAndFill(CurrentSkiaResult);
        }

        public Task OnShowDepthMode()
        {
            Ribbon?.Close();
            return _ribbonEditService.StartDepthMode(CurrentSkiaResult);
        }

        private void ProcessBackgroundEditViewModelResult(ViewModelResultMessage message)
        {
            // The render is refreshed whether or not a background renderer handled the result.
            if(BackgroundRenderer != null)
                _ribbonEditService.ProcessEditBackground(message, BackgroundRenderer, _skiaScene);
            RefreshSkiaRender();
        }

        public Task ToggleCompleteTool()
        {
            // These edit toggles forward the selected layer, and drawing data where the service
            // needs it, to _ribbonEditService.
            return _ribbonEditService.ToggleCompleteTool(GetSelectedLayer(), CurrentSkiaResult);
        }

        public void ToggleIgnorePoint()
        {
            // The selected point is passed along, with false as the last argument.
            _ribbonEditService.ToggleIgnorePoint(GetSelectedLayer(), CurrentDrawingData, GetSelectedPoint(), false);
        }

        public void ToggleExtrapolatedCorner()
        {
            _ribbonEditService.ToggleExtrapolateCorner(GetSelectedLayer(), CurrentDrawingData, SelectableRenderer);
        }

        public void ToggleSquareUp(RibbonTypeEnum level)
        {
            _ribbonEditService.ToggleSquareUp(level, GetSelectedLayer(), CurrentDrawingData);
        }

        public void ToggleAutoIgnore()
        {
            _ribbonEditService.ToggleAutoIgnore(GetSelectedLayer(), CurrentDrawingData);
        }

        public void ToggleInterpolateZTool()
        {
            _ribbonEditService.ToggleInterpolateZTool(GetSelectedLayer(), CurrentDrawingData);
        }

        public void ResetEdits()
        {
            _ribbonEditService.ResetEdits(GetSelectedLayer());
        }

        public void ToggleViewProjection(ProjectionModeEnum type)
        {
            // Whether volume or contours were showing is captured before they are switched off,
            // and the service receives it.
            var hadVolumeOrContours = IsShowingVolume || IsShowingContours;
            // The volume orientation is cached before either view is toggled off.
            CacheVolumeOrientationForSkia();
            if (IsShowingContours)
            {
                ToggleContoursView(false);
            }
            if (IsShowingVolume)
            {
                ToggleVolumeView();
            }

            // When a contour renderer exists, the renderer is set up and the scene rebuilt before
            // the projection changes.
            if (ContourRenderer != null)
            {
                SetupSkiaRenderer();
                BuildSkiaScene();
            }
            // Reset is passed to the view service along with the previous projection mode.
            _ribbonViewService.ToggleViewProjection(type, ProjectionMode, CurrentDrawingData, hadVolumeOrContours, Reset, false);
            // GestureMode depends on IsShowingVolume, which may have changed above.
            RaisePropertyChanged(() => GestureMode);
        }

        public void ToggleDistanceView(RibbonTypeEnum type)
        {
            // OnMeasurementUnitsChanged is passed as the callback for after the distance view
            // changes.
            _ribbonViewService.ToggleDistanceView(type, OnMeasurementUnitsChanged, false);
        }
    }
}
