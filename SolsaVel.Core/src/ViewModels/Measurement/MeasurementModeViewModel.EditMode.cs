/*
 * Handles the edit modes of the measurement canvas: choosing a start point, editing paths (split,
 * join, change type, set start), cross-section point picking, and a fullscreen toggle. The shared
 * state is CurrentEditMode plus the selection indices (SelectedPoint, SelectedEdge, SelectedPath)
 * and the edit start point and layer, which live on the editable renderer rather than in this view
 * model. Each "show" or enter method sets the mode, adjusts the selectable renderer's blocking
 * flags, clears selection, invalidates the renderer and raises change notifications;
 * OnEditModeCancelCommand undoes this. Every successful path edit changes the selected layer's
 * Result, then calls RebuildSkiaResult(true) and marks the rebuilt result as changed.
 * CanFinishEditMode combines IsEditModeComplete with IsBusy.
 */
#region Using Directives
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using BravaFen;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Segment.Serialization;
using SkiaSharp;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using MvvmCross;
using MvvmCross.Navigation;
using SkiaScene;
using System.Numerics;
using AutoMapper;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Renderers;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.RibbonState;
using Orientation = SolsaVel.Core.ViewModels.Dialogs.Orientation;
using SkiaScene.Tools;
#endregion

namespace SolsaVel.Core.ViewModels.Measurement;

public partial class MeasurementModeViewModel : BaseSkiaViewModel, ISkiaResultViewModel, IRibbonView
{
    #region Properties

    /// <summary>
    /// Fills the run, rise, gradient and angle texts only in distance modes. The source is the
    /// first layer if it is a MeasurementResultLayer, otherwise CurrentSkiaResult itself, so a
    /// result with no layers still works. If the helper returns null, the previous texts are kept
    /// rather than cleared.
    /// </summary>
    private void CalculateDistanceValues()
    {
        if (!Helpers.BravodexModesHelper.IsDistanceMode(Mode))
            return;

        var layer = CurrentSkiaResult?.Layers?.FirstOrDefault() as MeasurementResultLayer ?? CurrentSkiaResult;
        var values = SkiaLibUtils.CalculateDistanceValues(layer?.Result);
        if (values is null)
            return;

        RunText = values.RunText;
        RiseText = values.RiseText;
        GradientText = values.GradientText;
        AngleText = values.AngleText;
    }

    /// <summary>
    /// Depends on IsBusy, so FinishEditModeConfirm clears IsBusy before raising this property
    /// again.
    /// </summary>
    public bool CanFinishEditMode => IsEditModeComplete() && !IsBusy;

    public string? EditModeHintText
    {
        get => _editModeHintText;
        set => SetProperty(ref _editModeHintText, value);
    }

    /// <summary>
    /// Proxies the editable renderer; with no renderer it reads as -1 and writes are dropped. -1
    /// means "no edit start point", which GetEditStartPoint checks first.
    /// </summary>
    public int EditStartPoint
    {
        get => EditableRenderer?.EditStartPoint ?? -1;
        set
        {
            if (EditableRenderer is not null)
                EditableRenderer.EditStartPoint = value;
        }
    }

    /// <summary>
    /// Also held by the editable renderer. GetEditStartLayer maps 0 or less to the measurement
    /// itself and n to Layers[n - 1].
    /// </summary>
    public int EditStartLayer
    {
        get => EditableRenderer?.EditStartLayer ?? -1;
        set
        {
            if (EditableRenderer is not null)
                EditableRenderer.EditStartLayer = value;
        }
    }

    /// <summary>
    /// Split is offered only when the layer's own check for the selected point says Split; an Error
    /// status, which covers missing layer, missing point or a thrown exception, disables both split
    /// and join.
    /// </summary>
    public bool CanSplitPath => CurrentEditMode == EditMode.Paths &&
                                SelectedPoint >= 0 &&
                                GetSelectedPointSplitJoinStatus() == BravodexResult.PointSplitJoinPathsEnum.Split;

