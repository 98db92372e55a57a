/*
 * Applies the edit ribbon's actions to one measurement layer's result: it adds, removes or adjusts
 * tools (complete, corner extrapolation, square-up, height interpolation), toggles ignored points,
 * resets edits, and opens the cut-and-fill, depth and background editors. Each edit follows the
 * same path: check that the layer has a result, change its tools or points, raise
 * OnRebuildSkiaResult so listeners redraw, record an analytics event, and usually mark the
 * measurement as changed through the save-state service. Every Toggle method, ResetEdits and
 * ProcessEditBackground catch and log any exception, so a failed edit never reaches the caller.
 * Background editing takes two calls: StartEditBackground raises OnBusyChanged with true and
 * navigates, and ProcessEditBackground handles the returned message and raises it with false.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;
using MvvmCross.Navigation;

namespace SolsaVel.Core.RibbonState.Services
{
    /// <summary>
    /// Keeps no per-measurement state of its own; the layer, drawing args and renderer come in on
    /// each call, so one instance can serve any measurement.
    /// </summary>
    public class RibbonEditService : IRibbonEditService
    {
        /// <summary>
        /// Gets one event per user edit; properties are built with string interpolation, so a null
        /// measurement yields empty strings rather than an exception.
        /// </summary>
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Used only when adding a complete tool, to let the user pick the kind of complete.
        /// </summary>
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Opens the cut-and-fill, depth and background editing view models.
        /// </summary>
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Flags a measurement as having unsaved edits; most methods hand it the measurement from
        /// the drawing args, while ToggleCompleteTool hands it the result it was given.
        /// </summary>
        private readonly ISaveStateService _saveStateService;

        /// <summary>
        /// Asks listeners to rebuild the drawn result after the layer changed; every raise passes
        /// true except ToggleIgnorePoint, which passes false, and the handler decides what the flag
        /// means.
        /// </summary>
        public event EventHandler<bool> OnRebuildSkiaResult;
        /// <summary>
        /// Raised with true when the background editor opens and with false once its result message
        /// has been processed.
        /// </summary>
        public event EventHandler<bool> OnBusyChanged;

        /// <summary>
        /// Only stores the dependencies; none are checked for null here, so a missing one fails at
        /// the first method that uses it.
        /// </summary>
        public RibbonEditService(IAnalyticsService analyticsService,
                                 IDialogService dialogService,
                                 IMvxNavigationService navigationService,
                                 ISaveStateService saveStateService)
        {
            _analyticsService = analyticsService;
            _dialogService = dialogService;
            _navigationService = navigationService;
            _saveStateService = saveStateService;
        }

        #region Edit Mode

        /// <summary>
        /// Adds a complete tool when the layer lacks one and removes it otherwise; the add path can
        /// await a dialog, so callers should await this before reading the layer's tools.
        /// </summary>
        public async Task ToggleCompleteTool(MeasurementResultLayer layer, MeasurementResult result)
        {
            try
            {
                // With no layer or no result nothing happens, not even MarkAsChanged.
                if (layer?.Result != null)
                {
                    if (layer.HasTool<BravodexCompleteTool>())
                        RemoveCompleteTool(layer, result);
                    else
                        await AddCompleteTool(layer, result);

                    // Runs once either branch returns, however the add path ended.
                    _saveStateService.MarkAsChanged(result);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so an awaiting caller finishes normally
                // even if the dialog or a tool call threw.
                Logger.Singleton.Error($"{nameof(RibbonEditService)}.{nameof(ToggleCompleteTool)}", $"Error -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
        }

        /// <summary>
        /// Strips every complete tool from the result, raises a rebuild, then tracks a closed-shape
        /// event carrying the measurement's id, mode and stick flag.
        /// </summary>
        private void RemoveCompleteTool(MeasurementResultLayer layer, MeasurementResult? result)
        {
            // Repeats the caller's checks, so the method does nothing when the layer has no result
            // or no complete tool.
            if (layer?.Result == null)
                return;

            if (layer.HasTool<BravodexCompleteTool>())
            {
                Logger.Singleton.Info(nameof(RibbonEditService), $"Removing Complete Tool from layer {layer.Name}");

                layer?.Result?.RemoveToolsOfType(typeof(BravodexCompleteTool));
                OnRebuildSkiaResult?.Invoke(this, true);

                Logger.Singleton.Info(nameof(RibbonEditService), $"Removed Complete Tool from layer {layer.Name}");

                _analyticsService.Track(
                    AnalyticsConstants.UserEvents.ClosedShapeEvent,
                    (AnalyticsConstants.Properties.MeasurementIdProperty, $"{result?.Id}"),
                    (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{result?.Mode}"),
                    (AnalyticsConstants.Properties.StickUsedProperty, $"{result?.StickUsed}"));
            }
        }

        /// <summary>
        /// Picks the complete mode, if needed by asking the user, adds the tool through the
        /// synchronous overload, raises a rebuild and tracks the event; it returns early with
        /// nothing added when the user cancels or the dialog reports failure.
        /// </summary>
        private async Task AddCompleteTool(MeasurementResultLayer layer, MeasurementResult? result)
        {
            if (layer?.Result == null)
                return;

            if (!layer.HasTool<BravodexCompleteTool>())
            {
                var cancelled = false;
                // When this is false no dialog is shown and the mode is always JoinSF.
                var askUser = BravodexCompleteTool.ShouldOfferUserChoice(layer.Result);

                // Special Case - when forcing a middle leg complete, as the only difference to the 
                // complete is the ability to join a corner which doesn't exist. We consider the primary-choice
                // join to be an entire circuit complete, and the secondary-choice (only ability without
                // sticks) to be a Middle Leg Complete
                var lastLeg = layer.Result.ErrorPercentage >= 10d;

                // The dialog is only shown when the result offers a choice; otherwise cancelled
                // and lastLeg keep their starting values.
                if (askUser)
                {
                    Logger.Singleton.Info(nameof(RibbonEditService), $"Asking User what Complete Tool to add to layer {layer.Name}");

                    // Each button's callback only sets a local flag and returns a completed task,
                    // so the choice is read after the await; a false return ends the method
                    // without adding a tool.
                    var success = await _dialogService.ShowOptionsAsync(Localisation.Complete_Tool_Option_Dialog_Title, Localisation.Complete_Tool_Option_Dialog_Body,
                                                                            (Localisation.Complete_Tool_Option_Dialog_Join, () =>
                                                                                                                            {
                                                                                                                                // Choosing join clears lastLeg, which leads to
                                                                                                                                // JoinSF below.
                                                                                                                                lastLeg = false;
                                                                                                                                return Task.CompletedTask;
                                                                                                                            }), ButtonStyle.Neutral, DialogIcon.None,
                                                                            (Localisation.Complete_Tool_Option_Dialog_Edge, () =>
                                                                                                                            {
                                                                                                                                // Choosing the edge option sets lastLeg, which leads
                                                                                                                                // to LastLeg below.
                                                                                                                                lastLeg = true;
                                                                                                                                return Task.CompletedTask;
                                                                                                                            }), ButtonStyle.Neutral,
                                                                            (Localisation.Cancel_key, () =>
                                                                                                      {
                                                                                                          // Cancel only records the choice; the return happens
                                                                                                          // after the dialog closes.
                                                                                                          cancelled = true;
                                                                                                          return Task.CompletedTask;
                                                                                                      }), ButtonStyle.Neutral);

                    if (!success)
                        return;
                }

                // cancelled starts false and only the cancel callback sets it, so this exits only
                // after the user pressed cancel in the dialog.
                if (cancelled)
                {
                    Logger.Singleton.Info(nameof(RibbonEditService), $"Cancelling Adding Complete Tool to layer {layer.Name}");
                    return;
                }

                // Without a choice the mode is JoinSF whatever lastLeg holds; with a choice
                // lastLeg decides. For example, ErrorPercentage 12 starts lastLeg at true, but
                // pressing join sets it to false, so JoinSF is added; pressing the edge option
                // adds LastLeg.
                if (!askUser)
                    AddCompleteTool(layer, BravodexCompleteTool.CompleteModeEnum.JoinSF);
                else if (lastLeg)
                    AddCompleteTool(layer, BravodexCompleteTool.CompleteModeEnum.LastLeg);
                else
                    AddCompleteTool(layer, BravodexCompleteTool.CompleteModeEnum.JoinSF);

                // Raised only on the path where a tool was actually added.
                OnRebuildSkiaResult?.Invoke(this, true);

                _analyticsService.Track(
                    AnalyticsConstants.UserEvents.OpenedUpMeasurementEvent,
                    (AnalyticsConstants.Properties.MeasurementIdProperty, $"{result?.Id}"),
                    (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{result?.Mode}"));
            }
        }

        /// <summary>
        /// Synchronous overload with no checks; layer.Result must be non-null, which the async
        /// caller has already ensured.
        /// </summary>
        private void AddCompleteTool(MeasurementResultLayer layer, BravodexCompleteTool.CompleteModeEnum completeMode)
        {
            Logger.Singleton.Info(nameof(RibbonEditService), $"Adding Complete Tool ({completeMode}) to layer {layer.Name}");

            layer.Result.AddTool(new BravodexCompleteTool(completeMode));

            Logger.Singleton.Info(nameof(RibbonEditService), $"Added Complete Tool ({completeMode}) to layer {layer.Name}");
        }

        public void ToggleIgnorePoint(MeasurementResultLayer layer, SkiaDrawingEventArgs currentSkiaArgs, BravodexPoint? selectedPoint,
                                      bool duringMeasurement = false)
        {
            try
            {
                // Both the layer and its result must exist; otherwise nothing is tracked, toggled
                // or marked.
                var result = layer?.Result;
                if (result != null)
                {
                    // was set ignore (not cancel it)
                    if (selectedPoint == null || !selectedPoint.IsIgnorePoint())
                        _analyticsService.Track(
                            AnalyticsConstants.UserEvents.IgnoredStepEvent,
                            (AnalyticsConstants.Properties.MeasurementIdProperty, $"{currentSkiaArgs?.Measurement?.Id}"),
                            (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{currentSkiaArgs?.Measurement?.Mode}"),
                            (AnalyticsConstants.Properties.StickUsedProperty, $"{currentSkiaArgs?.Measurement?.StickUsed}"),
                            (AnalyticsConstants.Properties.ContextProperty, duringMeasurement ? "Measurement" : "Post Measurement"));

                    // The analytics check above runs before the toggle because toggling flips
                    // IsIgnorePoint; a null or not-yet-ignored point counts as newly ignored,
                    // while undoing an ignore is not tracked.
                    Logger.Singleton.Info(nameof(RibbonEditService), $"Toggling Ignore Point for Point ID {selectedPoint?.ID} in layer {layer.Name}");

                    // A null selectedPoint is passed on unchanged; the result decides what
                    // toggling it means.
                    result.ToggleIgnorePoint(selectedPoint);
                    // Unlike every other edit here, the rebuild is requested with false.
                    OnRebuildSkiaResult?.Invoke(this, false);

                    Logger.Singleton.Info(nameof(RibbonEditService), $"Toggled Ignore Point for Point ID {selectedPoint?.ID} in layer {layer.Name}");

                    // Marks the measurement from the drawing args, not layer.Result, so with null
                    // args a null is passed on.
                    _saveStateService.MarkAsChanged(currentSkiaArgs?.Measurement);
                }
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error($"{nameof(RibbonEditService)}.{nameof(ToggleIgnorePoint)}", $"Error -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
        }

        /// <summary>
        /// Adds a corner extrapolation tool on the selected edge when that edge qualifies;
        /// otherwise removes the extrapolation tool behind a selected extrapolated point. Each
        /// successful path clears the renderer's selection, rebuilds and marks the measurement
        /// changed.
        /// </summary>
        public void ToggleExtrapolateCorner(MeasurementResultLayer? layer, SkiaDrawingEventArgs? currentSkiaArgs,
                                            ISkiaSelectableRenderer? renderer)
        {
            try
            {
                if (layer?.Result == null || renderer == null)
                    return;

                // Extrapolating the selected edge takes priority; the undo path is only considered
                // when no eligible edge is selected.
                if (EdgeCanBeExtrapolated(layer, renderer))
                {
                    _analyticsService.Track(
                        AnalyticsConstants.UserEvents.ExtrapolatedCornerEvent,
                        (AnalyticsConstants.Properties.MeasurementIdProperty, $"{currentSkiaArgs?.Measurement?.Id}"),
                        (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{currentSkiaArgs?.Measurement?.Mode}"),
                        (AnalyticsConstants.Properties.StickUsedProperty, $"{currentSkiaArgs?.Measurement?.StickUsed}"));

                    // EdgeCanBeExtrapolated has already confirmed that SelectedBravodexEdge is not
                    // null.
                    var edge = renderer.SelectedBravodexEdge;

                    var startPoint = edge.Start;
                    var endPoint = edge.End;

                    Logger.Singleton.Info(nameof(RibbonEditService), $"Adding Corner Extrapolate tool for points {startPoint.ID} and {endPoint.ID} in layer {layer.Name}");

                    // The tool receives both edge endpoints and the result it belongs to.
                    layer.Result.AddTool(new BravodexCornerExtrapolationTool(startPoint, endPoint, layer.Result));
                    // -1 is the value GetSelectedPoint and this class treat as no selection, so
                    // the old edge index is not kept across the rebuild.
                    renderer.SelectedEdge = -1;
                    OnRebuildSkiaResult?.Invoke(this, true);

                    Logger.Singleton.Info(nameof(RibbonEditService), $"Added Corner Extrapolate tool for points {startPoint.ID} and {endPoint.ID} in layer {layer.Name}");

                    _saveStateService.MarkAsChanged(currentSkiaArgs?.Measurement);
                }
                else
                {
                    // Returns null when nothing is selected or the index is outside the point
                    // list.
                    var selectedPoint = GetSelectedPoint(layer, renderer);

                    // Only points flagged as extrapolated are undone; any other selection leaves
                    // the layer unchanged, with no rebuild and no save mark.
                    if (selectedPoint?.IsExtrapolated == true)
                    {
                        Logger.Singleton.Info(nameof(RibbonEditService), $"Removing Corner Extrapolate tool {selectedPoint.ToolID} for point {selectedPoint.ID} in layer {layer.Name}");

                        // Removes just the one tool identified by the point's ToolID and leaves
                        // other tools in place.
                        layer.Result.RemoveToolWithID(selectedPoint.ToolID);
                        // Clears the point selection, since the selected point came from the tool
                        // just removed.
                        renderer.SelectedPoint = -1;
                        OnRebuildSkiaResult?.Invoke(this, true);

                        Logger.Singleton.Info(nameof(RibbonEditService), $"Removed Corner Extrapolate tool {selectedPoint.ToolID} for point {selectedPoint.ID} in layer {layer.Name}");

                        _saveStateService.MarkAsChanged(currentSkiaArgs?.Measurement);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error($"{nameof(RibbonEditService)}.{nameof(ToggleExtrapolateCorner)}", $"Error -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
        }

        /// <summary>
        /// True when the selected edge qualifies for extrapolation or the selected point itself
        /// reports that it can be unextrapolated; it performs no change.
        /// </summary>
        public bool CornerCanBeExtrapolatedOrUndone(MeasurementResultLayer? layer, ISkiaSelectableRenderer? renderer)
        {
            return EdgeCanBeExtrapolated(layer, renderer) || IsCurrentPointUnextrapolateable(layer, renderer);
        }

        /// <summary>
        /// Delegates the decision to the selected point; no selection, an out-of-range index or a
        /// missing layer result gives false.
        /// </summary>
        private bool IsCurrentPointUnextrapolateable(MeasurementResultLayer? layer, ISkiaSelectableRenderer? renderer)
        {
            if (layer?.Result == null || renderer == null)
                return false;

            var selectedPoint = GetSelectedPoint(layer, renderer);

            return selectedPoint?.IsExtrapolatedPointUnextrapolateable() == true;
        }

        /// <summary>
        /// An edge qualifies only if it is neither the first edge nor one of the last ones. For
        /// example, with 6 points, Count - 2 is 4, so SelectedEdge 1, 2 or 3 qualifies while 0, 4
        /// and above do not.
        /// </summary>
        private bool EdgeCanBeExtrapolated(MeasurementResultLayer? layer, ISkiaSelectableRenderer? renderer)
        {
            if (layer?.Result == null || renderer == null)
                return false;

            // If Points is null the lifted comparison against a null count is false, so the edge
            // does not qualify.
            return renderer.SelectedBravodexEdge != null &&
                   renderer.SelectedEdge >= 1 &&
                   renderer.SelectedEdge < layer?.Result?.Points?.Count - 2;
        }

        /// <summary>
        /// Maps the renderer's selected index to a point of the layer's result, or null.
        /// </summary>
        private BravodexPoint? GetSelectedPoint(MeasurementResultLayer? layer, ISkiaSelectableRenderer? renderer)
        {
            if (renderer == null || renderer.SelectedPoint == -1)
                return null;

            // The index must fall inside the list; a null layer, result or point list makes the
            // comparison false, so null is returned.
            if (renderer.SelectedPoint >= 0 && renderer.SelectedPoint < layer?.Result?.Points?.Count)
                return layer.Result.Points[renderer.SelectedPoint];

            return null;
        }

        /// <summary>
        /// Sets the square-up level from the ribbon type. Off removes the tool; Low, Med and High
        /// add it or update its angle. The type is also mapped to an analytics level.
        /// </summary>
        public void ToggleSquareUp(RibbonTypeEnum type, MeasurementResultLayer layer, SkiaDrawingEventArgs currentSkiaArgs)
        {
            try
            {
                if (layer?.Result != null)
                {
                    Logger.Singleton.Info($"{nameof(RibbonEditService)}.{nameof(ToggleSquareUp)}", $"Setting Square Up level {type} for layer {layer.Name}");

                    // Read once before any change, so the branches below know whether to remove,
                    // update or add.
                    var hasSquareUpTool = layer?.HasTool<BravodexSquareUpTool>() == true;

                    // Off with no tool present changes nothing and leaves the measurement
                    // unmarked, though the rebuild below still fires.
                    if (type == RibbonTypeEnum.Edit_SquareUp_Off)
                    {
                        if (hasSquareUpTool)
                        {
                            Logger.Singleton.Info($"{nameof(RibbonEditService)}.{nameof(ToggleSquareUp)}", $"Removing Square Up tool for layer {layer.Name}");

                            layer.Result.RemoveToolsOfType(typeof(BravodexSquareUpTool));

                            // The measurement is only marked when a tool was actually removed.
                            _saveStateService.MarkAsChanged(currentSkiaArgs?.Measurement);
                        }
                    }
                    else
                    {
                        // Any type other than the three levels falls to the off value, both here
                        // and for the angle.
                        var squareUpLevel = type switch
                                            {
                                                RibbonTypeEnum.Edit_SquareUp_Low => AnalyticsConstants.Values.SquareUpLowValue,
                                                RibbonTypeEnum.Edit_SquareUp_Med => AnalyticsConstants.Values.SquareUpMediumValue,
                                                RibbonTypeEnum.Edit_SquareUp_High => AnalyticsConstants.Values.SquareUpHighValue,
                                                _ => AnalyticsConstants.Values.SquareUpOffValue
                                            };

                        // Low, Med and High take entries 0, 1 and 2 of SquareUpStrengths, so that
                        // array needs at least three entries; other types get an angle of 0.
                        var squareUpAngle = type switch
                                            {
                                                RibbonTypeEnum.Edit_SquareUp_Low => MeasurementModeOptionSettings.SquareUpStrengths[0],
                                                RibbonTypeEnum.Edit_SquareUp_Med => MeasurementModeOptionSettings.SquareUpStrengths[1],
                                                RibbonTypeEnum.Edit_SquareUp_High => MeasurementModeOptionSettings.SquareUpStrengths[2],
                                                _ => 0
                                            };

                        // Marked before the tool changes, so the flag stays set even if the update
                        // below throws.
                        _saveStateService.MarkAsChanged(currentSkiaArgs?.Measurement);

                        _analyticsService.Track(
                            AnalyticsConstants.UserEvents.SquaredUpMeasurementEvent,
                            (AnalyticsConstants.Properties.MeasurementIdProperty, $"{currentSkiaArgs?.Measurement?.Id}"),
                            (AnalyticsConstants.Properties.SquareUpLevelProperty, squareUpLevel),
                            (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{currentSkiaArgs?.Measurement?.Mode}"),
                            (AnalyticsConstants.Properties.StickUsedProperty, $"{currentSkiaArgs?.Measurement?.StickUsed}"));

                        Logger.Singleton.Info($"{nameof(RibbonEditService)}.{nameof(ToggleSquareUp)}", $"Setting Square Up to {squareUpAngle} for layer {layer.Name}");

                        // Updating the existing tool rather than adding a second keeps a single
                        // square-up tool on the result.
                        if (hasSquareUpTool)
                            layer.Result.UpdateSquareUpToAngle(squareUpAngle);
                        else
                            layer.Result.AddTool(new BravodexSquareUpTool(squareUpAngle));
                    }

                    // Raised after both branches, including Off when no tool was present.
                    OnRebuildSkiaResult?.Invoke(this, true);

                    Logger.Singleton.Info($"{nameof(RibbonEditService)}.{nameof(ToggleSquareUp)}", $"Set Square Up level {type} for layer {layer.Name}");
                }
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error($"{nameof(RibbonEditService)}.{nameof(ToggleSquareUp)}", $"Error -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
        }

        /// <summary>
        /// Reruns automatic point ignoring on the layer's result, then rebuilds, tracks the event
        /// and marks the measurement changed.
        /// </summary>
        public void ToggleAutoIgnore(MeasurementResultLayer layer, SkiaDrawingEventArgs currentSkiaArgs)
        {
            try
            {
                if (layer?.Result != null)
                {
                    _analyticsService.Track(
                        AnalyticsConstants.UserEvents.AutoIgnoredStepsEvent,
                        (AnalyticsConstants.Properties.MeasurementIdProperty, $"{currentSkiaArgs?.Measurement?.Id}"),
                        (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{currentSkiaArgs?.Measurement?.Mode}"),
                        (AnalyticsConstants.Properties.StickUsedProperty, $"{currentSkiaArgs?.Measurement?.StickUsed}"));

                    Logger.Singleton.Info($"{nameof(RibbonEditService)}.{nameof(ToggleAutoIgnore)}", $"Setting AutoIgnore for layer{layer.Name}");

                    // Earlier auto-ignore results are cleared first, then the flag is set and the
                    // points recalculated, so the rebuild draws the fresh outcome rather than a
                    // mix of old and new.
                    layer.Result.ResetAutoIgnore();
                    layer.Result.FlagAutoIgnore = true;
                    layer.Result.CalculatePoints();
                    OnRebuildSkiaResult?.Invoke(this, true);

                    Logger.Singleton.Info($"{nameof(RibbonEditService)}.{nameof(ToggleAutoIgnore)}", $"Set AutoIgnore for layer {layer.Name}");

                    _saveStateService.MarkAsChanged(currentSkiaArgs?.Measurement);
                }
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error($"{nameof(RibbonEditService)}.{nameof(ToggleAutoIgnore)}", $"Error -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
        }

        /// <summary>
        /// Toggles the height interpolation tool on the layer's result, recalculates the points,
        /// rebuilds and marks the measurement changed.
        /// </summary>
        public void ToggleInterpolateZTool(MeasurementResultLayer? layer, SkiaDrawingEventArgs currentSkiaArgs)
        {
            try
            {
                if (layer?.Result != null)
                {
                    Logger.Singleton.Info($"{nameof(RibbonEditService)}.{nameof(ToggleInterpolateZTool)}", $"Toggling Z Interpolation for layer, {layer?.Name}");

                    // The layer's own HasTool check decides whether to remove or add, so the tool
                    // is never added twice by this method.
                    if (layer?.HasTool<BravodexFlightPointZInterpTool>() == true)
                    {
                        layer?.Result?.RemoveToolsOfType(typeof(BravodexFlightPointZInterpTool));

                        Logger.Singleton.Info($"{nameof(RibbonEditService)}.{nameof(ToggleInterpolateZTool)}", $"Removed Z Interpolation Tool for layer {layer?.Name}");

                        // Removing the tool is tracked with the value "True Height Smoothing";
                        // adding it, in the branch below, with "Linear Height Smoothing".
                        _analyticsService.Track(AnalyticsConstants.UserEvents.TracePathElevationChangeEvent,
                            (AnalyticsConstants.Properties.ValueProperty, "True Height Smoothing"),
                            (AnalyticsConstants.Properties.ContextProperty, "Toolbar"));
                    }
                    else
                    {
                        layer?.Result?.AddTool(new BravodexFlightPointZInterpTool());

                        Logger.Singleton.Info($"{nameof(RibbonEditService)}.{nameof(ToggleInterpolateZTool)}", $"Applied Z Interpolation Tool for layer {layer?.Name}");

                        _analyticsService.Track(AnalyticsConstants.UserEvents.TracePathElevationChangeEvent,
                            (AnalyticsConstants.Properties.ValueProperty, "Linear Height Smoothing"),
                            (AnalyticsConstants.Properties.ContextProperty, "Toolbar"));
                    }

                    // Points are recalculated in both branches so the drawn heights follow the
                    // tool change.
                    layer?.Result?.CalculatePoints();
                    OnRebuildSkiaResult?.Invoke(this, true);

                    _saveStateService.MarkAsChanged(currentSkiaArgs?.Measurement);
                }
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error($"{nameof(RibbonEditService)}.{nameof(ToggleInterpolateZTool)}", $"Error -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
        }

        /// <summary>
        /// Clears the result's tools and ignored points and restores its start, finish and datum
        /// points, while keeping a snap tool if one was present; then it recalculates and rebuilds.
        /// </summary>
        public void ResetEdits(MeasurementResultLayer? layer)
        {
            try
            {
                if (layer?.Result != null)
                {
                    Logger.Singleton.Info($"{nameof(RibbonEditService)}.{nameof(ResetEdits)}", $"Resetting Tools for layer {layer?.Name}");

                    // Read before the reset, because ResetToolsAndIgnore clears the tool list and
                    // the snap tool has to be restored afterwards.
                    var hasSnapXYTool = layer?.Result?.HasToolOfType(typeof(BravodexSnapXYTool)) == true;

                    layer?.Result?.ResetToolsAndIgnore();
                    layer?.Result?.ResetStartFinishDatumPoints();

                    if (hasSnapXYTool)
                        layer?.Result?.AddTool(new BravodexSnapXYTool());

                    // Recalculated after the snap tool is re-added, so the points reflect it.
                    layer?.Result?.CalculatePoints();

                    OnRebuildSkiaResult?.Invoke(this, true);

                    Logger.Singleton.Info($"{nameof(RibbonEditService)}.{nameof(ResetEdits)}", $"Reset Tools for layer {layer?.Name}");

                    // The event carries no measurement properties.
                    _analyticsService.Track(AnalyticsConstants.UserEvents.ResetMeasurementEvent);
                }
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error($"{nameof(RibbonEditService)}.{nameof(ResetEdits)}", $"Error -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
        }

        #endregion

        #region Overlays

        /// <summary>
        /// Tracks the opening, then returns the navigation task with the measurement as its parent.
        /// </summary>
        public Task StartCutAndFill(MeasurementResult measurement)
        {
            _analyticsService.Track(AnalyticsConstants.UserEvents.OpenedCutAndFillView);

            var param = new MeasurementCutAndFillViewModelParameter { Parent = measurement };

            return _navigationService.Navigate<MeasurementCutAndFillViewModel, MeasurementCutAndFillViewModelParameter>(param);
        }

        /// <summary>
        /// Same pattern as StartCutAndFill, for the depth view.
        /// </summary>
        public Task StartDepthMode(MeasurementResult measurement)
        {
            _analyticsService.Track(AnalyticsConstants.UserEvents.OpenedDepthView);

            var param = new MeasurementDepthViewModelParameter { Parent = measurement };

            return _navigationService.Navigate<MeasurementDepthViewModel, MeasurementDepthViewModelParameter>(param);
        }

        #endregion

        #region Background

        /// <summary>
        /// Opens the background editor with the current view, drawing data, scene size and the
        /// renderer's current background as the starting result; with no renderer it does nothing
        /// and returns a completed task.
        /// </summary>
        public Task StartEditBackground(MeasurementResult? result,
                                        ViewInformation? currentViewInformation,
                                        SkiaDrawingEventArgs? currentSkiaArgs,
                                        ISkiaBackgroundRenderer? renderer,
                                        SkiaSceneExtended skiaScene)
        {
            if (renderer == null)
                return Task.CompletedTask;

            var parameter = new BackgroundEditViewModelParameter
            {
                Measurement = result,
                ViewInformation = currentViewInformation,
                DrawingData = currentSkiaArgs,
                Width = skiaScene.Width,
                Height = skiaScene.Height,
                OriginalResult = new BackgroundEditViewModelResult { Background = renderer.Background }
            };

            // Busy is raised before navigating, and ProcessEditBackground raises it again with
            // false.
            OnBusyChanged?.Invoke(this, true);

            return _navigationService.Navigate<BackgroundEditViewModel, BackgroundEditViewModelParameter>(parameter);
        }

        /// <summary>
        /// Applies the background returned by the editor to the renderer, or tracks a cancellation
        /// when the message holds no result; in both cases busy is then cleared.
        /// </summary>
        public void ProcessEditBackground(ViewModelResultMessage message, ISkiaBackgroundRenderer? renderer,
                                          SkiaSceneExtended skiaScene)
        {
            try
            {
                // With no renderer it returns before busy is cleared.
                if (renderer == null)
                    return;

                var result = message.GetResult<BackgroundEditViewModelResult>(true);

                // A null result is treated as the user cancelling the edit.
                if (result != null)
                {
                    renderer.Background = result.Background;
                    // Marks the measurement carried inside the returned result, not one passed in
                    // by the caller.
                    _saveStateService.MarkAsChanged(result?.Result);
                }
                else
                {
                    _analyticsService.Track($"{nameof(BackgroundEditViewModel)} - {AnalyticsConstants.Background_Edit_Changes_Cancelled}");
                }

                // Paired with the true raised in StartEditBackground, whether the edit was applied
                // or cancelled.
                OnBusyChanged?.Invoke(this, false);
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error($"{nameof(RibbonEditService)}.{nameof(ProcessEditBackground)}", $"Error -> {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
        }

        #endregion
    }
}
