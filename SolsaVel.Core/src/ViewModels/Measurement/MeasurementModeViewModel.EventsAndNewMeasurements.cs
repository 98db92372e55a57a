/*
 * Runs the measurement screen's lifecycle, its coaching and help dialogs, and the start and finish
 * of new measurements and layers. HookupEvents attaches messenger subscriptions and service
 * events, and ViewDestroy detaches them when the view finishes. A measurement starts in
 * StartMeasurement, which sets IsMeasurementInProgress and hands off to the onboarding service.
 * That service raises OnMeasurementResult, which sends the result to OnFinishedNewLayer or
 * OnFinishedNewMeasurement. Both handlers clear the in-progress flag, apply or discard the result,
 * refresh the ribbon, and schedule a background check for pending user prompts.
 */
using AutoMapper;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Navigation;
using SolsaVel.Core.Audio;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.RibbonState;
using SolsaVel.Core.RibbonState.Services;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Coach;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Export;
using SolsaVel.Core.ViewModels.BravodexDevice;
using SolsaVel.Core.ViewModels.OnBoarding;
using SolsaVel.Core.Messages;
using BravaFen;
using SkiaScene.TouchManipulation;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public partial class MeasurementModeViewModel : BaseSkiaViewModel, ISkiaResultViewModel, IRibbonView, IRibbonViewModel, IRibbonFile, IRibbonEdit, IRibbonEditBasic, IRibbonLayers, IRibbonFloor
    {
        #region Properties Handlers

        /// <summary>
        /// Subscriptions are released only when the view is finishing. A non-finishing destroy
        /// detaches nothing, so this view model keeps receiving messages and service events. The
        /// base implementation runs in both cases.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
            {
                // Each token is disposed and then set to null, so a later HookupEvents, whose ??=
                // subscribes only when the token is null, creates a fresh subscription instead of
                // keeping a dead one.
                _onMeasurementUnitsChangedToken?.Dispose();
                _onMeasurementUnitsChangedToken = null;

                _onMeasurementFontSizeChangedToken?.Dispose();
                _onMeasurementFontSizeChangedToken = null;

                _onMeasurementTipsChangedToken?.Dispose();
                _onMeasurementTipsChangedToken = null;

                _onMeasurementLayersChangedToken?.Dispose();
                _onMeasurementLayersChangedToken = null;

                _onMeasurementSelectedLayerChangedToken?.Dispose();
                _onMeasurementSelectedLayerChangedToken = null;

                _onExportPDFLayersRebuildToken?.Dispose();
                _onExportPDFLayersRebuildToken = null;

                _onDeepLinkMessageToken?.Dispose();
                _onDeepLinkMessageToken = null;

                _floorPlanToggleMessageToken?.Dispose();
                _floorPlanToggleMessageToken = null;

                // These are the same handlers HookupEvents attached. While they stay attached, the
                // services keep a reference to this view model and keep invoking it.
                _transferService.ImportStarted -= OnImportStarted;
                _transferService.ImportEnded -= OnImportEnded;
                _transferService.ImportEvent -= OnMeasurementImported;

                _ribbonFileService.OnSaved -= OnMeasurementSavedEvent;

                _ribbonEditService.OnBusyChanged -= OnBusyChanged;
                _ribbonEditService.OnRebuildSkiaResult -= OnRebuildSkiaResult;
                _ribbonViewService.OnProjectionModeChanged -= OnProjectionModeChanged;
                _surfaceModelControl.OnSurfaceTap -= OnSurfaceTap;
                _measurementOnBoardingService.OnMeasurementResult -= OnMeasurementResult;

                IsActive = false;
            }

            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Whenever the view leaves the screen, the current result, title and background are copied
        /// into the support settings service, if that service is present.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            if (_supportSettingsService is not null)
            {
                _supportSettingsService.CurrentMeasurement = CurrentSkiaResult;
                _supportSettingsService.CurrentMeasurementName = Title;
                _supportSettingsService.CurrentBackground = BackgroundRenderer?.Background;
            }
        }

        /// <summary>
        /// Can run more than once without doubling anything. Messenger tokens use ??=, so an
        /// existing subscription is kept. Each .NET event handler is removed before it is added, so
        /// it ends up attached at most once.
        /// </summary>
        private void HookupEvents()
        {
            _onMeasurementUnitsChangedToken ??= _messengerService.Subscribe<MeasuringUnitsChangedMessage>(OnMeasurementUnitsChangedMessage);
            _onMeasurementFontSizeChangedToken ??= _messengerService.Subscribe<DimensionLabelSizeChangedMessage>(OnMeasurementFontSizeChangedMessage);
            _onMeasurementTipsChangedToken ??= _messengerService.Subscribe<MeasurementTipSettingsChangedMessage>(OnMeasurementTipsChangedMessage);
            _onBackgroundToggleToken ??= _messengerService.Subscribe<BackgroundToggleMessage>(OnBackgroundToggleMessage);
            _onMeasurementLayersChangedToken ??= _messengerService.Subscribe<MeasuringLayersChangedMessage>(OnMeasurementLayersChangedMessage);
            _onMeasurementSelectedLayerChangedToken ??= _messengerService.Subscribe<SelectedLayersChangedMessage>(OnMeasurementSelectedLayerChangedMessage);
            _onExportPDFLayersRebuildToken ??= _messengerService.Subscribe<ExportLayersRebuiltMessage>(OnExportPDFLayersRebuiltMessage);
            _onDeepLinkMessageToken ??= _messengerService.Subscribe<DeepLinkMessage>(OnDeepLinkMessage);
            _floorPlanToggleMessageToken ??= _messengerService.Subscribe<FloorPlanToggleMessage>(OnFloorPlanToggleMessage);

            _transferService.ImportStarted -= OnImportStarted;
            _transferService.ImportStarted += OnImportStarted;

            _transferService.ImportEnded -= OnImportEnded;
            _transferService.ImportEnded += OnImportEnded;

            _transferService.ImportEvent -= OnMeasurementImported;
            _transferService.ImportEvent += OnMeasurementImported;

            // Copies the transfer service's current import state, because an import that began
            // before these handlers were attached raised no ImportStarted here.
            ImportInProgress = _transferService.ImportInProgress;

            _ribbonFileService.OnSaved -= OnMeasurementSavedEvent;
            _ribbonFileService.OnSaved += OnMeasurementSavedEvent;

            _ribbonEditService.OnRebuildSkiaResult -= OnRebuildSkiaResult;
            _ribbonEditService.OnRebuildSkiaResult += OnRebuildSkiaResult;

            _ribbonEditService.OnBusyChanged -= OnBusyChanged;
            _ribbonEditService.OnBusyChanged += OnBusyChanged;

            _ribbonViewService.OnProjectionModeChanged -= OnProjectionModeChanged;
            _ribbonViewService.OnProjectionModeChanged += OnProjectionModeChanged;

            _surfaceModelControl.OnSurfaceTap -= OnSurfaceTap;
            _surfaceModelControl.OnSurfaceTap += OnSurfaceTap;

            _measurementOnBoardingService.OnMeasurementResult -= OnMeasurementResult;
            _measurementOnBoardingService.OnMeasurementResult += OnMeasurementResult;
        }

        #endregion

        #region Coaching Handlers


        /// <summary>
        /// Resets the screen to an empty state: no result, a ribbon built for this view model,
        /// saving disabled, and a title taken from any loaded saved measurement. Volume and contour
        /// views are switched off before the renderer is set up.
        /// </summary>
        private void PrepareViewModel()
        {
            CurrentSkiaResult = null;
            Ribbon = _ribbonFactory.Create(this);
            CanSave = false;
            RefreshRibbonItems();
            // Falls back to the fixed "Bravodex" title when no saved measurement with a DTO is
            // loaded.
            Title = CurrentSavedMeasurement?.MeasurementDto is not null ? CurrentSavedMeasurement.MeasurementDto.Name : "Bravodex";

            EmptyResultsHintText = Localisation.Measurement_Mode_Draw_Section_Measurement_Hint;

            // These toggles flip state, so each is called only when its view is showing; an
            // unconditional call would switch the view on instead.
            if (IsShowingVolume) ToggleVolumeView();
            if (IsShowingContours) ToggleContoursView(false);
            SetupSkiaRenderer();
        }


        /// <summary>
        /// Returns true only on the first measurement. It awaits the stick onboarding screen and
        /// then sets HasMeasuredBefore, so later calls return false immediately. If the navigation
        /// throws, the flag stays unset and the screen is offered again.
        /// </summary>
        private async Task<bool> ShowBravodexStickViewIfRequired()
        {
            if (MeasurementModeOptionSettings.HasMeasuredBefore)
                return false;

            await NavigationService.Navigate<OnBoardingBravodexStickViewModel>();
            MeasurementModeOptionSettings.HasMeasuredBefore = true;
            return true;
        }

        /// <summary>
        /// A feedback item with an action other than None is handled in place. A null item, a null
        /// action or None closes the ribbon and opens the coach screen with the current mode and
        /// result.
        /// </summary>
        private async Task OnBravodexCoachViewCommand(IFeedbackItem feedbackItem)
        {
            if (feedbackItem?.FeedbackAction is { } && feedbackItem.FeedbackAction != SolsaVel.Core.Services.Models.Coach.FeedbackAction.None)
            {
                HandleFeedbackAction(feedbackItem.FeedbackAction);
            }
            else
            {
                Ribbon?.Close();
                await NavigationService.Navigate<BravodexCoachViewModel, BaseSkiaViewModelParameter>(BaseSkiaViewModelParameter.FromCoach(Mode, CurrentSkiaResult));
            }
        }

        /// <summary>
        /// Only Try3d and SettingOutSlope do anything; any other action falls through without
        /// effect. Try3d switches to free 3D projection only when the volume view is not showing.
        /// </summary>
        private void HandleFeedbackAction(SolsaVel.Core.Services.Models.Coach.FeedbackAction feedbackAction)
        {
            switch (feedbackAction)
            {
                case SolsaVel.Core.Services.Models.Coach.FeedbackAction.Try3d:
                    if (!IsShowingVolume) SetProjectionMode(ProjectionModeEnum.Free3D);
                    break;

                case SolsaVel.Core.Services.Models.Coach.FeedbackAction.SettingOutSlope:
                    _browserService.OpenBrowser(Localisation.Url_User_Guide);
                    break;
            }
        }

        /// <summary>
        /// The Learn More callback only sets a flag; the browser opens after the dialog returns.
        /// Exactly one of the two closing analytics events is recorded. The message text depends on
        /// whether the mode is Target.
        /// </summary>
        private async Task OnViewRateMeasurementPageCommandPressed()
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedStartFinishDialog);

            bool shouldLearnMore = false;
            await _dialogService.ShowOptionsAsync(Localisation.Rate_Measurement_Title, Mode == MeasurementMode.Target ? Localisation.Rate_Measurement_Message_Setting_Out : Localisation.Rate_Measurement_Message,
                (Localisation.Ok, () => Task.CompletedTask),
                styleOne: ButtonStyle.Positive,
                icon: DialogIcon.Information,
                actionTwo: (Localisation.LearnMore, () =>
                {
                    shouldLearnMore = true;
                    return Task.CompletedTask;
                }),
                styleTwo: ButtonStyle.Neutral);

            if (shouldLearnMore)
            {
                AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedStartFinishLearnMore);
                await _browserService.OpenBrowser(BrowserService.ClosedShapeErrorHelpUrl);
            }
            else
            {
                AnalyticsService.Track(AnalyticsConstants.UserEvents.ClosedStartFinishDialog);
            }
        }
        #endregion

        #region Skia State Determination

        /// <summary>
        /// Maps the user's measurement type to the capture mode and passes the type along.
        /// OpenShape and ClosedShape share MultiPath and are told apart only by the type. Any value
        /// without a case, including Layer, throws InvalidEnumArgumentException.
        /// </summary>
        private async Task StartMeasurement(MeasurementType measurementType)
        {
            switch (measurementType)
            {
                case MeasurementType.Target:
                    await StartMeasurement(MeasurementMode.Target, measurementType);
                    break;
                case MeasurementType.Angle:
                    await StartMeasurement(MeasurementMode.AngleBetweenSurfaces, measurementType);
                    break;
                case MeasurementType.PointToPoint:
                    await StartMeasurement(MeasurementMode.Object, measurementType);
                    break;
                case MeasurementType.OpenShape:
                    await StartMeasurement(MeasurementMode.MultiPath, measurementType);
                    break;
                case MeasurementType.ClosedShape:
                    await StartMeasurement(MeasurementMode.MultiPath, measurementType);
                    break;
                case MeasurementType.FloorPlan:
                    await StartMeasurement(MeasurementMode.Floorplan, measurementType);
                    break;
                default:
                    throw new InvalidEnumArgumentException($"{measurementType} is not an implemented enum.");
            }
        }

        /// <summary>
        /// Raised by the onboarding service when a capture ends; a null Measurement means the user
        /// cancelled. Routing depends on IsLayer, and Reset runs after either handler, on cancel
        /// too.
        /// </summary>
        private void OnMeasurementResult(object sender, TakeMeasurementResult result)
        {
            if (result.IsLayer)
                OnFinishedNewLayer(result.Measurement);
            else
                OnFinishedNewMeasurement(result.Measurement);

            Reset();
        }

        #endregion

        #region MeasurementMode Handling

        /// <summary>
        /// A start request while a measurement is running is ignored. In this file,
        /// OnFinishedNewMeasurement and OnFinishedNewLayer clear the flag again. Volume and contour
        /// views are hidden and the ribbon is closed before control passes to the onboarding
        /// service.
        /// </summary>
        private async Task StartMeasurement(MeasurementMode mode, MeasurementType measurementType)
        {
            if (!IsMeasurementInProgress)
            {
                Logger.Singleton.Info(nameof(MeasurementModeViewModel), "Starting New Measurement");
                IsMeasurementInProgress = true;
                if (IsShowingVolume) ToggleVolumeView();
                if (IsShowingContours) ToggleContoursView(false);
                Ribbon?.Close();
                _audioControlService.Play(BravodexSFX.StartMeasurement);

                await _measurementOnBoardingService.GoToTakeMeasurementForMode(mode, measurementType);
                
            }
        }

        /// <summary>
        /// A null result means the capture was cancelled. The in-progress flag is cleared first in
        /// both paths.
        /// </summary>
        private void OnFinishedNewMeasurement(MeasurementResult result)
        {
            Logger.Singleton.Info(nameof(MeasurementModeViewModel), result is null ? "Measurement Cancelled" : "Measurement Finished");
            IsMeasurementInProgress = false;

            if (result is not null)
            {
                // A new result drops the background image and clears the edge and point selection
                // before anything is rebuilt.
                if (BackgroundRenderer is not null) BackgroundRenderer.Background = null;
                SelectedEdge = -1;
                SelectedPoint = -1;

                // A result counts as new when it replaces a loaded saved measurement or changes
                // the mode. For example, if a saved MultiPath measurement is open and the user
                // finishes a Target measurement, both branches run: the saved data is discarded,
                // the renderer is rebuilt for Target, and later saving is disabled and the title
                // becomes the mode's display name.
                bool newMeasurement = false;
                if (CurrentSavedMeasurement is not null)
                {
                    newMeasurement = true;
                    CurrentSavedMeasurement = null;
                    CurrentSavedViewInformation = null;
                    CurrentSkiaResult = null;
                    // The controller is handed the now-null result so the discarded measurement
                    // stops being drawn.
                    _skiaMeasurementController.SetResult(CurrentSkiaResult, false);
                }

                if (result.Mode != Mode)
                {
                    newMeasurement = true;
                    Mode = result.Mode;
                    SetupSkiaRenderer();
                    BuildSkiaSceneAndData();
                }

                FloorPlanRenderer?.ResetState();

                TargetRenderer?.SetTargets(result.TargetsStatus);

                if (newMeasurement)
                {
                    CanSave = false;
                    // The title is the converter's text for the mode. The as cast leaves it null
                    // if the converter returns something other than a string.
                    Title = _modeConverter.Convert(result.Mode, typeof(string), null, CultureInfo.CurrentCulture) as string;
                }

                // Tools and settings are applied before warnings are computed. Both warning lists
                // are filled in on the result before it goes to ProcessResult, auto-save and
                // change tracking.
                result.ApplyToolsAndSettings(_resultHandler, _deepLinkService);


                result.Warnings = _resultHandler.GetWarnings(result.Result, result.SpecificResult);
                result.ConsolidatedWarnings = _resultHandler.GetConsolidatedWarnings(result.Result, result.SpecificResult);

                ProcessResult(result);
                AutoSaveInBackground();
                _saveStateService.MarkAsChanged(result);
            }
            else
            {
                // On cancel, the earlier result, if any, is pushed back to the controller and its
                // warnings are shown again.
                _audioControlService.Play(BravodexSFX.ClearCancel);
                if (CurrentSkiaResult is not null)
                {
                    _skiaMeasurementController.SetResult(CurrentSkiaResult, false);
                    SetWarnings(CurrentSkiaResult);

                    _ = Task.Run(async () => await CheckForPendingUserPrompts());
                }
            }

            // The ribbon refreshes in both paths. The prompt check runs on an unawaited background
            // task, so this handler returns without waiting for any dialog.
            RefreshRibbonItems();
            _ = Task.Run(async () => await CheckForPendingUserPrompts());
        }

        /// <summary>
        /// Waits 350 ms, then asks the Bluetooth service whether to show the turn-on method prompt.
        /// The button callbacks record the choice in locals. The action stays "Closed" if no option
        /// is picked, and the checkbox state is captured as it changes. Both are sent to analytics
        /// after the dialog returns.
        /// </summary>
        private async Task CheckForPendingUserPrompts()
        {
            await Task.Delay(350);
            if (await _bluetoothService.ShouldPromptTurnOnMethodDialog())
            {
                var action = "Closed";
                var optOut = false;
                await _dialogService.ShowOptionsAsync(
                    Localisation.Turn_On_Method_Prompt_Dialog_Title,
                    Localisation.Turn_On_Method_Prompt_Dialog_Body,
                    (Localisation.Turn_On_Method_Prompt_Dialog_Option_Change, () =>
                    {
                        action = "Change";
                        // The Change option opens the turn-on method screen in the settings
                        // context with the Medium double-tap level preselected.
                        return NavigationService.Navigate<ChangeTurnOnMethodViewModel, ChangeTurnOnMethodParameter>(new ChangeTurnOnMethodParameter
                        {
                            Context = Context.Settings,
                            CurrentDoubleTapLevel = DoubleTapLevel.Medium
                        });
                    }),
                    styleOne: ButtonStyle.Positive,
                    icon: DialogIcon.Information,
                    actionTwo: (Localisation.Turn_On_Method_Prompt_Dialog_Option_Learn_More, () =>
                    {
                        action = "Learn More";
                        OnBrowserOpenUrl(BrowserService.TurnOnMethodHelpUrl);
                        return Task.CompletedTask;
                    }),
                    styleTwo: ButtonStyle.Negative,
                    checkBoxOptionAction: (Localisation.Turn_On_Method_Prompt_Dialog_Option_Check_Box, (selected) =>
                    {
                        optOut = selected;
                        return Task.CompletedTask;
                    }),
                    orientation: Orientation.Vertical);
                AnalyticsService.Track(AnalyticsConstants.SystemEvents.RotateTurnOnDialogShownEvent,
                    (AnalyticsConstants.Properties.RotatePromptAction, action), (AnalyticsConstants.Properties.RotatePromptCheckbox, optOut));
                
                // Opting out defers the prompt to DateTime.MaxValue. Otherwise it is deferred to
                // midnight seven days after today, or to five minutes from now when the developer
                // quick timeout is on. For example, a prompt dismissed at 15:00 without opting out
                // returns from the start of the seventh day after.
                var timeoutDate = DeveloperSettings.RotateDialogPromptQuickTimeout ? DateTime.Now.AddMinutes(5) : DateTime.Today.AddDays(7);
                AppDeviceSettings.TurnOnMethodPromptDeferralDate = optOut ? DateTime.MaxValue : timeoutDate;
            }
        }
        #endregion

        #region Layer Handling

        /// <summary>
        /// Needs an existing result and stops if HandleSaveIfNeededPrompt returns false. Otherwise
        /// it marks a capture in progress and starts a MultiPath capture of type Layer, passing the
        /// current result.
        /// </summary>
        private async Task AddNewLayer()
        {
            if (CurrentSkiaResult is null) return;

            var didContinue = await HandleSaveIfNeededPrompt();
            if (!didContinue)
            {
                Logger.Singleton.Warn(nameof(MeasurementModeViewModel), "Cancelling AddNewLayer as user wants to save (or cancel)");
                return;
            }

            Logger.Singleton.Info(nameof(MeasurementModeViewModel), "Adding New Layer");
            IsMeasurementInProgress = true;
            if (IsShowingVolume) ToggleVolumeView();
            if (IsShowingContours) ToggleContoursView(false);

            _audioControlService.Play(BravodexSFX.StartMeasurement);

            var mode = MeasurementMode.MultiPath;
            // The saved view, or failing that the current camera view, is stored on the result for
            // the capture flow. OnFinishedNewLayer later puts CurrentSavedViewInformation back.
            CurrentSkiaResult.ViewInformation = CurrentSavedViewInformation ?? CameraRenderer?.Camera?.GetViewInformation();
            await _measurementOnBoardingService.GoToTakeMeasurementForMode(mode, MeasurementType.Layer, CurrentSkiaResult);
        }

        /// <summary>
        /// Expects CurrentSkiaResult to be non-null, because it is dereferenced before the
        /// null-result check. A null result means the layer capture was cancelled.
        /// </summary>
        private void OnFinishedNewLayer(MeasurementResult result)
        {
            Logger.Singleton.Info(nameof(MeasurementModeViewModel), result is null ? "Add New Layer Cancelled" : "Add New Layer Finished");
            IsMeasurementInProgress = false;
            CurrentSkiaResult.ViewInformation = CurrentSavedViewInformation;

            if (result is not null)
            {
                Logger.Singleton.Info(nameof(MeasurementModeViewModel), "Adding New Layer - Measured");

                // sublayerSearch is only the letters of the default sub-layer name format, with an
                // empty string in place of the number.
                var nextSubLayerNumber = 0;
                var sublayerSearch = string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, string.Empty).Where(char.IsLetter).Aggregate(string.Empty, (x, y) => x + y);

                // Walks completed layers in order and stops at the first in-progress one. A null
                // Layers list makes the comparison false, so the loop is skipped.
                for (int i = 0; i < CurrentSkiaResult.Layers?.Count; i++)
                {
                    var layer = CurrentSkiaResult.Layers[i];

                    if (layer.InProgress)
                        break;

                    // An unnamed layer is given the default name with its 1-based position. Only
                    // names whose letters match the default pattern count. All their digits are
                    // joined and parsed, and the next number becomes the largest found plus one.
                    // For example, matching names numbered 1 and 3 give 4.
                    var layerName = string.IsNullOrEmpty(layer.Name) ? string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, i + 1) : layer.Name;
                    string nameLetters = layerName.Where(char.IsLetter).Aggregate(string.Empty, (x, y) => x + y);
                    string nameNumbers = layerName.Where(char.IsNumber).Aggregate(string.Empty, (x, y) => x + y);

                    if (nameLetters.Equals(sublayerSearch))
                    {
                        if (int.TryParse(nameNumbers, out var number))
                            nextSubLayerNumber = Math.Max(nextSubLayerNumber, number + 1);
                    }
                }

                // If no name matched, the layer count is used, and it already includes the
                // in-progress layer. For example, two custom-named layers plus the new one give 3.
                // A null list gives 1.
                if (nextSubLayerNumber == 0)
                    nextSubLayerNumber = CurrentSkiaResult.Layers?.Count ?? 1;

                // If the captured layer cannot be found, an error is logged and the result is
                // rebuilt. The method then returns early, skipping the ribbon refresh and prompt
                // check below.
                var inProgressLayer = CurrentSkiaResult.Layers?.FirstOrDefault(x => x.InProgress);

                if(inProgressLayer is null)
                {
                    Logger.Singleton.Error(nameof(MeasurementModeViewModel), "New Layer is missing when trying to update");
                    RebuildSkiaResult(true);
                    return;
                }

                // The layer is marked complete and its tools and settings are applied before it is
                // named, selected and rebuilt into the scene.
                inProgressLayer.InProgress = false;
                inProgressLayer.ApplyToolsAndSettings(_resultHandler, _deepLinkService);


                var name = string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, nextSubLayerNumber);
                inProgressLayer.Name = name;
                SelectedLayer = CurrentSkiaResult.Layers?.Count ?? 0;
                RebuildSkiaResult(true);

                Reset();

                AutoSaveInBackground();
                _saveStateService.MarkAsChanged(CurrentSkiaResult);

                // Records the new layer's name, plus the measurement id, mode and stick flag,
                // after the change is saved and tracked.
                AnalyticsService.Track(AnalyticsConstants.UserEvents.AddedLayerEvent, (AnalyticsConstants.Properties.NameProperty, name),
                    (AnalyticsConstants.Properties.MeasurementIdProperty, CurrentSkiaResult?.Id),
                    (AnalyticsConstants.Properties.MeasurementTypeProperty, CurrentSkiaResult?.Mode.ToString()),
                    (AnalyticsConstants.Properties.StickUsedProperty, CurrentSkiaResult?.StickUsed));

                Logger.Singleton.Info(nameof(MeasurementModeViewModel), "Adding New Layer - Applied");
            }
            else
            {
                // On cancel, any in-progress layers are removed, and a rebuild happens only if
                // something was actually removed.
                Logger.Singleton.Info(nameof(MeasurementModeViewModel), "New Layer Cancelled");
                _audioControlService.Play(BravodexSFX.ClearCancel);
                if (CurrentSkiaResult?.RemoveInProgressLayers() ?? false)
                    RebuildSkiaResult(true);
            }
            // As with new measurements, the ribbon refreshes and the prompt check is scheduled in
            // the background after both success and cancel.
            RefreshRibbonItems();
            _ = Task.Run(async () => await CheckForPendingUserPrompts());
        }
        #endregion
    }
}