    /// <summary>
    /// Both a same-path Join and a JoinDiff enable the one button; OnEditModeSplitMergePathCommand
    /// tells them apart and asks for confirmation only for JoinDiff.
    /// </summary>
    public bool CanJoinPath => CurrentEditMode == EditMode.Paths &&
                               SelectedPoint >= 0 &&
                               (GetSelectedPointSplitJoinStatus() == BravodexResult.PointSplitJoinPathsEnum.Join ||
                                GetSelectedPointSplitJoinStatus() == BravodexResult.PointSplitJoinPathsEnum.JoinDiff);

    /// <summary>
    /// Paths of type LastLeg cannot be retyped, so a selected LastLeg path hides the change action.
    /// </summary>
    public bool CanChangePath => CurrentEditMode == EditMode.Paths && SelectedPath >= 0 && GetSelectedPath()?.PathType != BravodexPath.BravodexPathType.LastLeg;

    /// <summary>
    /// Compares point IDs, not indices, so selecting the point that is already the start point
    /// disables the action.
    /// </summary>
    public bool CanSetStartPoint => CurrentEditMode == EditMode.Paths && SelectedPoint >= 0 && GetSelectedLayer()?.Result?.StartPoint?.ID != GetSelectedPoint()?.ID;

    public bool CanShowGridMode
    {
        get
        {
            // The middle condition requires that the view can change or that a floor plan or
            // target renderer is present; the final condition allows contours only when they are
            // not drawn in 3D.
            return FeatureToggle.ScaleGridsEnabled && // Feature toggle is on for scale grids
                   CameraRenderer?.Camera.ActiveCamera is Camera2D && // We are in a 2D view
                   (CanChangeView || FloorPlanRenderer is {} || TargetRenderer is {}) &&
                   !IsShowingVolume && // We are not in Volume mode
                                       // We are not in a slope or roughness mode or we are in contours but not in 3D
                   (!(IsShowingContours || ProjectionMode == ProjectionModeEnum.BestFitPlane) || (IsShowingContours && !ContoursIn3D));
        }
    }

    /// <summary>
    /// Shows the path edit button in paths mode once either a point or a path is selected.
    /// </summary>
    public bool HasPathEditButton => (CurrentEditMode == EditMode.Paths) && (SelectedPoint >= 0 || (SelectedPath >= 0));

    /// <summary>
    /// Commands are created lazily on first access and then reused, so bindings always see the same
    /// instance.
    /// </summary>
    public IMvxCommand EditModeCancelCommand =>
        _editModeCancelCommand ??= new MvxCommand(OnEditModeCancelCommand);

    /// <summary>
    /// The confirm button is bound to OnSetStartTapped.
    /// </summary>
    public IMvxCommand EditModeConfirmCommand => _editModeConfirmCommand ??=
        new MvxAsyncCommand(OnSetStartTapped);

    public IMvxCommand EditModeSplitMergePathCommand => _editModeSplitMergePathCommand ??=
        new MvxAsyncCommand(OnEditModeSplitMergePathCommand);

    public IMvxCommand EditModeChangePathCommand => _editModeChangePathCommand ??=
        new MvxAsyncCommand(OnEditModeChangePathCommand);

    public IMvxCommand EditModeResetPathsCommand => _editModeResetPathsCommand ??=
        new MvxAsyncCommand(OnEditModeResetPathsCommand);

    public IMvxCommand SetStartPointFromPathsMode =>
        _setStartPointFromPathsMode ??= new MvxCommand(OnSetStartPointFromPathsCommand);

    public IMvxAsyncCommand FullScreenClicked =>
        _fullScreenCommand ??= new MvxAsyncCommand(OnEnterFullScreenCommand);

    /// <summary>
    /// Asks the selected layer's Result whether the selected point can split or join paths. Every
    /// failure path collapses into Error, and an exception from the layer is swallowed here so that
    /// the Can* properties never throw during binding.
    /// </summary>
    private BravodexResult.PointSplitJoinPathsEnum GetSelectedPointSplitJoinStatus()
    {
        var layer = GetSelectedLayer();
        if (layer is not { Result: not null })
            return BravodexResult.PointSplitJoinPathsEnum.Error;

        var underlyingSelectedPoint = GetSelectedPoint();
        if (underlyingSelectedPoint is null)
            return BravodexResult.PointSplitJoinPathsEnum.Error;

        try
        {
            return layer.Result.CanPointSplitJoinPaths(underlyingSelectedPoint);
        }
        catch (Exception)
        {
            return BravodexResult.PointSplitJoinPathsEnum.Error;
        }
    }

    /// <summary>
    /// Enters start-point selection. Edge selection is blocked so taps pick points only.
    /// </summary>
    public async Task OnShowSetStartPointCommand()
    {
        CurrentEditMode = EditMode.Start;

        if(SelectableRenderer is not null)
            SelectableRenderer.BlockEdgeSelection = true;

        var layer = GetSelectedLayer();

        // Records the index of the current start point as the edit start point so it stays marked
        // while the user picks the other point.
        if (layer is not null)
            EditStartPoint = layer.Result.Points.IndexOf(layer.Result.StartPoint);

        // Clears the selection so that IsEditModeComplete for Start stays false until a new point
        // is tapped.
        SelectedPoint = -1;

        Renderer?.Invalidate();

        await RaisePropertyChanged(() => CurrentEditMode);
        await RaisePropertyChanged(() => CanFinishEditMode);
        await RaisePropertyChanged(() => Redraw);
        RefreshRibbonItems();
    }

    /// <summary>
    /// Enters path editing after logging an analytics event with the measurement id and mode as
    /// strings.
    /// </summary>
    public async Task OnShowPathsCommand()
    {
        AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedPathEditorEvent, 
            (AnalyticsConstants.Properties.MeasurementIdProperty, $"{CurrentDrawingData?.Measurement?.Id}"),
            (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{CurrentDrawingData?.Measurement?.Mode}"));
        CurrentEditMode = EditMode.Paths;

        if(SelectableRenderer is not null)
            SelectableRenderer.BlockEdgeSelection = true;

        // Point, edge and path selection are all reset so that stale indices from the previous
        // mode cannot enable the split, join or change actions.
        SelectedPoint = -1;
        SelectedEdge = -1;
        SelectedPath = -1;
        Renderer?.Invalidate();

        await RaisePropertyChanged(() => CurrentEditMode);
        await RaisePropertyChanged(() => CanFinishEditMode);
        await RaisePropertyChanged(() => Redraw);
        RefreshRibbonItems();
    }

    /// <summary>
    /// Acts as a toggle: when already fullscreen it logs the collapse and leaves through the cancel
    /// path, otherwise it closes the ribbon and enters fullscreen.
    /// </summary>
    private async Task OnEnterFullScreenCommand()
    {
        if (CurrentEditMode == EditMode.Fullscreen)
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.CollapsedCanvasEvent);
            OnEditModeCancelCommand();
            return;
        }

        AnalyticsService.Track(AnalyticsConstants.UserEvents.ExpandedCanvasEvent);

        Ribbon?.Close();

        CurrentEditMode = EditMode.Fullscreen;
        Renderer?.Invalidate();

        await RaisePropertyChanged(() => CurrentEditMode);
        await RaisePropertyChanged(() => CanFinishEditMode);
        await RaisePropertyChanged(() => Redraw);
        RefreshRibbonItems();
    }

    #endregion

    #region Protected Members

    /// <summary>
    /// Returns to EditMode.None from any mode and lifts both selection blocks on the selectable
    /// renderer.
    /// </summary>
    protected void OnEditModeCancelCommand()
    {
        // Captured before the mode is overwritten, because only that earlier mode decides whether
        // the selection survives.
        var wasFullscreen = (CurrentEditMode == EditMode.Fullscreen);
        CurrentEditMode = EditMode.None;
        if(SelectableRenderer is not null)
        {
            SelectableRenderer.BlockEdgeSelection = false;
            SelectableRenderer.BlockAllSelection = false;
        }
        // Leaving fullscreen keeps the selected point and path, since fullscreen only changes the
        // view; leaving any other mode clears them.
        if (!wasFullscreen)
        {
            SelectedPoint = -1;
            SelectedPath = -1;
        }
        // The edit start point is reset on every exit, including fullscreen.
        EditStartPoint = -1;
        RaisePropertyChanged(() => CurrentEditMode);
        RaisePropertyChanged(() => Redraw);
        RaisePropertyChanged(() => CanFinishEditMode);

        // Warnings and the selection-dependent state are recomputed for the current result after
        // the mode change, then the canvas is redrawn.
        SetWarnings(CurrentSkiaResult);

        OnPointOrEdgeSelected();

        Renderer?.Invalidate();
    }

    /// <summary>
    /// Returns the point at EditStartPoint in the edit start layer, or null. Example: with
    /// EditStartPoint 3 and a layer with 2 points, 3 &lt; 2 is false, so null is returned.
    /// </summary>
    protected BravodexPoint? GetEditStartPoint()
    {
        if (EditStartPoint == -1)
            return null;
        var layer = GetEditStartLayer();
        // If the layer, Result or Points is null, the comparison is against a null Count and
        // evaluates to false, so no index is taken.
        if (EditStartPoint >= 0 && EditStartPoint < layer?.Result?.Points?.Count)
            return layer.Result.Points[EditStartPoint];

        return null;
    }

    /// <summary>
    /// Index 0 or less, and any measurement without layers, selects the measurement itself.
    /// Example: EditStartLayer 2 with three layers returns Layers[1].
    /// </summary>
    protected MeasurementResultLayer? GetEditStartLayer()
    {
        if (EditStartLayer <= 0 || !(CurrentDrawingData?.Measurement?.Layers?.Any() ?? false))
        {
            return CurrentDrawingData?.Measurement;
        }
        else
        {
            return CurrentDrawingData?.Measurement?.Layers[EditStartLayer - 1];
        }
    }

    /// <summary>
    /// A missing edit start point counts as false, so Start and CrossSection cannot complete
    /// without one.
    /// </summary>
    protected bool IsEditStartPointADefaultOrIgnorePoint()
    {
        var underlyingStartPoint = GetEditStartPoint();
        if (underlyingStartPoint is not null)
            return underlyingStartPoint.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default ||
               underlyingStartPoint.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint;
        return false;
    }

    /// <summary>
    /// Reads the selected point through GetSelectedPoint; null gives false.
    /// </summary>
    protected bool IsEditStartPointAnExtrapolatedPoint()
    {
        var underlyingStartPoint = GetSelectedPoint();
        return (underlyingStartPoint?.IsExtrapolatedPoint() == true);
    }

    /// <summary>
    /// Paths mode can always be finished. Start needs both points to be default or ignore points at
    /// different indices. CrossSection needs two distinct point objects in different places, both
    /// usable for orientation. Every other mode, including None and Fullscreen, is
    /// never complete.
    /// </summary>
    protected bool IsEditModeComplete()
    {
        switch (CurrentEditMode)
        {
            case EditMode.Paths:
            {
                return true;
            }
            case EditMode.Start:
            {
                return IsCurrentPointADefaultOrIgnorePoint() && IsEditStartPointADefaultOrIgnorePoint() && SelectedPoint != EditStartPoint;
            }
            case EditMode.CrossSection:
            {
                // Both points are fetched once; each null-conditional call compared with true
                // makes a null point fail the check instead of throwing.
                var startPoint = GetEditStartPoint();
                var selectedPoint = GetSelectedPoint();
                // All conditions must hold: both points default or ignore, both usable for
                // orientation, the start point's IsPointAproximatelySame check against the
                // selected point passing, and the two not being the same object.
                var marker = IsCurrentPointADefaultOrIgnorePoint() && IsEditStartPointADefaultOrIgnorePoint()
                             && startPoint?.CanUseForBravodexOrientation() == true
                             && selectedPoint?.CanUseForBravodexOrientation() == true
                             && startPoint is not null && startPoint.IsPointAproximatelySame(selectedPoint) &&
                             !ReferenceEquals(startPoint, selectedPoint);
                
                return marker;
            }

            default:
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Moves the layer's start point to the selected point. CanSetStartPoint is checked again
    /// because the command can be run without going through the button state.
    /// </summary>
    private void OnSetStartPointFromPathsCommand()
    {
        if (CanSetStartPoint)
        {
            try
            {
                var workingLayer = GetSelectedLayer();
                var workingResult = workingLayer?.Result;
                if (workingResult is null)
                    return;
                
                // Bounds check on the selected index; an out-of-range or negative index does
                // nothing and logs nothing.
                if (workingResult.Points is not null && SelectedPoint >= 0 && SelectedPoint < workingResult.Points.Count)
                {
                    Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Setting Start Point to {SelectedPoint} for layer {workingLayer.Name}");
                    workingResult.SetStartPoint(workingResult.Points[SelectedPoint]);
                    
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.ChangedStartingPointEvent,
                        (AnalyticsConstants.Properties.MeasurementIdProperty, CurrentDrawingData?.Measurement?.Id),
                        (AnalyticsConstants.Properties.MeasurementTypeProperty, CurrentDrawingData?.Measurement?.Mode.ToString()),
                        (AnalyticsConstants.Properties.StickUsedProperty, CurrentDrawingData?.Measurement?.StickUsed));
                    
                    // The result is rebuilt before being marked as changed, so the save service
                    // receives the rebuilt CurrentSkiaResult.
                    RebuildSkiaResult(true);
                    _saveStateService.MarkAsChanged(CurrentSkiaResult);
                    _toastService.Show(Localisation.Measurement_Set_Start_Confirm_Toast, ToastDuration.Short);
                    Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Set Start Point to {SelectedPoint} for layer {workingLayer.Name}");
                }
            }
            catch (Exception e)
            {
                Logger.Singleton.LogSilentException(e);
                Logger.Singleton.Error(nameof(MeasurementModeViewModel), $"Error trying to set Start Point {SelectedPoint}");
            }
        }
    }

    /// <summary>
    /// Passes the current result back to the measurement controller after the cross-section screen
    /// returns, refreshes projection and gesture mode, then finishes without leaving the edit mode.
    /// </summary>
    private async Task OnCrossSectionViewModelReturn()
    {
        if (CurrentSkiaResult is not null)
        {
            _skiaMeasurementController.SetResult(CurrentSkiaResult, false);

            await RaisePropertyChanged(() => ProjectionMode);
            await RaisePropertyChanged(() => GestureMode);
        }

        await FinishEditModeConfirm(false);
    }

    /// <summary>
    /// Clears IsBusy first, since CanFinishEditMode depends on it. With cancelOnFinish the mode is
    /// exited; otherwise only the finish state and redraw are refreshed.
    /// </summary>
    private async Task FinishEditModeConfirm(bool cancelOnFinish)
    {
        IsBusy = false;

        if (cancelOnFinish)
        {
            OnEditModeCancelCommand();
        }
        else
        {
            await RaisePropertyChanged(() => CanFinishEditMode);
            await RaisePropertyChanged(() => Redraw);
        }
    }

    /// <summary>
    /// Opens the path type screen for the selected path, passing the path, its type, the layer's
    /// flight point flag and the layer. Nothing happens when the index is outside the layer's paths
    /// or the layer has none.
    /// </summary>
    protected async Task OnEditModeChangePathCommand()
    {
        var layer = GetSelectedLayer();
        if (SelectedPath >= 0 && SelectedPath < layer?.Result?.Paths?.Count)
        {
            var path = layer.Result.Paths[SelectedPath];

            MeasurementStartPathParameter input = new MeasurementStartPathParameter()
            {
                Path = path,
                CurrentPathType = path?.PathType,
                HasFlightPoints = layer?.Result?.FlagFlightPoints,
                Layer = layer
            };

            await NavigationService.Navigate<MeasurementStartPathViewModel, MeasurementStartPathParameter>(input);
        }
    }

    /// <summary>
    /// Handles the return from the path type screen. The message's Parameters are read back as the
    /// MeasurementStartPathParameter built in OnEditModeChangePathCommand to recover the path and
    /// layer.
    /// </summary>
    private async Task OnEditPathsViewModelReturn(ViewModelResultMessage message)
    {
        var pathSelection = message.GetResult<BravodexPath.BravodexPathType>(true);
        var parameter = message.Parameters as MeasurementStartPathParameter;
        var path = parameter.Path;
        var layer = parameter.Layer;

        // Choosing the path's current type is a no-op, so nothing is rebuilt or marked as changed.
        if (pathSelection != path.PathType)
        {
            Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Setting PathType for Path {path.PathType} to {pathSelection}");
            var result = layer.Result.ChangePathType(path, pathSelection);
            Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Set PathType for Path {path.PathType} to {pathSelection} with result {result}");
            // Fail and FailNoWalls each show their own dialog, and only Success rebuilds and marks
            // as changed; any other result falls through with no action.
            switch (result)
            {
                case BravodexResult.AddPathResult.Fail:
                    Logger.Singleton.Error(nameof(MeasurementModeViewModel), $"Fail result changing path type from {path.PathType} to {pathSelection} with a path of {path.NumberOfPoints} points.");
                    await _dialogService.ShowOkAsync(
                        Localisation.Edit_Paths_Change_Fail_Dialog_Title,
                        Localisation.Edit_Paths_Change_Fail_Dialog_Body,
                        DialogIcon.None,
                        Orientation.Vertical,
                        false);
                    break;

                case BravodexResult.AddPathResult.FailNoWalls:
                    Logger.Singleton.Warn(nameof(MeasurementModeViewModel), $"Fail No Walls result changing path type from {path.PathType} to {pathSelection} with a path of {path.NumberOfPoints} points.");
                    await _dialogService.ShowOkAsync(
                        Localisation.Edit_Paths_Change_Fail_Walls_Dialog_Title,
                        Localisation.Edit_Paths_Change_Fail_Walls_Dialog_Body,
                        DialogIcon.None,
                        Orientation.Vertical,
                        false);
                    break;
                case BravodexResult.AddPathResult.Success:
                    RebuildSkiaResult(true);
                    _saveStateService.MarkAsChanged(CurrentSkiaResult);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Splits or joins paths at the selected point, depending on the status returned for that point
    /// at the time of the tap.
    /// </summary>
    protected async Task OnEditModeSplitMergePathCommand()
    {
        var layer = GetSelectedLayer();
        var selectedPoint = GetSelectedPoint();

        if (layer?.Result != null && selectedPoint != null)
        {
            var splitMergeType = GetSelectedPointSplitJoinStatus();
            // success and the three error strings are assigned inside the switch, and for JoinDiff
            // inside the confirmation callback; they decide the outcome after the switch.
            bool success = false;
            string errorDialogTitle = string.Empty;
            string errorDialogBody = string.Empty;
            string errorMessage = string.Empty;

            switch (splitMergeType)
            {
                case BravodexResult.PointSplitJoinPathsEnum.Split:
                    Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Splitting Path at point {selectedPoint.ID}");
                    try
                    {
                        success = layer.Result.SplitPathAtPoint(selectedPoint);
                    }
                    catch (Exception e)
                    {
                        Logger.Singleton.Error(nameof(MeasurementModeViewModel), $"Error trying to split path at point -> {e.Message}");
                        Logger.Singleton.LogSilentException(e);
                        success = false;
                    }
                    Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Split Path at point {selectedPoint.ID} with result {success}");
                    errorDialogTitle = Localisation.Edit_Paths_Split_Fail_Dialog_Title;
                    errorDialogBody = Localisation.Edit_Paths_Split_Fail_Dialog_Body;
                    errorMessage = $"Fail result when splitting path at point {selectedPoint.ID}.";
                    break;
                case BravodexResult.PointSplitJoinPathsEnum.Join:
                    Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Joining Same Paths at point {selectedPoint.ID}");
                    try
                    {
                        success = layer.Result.JoinPathsAtPoint(selectedPoint);
                    }
                    catch (Exception e)
                    {
                        Logger.Singleton.Error(nameof(MeasurementModeViewModel), $"Error trying to join path at point -> {e.Message}");
                        Logger.Singleton.LogSilentException(e);
                        success = false;
                    }
                    Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Joined Same Paths at point {selectedPoint.ID} with result {success}");
                    errorDialogTitle = Localisation.Edit_Paths_Join_Fail_Dialog_Title;
                    errorDialogBody = Localisation.Edit_Paths_Join_Fail_Dialog_Body;
                    errorMessage = $"Fail result when joining same paths at point {selectedPoint.ID}.";
                    break;
                case BravodexResult.PointSplitJoinPathsEnum.JoinDiff:
                    // The join runs only if the user confirms. Different paths are joined as a
                    // Wall path. Because success and the error strings are captured by the lambda,
                    // cancelling leaves them false and empty.
                    await _dialogService.ShowConfirmationCancelAsync(
                        Localisation.Edit_Paths_Join_Different_Confirmation_Dialog_Title,
                        Localisation.Edit_Paths_Join_Different_Confirmation_Dialog_Body,
                        Localisation.Common_Continue,
                        Localisation.Common_Cancel,
                        DialogIcon.None,
                        () =>
                        {
                            Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Joining Different Paths at point {selectedPoint.ID}");
                            try
                            {
                                success = layer.Result.JoinPathsAtPointWithPathType(selectedPoint, BravodexPath.BravodexPathType.Wall);
                            }
                            catch (Exception e)
                            {
                                Logger.Singleton.Error(nameof(MeasurementModeViewModel), $"Error trying to join path at point with path type-> {e.Message}");
                                Logger.Singleton.LogSilentException(e);
                                success = false;
                            }
                            Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"Joined Different Paths at point {selectedPoint.ID} with result {success}");
                            errorDialogTitle = Localisation.Edit_Paths_Join_Fail_Dialog_Title;
                            errorDialogBody = Localisation.Edit_Paths_Join_Fail_Dialog_Body;
                            errorMessage = $"Fail result when joining different paths at point {selectedPoint.ID}.";
                            return Task.CompletedTask;
                        },
                        orientation: Orientation.Vertical,
                        confirmationButtonStyle: ButtonStyle.Positive);
                    break;
            }

            // On success the result is rebuilt and saved, and the split and join availability is
            // raised again because the point's status has changed. Only splits are tracked in
            // analytics.
            if (success)
            {
                RebuildSkiaResult(true);
                _saveStateService.MarkAsChanged(CurrentSkiaResult);
                await RaisePropertyChanged(() => CanSplitPath);
                await RaisePropertyChanged(() => CanJoinPath);
                await RaisePropertyChanged(() => HasPathEditButton);
                if (splitMergeType == BravodexResult.PointSplitJoinPathsEnum.Split)
                {
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.SplitPathEvent);
                }
            }
            else if (!string.IsNullOrEmpty(errorMessage))
            {
                Logger.Singleton.Error(nameof(MeasurementModeViewModel), errorMessage);
                await _dialogService.ShowOkAsync(
                    errorDialogTitle,
                    errorDialogBody,
                    DialogIcon.None,
                    Orientation.Vertical,
                    false);
            }
        }
    }
    #endregion
}
