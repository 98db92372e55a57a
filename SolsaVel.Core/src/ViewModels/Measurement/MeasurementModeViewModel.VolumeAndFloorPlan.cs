/*
 * Wires ribbon actions for the volume, contour and floor plan views to the ribbon view, floor and
 * save services, which compute results and report back through success, error and close-ribbon
 * callbacks. Those callbacks update the shared surface area, volume and contour state and the
 * renderer, and raise property changes so bindings redraw. The volume and contour views exclude
 * each other: turning volume on clears the contour flag, and toggling contours turns volume off.
 * Before contours take over, the surface model's rotation is copied into the Skia camera so the
 * new view keeps the same orientation.
 */
using System.Collections.Concurrent;
using System.Numerics;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.RibbonState;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SurfaceMesh;
using SolsaVel.Core.ViewModels.Measurement.Internal;
using SolsaVel.Core.ViewModels.Measurement.Models;
using SytaRia.Model.Inputs;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using MvvmCross.Commands;
using Newtonsoft.Json;
using SkiaScene;
using SkiaScene.TouchManipulation;
using SolsaVel.Core.RibbonState.Services;
using SolsaVel.Core.Services;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;

namespace SolsaVel.Core.ViewModels.Measurement;

/// <summary>
/// Defines the measurement mode view model
/// </summary>
public partial class MeasurementModeViewModel : BaseSkiaViewModel, ISkiaResultViewModel, IRibbonView, IRibbonViewModel, IRibbonFile, IRibbonEdit, IRibbonEditBasic, IRibbonLayers, IRibbonFloor
{
  #region Volume
  public void ToggleCircleArcView(RibbonTypeEnum type) => _ribbonViewService.ToggleCircleArcView(type, Mode, OnSetMeasurementMode);

  /// <summary>
  /// Reset is handed to the service as a callback, and duringMeasurement is fixed to false for this
  /// ribbon entry point.
  /// </summary>
  public void ToggleAngleLinesView(RibbonTypeEnum type) => _ribbonViewService.ToggleAngleLinesView(type, Mode, Reset, OnSetMeasurementMode, duringMeasurement: false);

  public void ToggleVolumeView()
  {
    IsShowingVolume = !IsShowingVolume;
    // Only the flag is cleared here, so the contour renderer is not rebuilt when volume takes
    // over.
    if (IsShowingVolume)
      IsShowingContours = false;
    SetVolumeView();
  }

  private void SetVolumeView(bool volumeTypeSwitching = false)
  {
    // By default the surface keeps the camera's current model matrix; when only the volume type
    // changes, the surface control's own current orientation is used instead so the user's
    // rotation carries over.
    Matrix4x4? orientation = CameraRenderer?.Camera?.Model3D?.M;
    if(volumeTypeSwitching)
      orientation = SurfaceModelControl?.GetOrienationMatrix();

    _ribbonViewService.SetVolumeView(IsShowingVolume, CurrentSkiaResult, CameraRenderer?.Camera?.Model3D, 
      (result, stockpileResult, volume, surfaceArea) =>
        {
          SurfaceModelControl.SetModelData(result, stockpileResult);
          // The second argument is true on a normal toggle and false when only the volume type
          // changes.
          SurfaceModelControl.SetOrientation(orientation, !volumeTypeSwitching);
          CurrentSurfaceArea = surfaceArea;
          CurrentSurfaceVolume = volume;
        },
        ex =>
        {
          SurfaceModelControl?.SetException(ex);
          // A failed computation zeroes both totals so stale figures from an earlier surface are
          // not shown.
          CurrentSurfaceArea = 0;
          CurrentSurfaceVolume = 0;
          switch (ex)
          {
            case RibbonViewService.NoPerimeterException _:
              // The dialog runs on the main thread in a detached task, so this callback returns
              // without waiting for the user to dismiss it.
              Task.Run(() => MainThread.InvokeOnMainThreadAsync(async () => await DialogService.ShowOkAsync(Localisation.Dialog_Surface_Error_Title, Localisation.Dialog_Surface_Error_Body_No_Perimeter, DialogIcon.Error, Dialogs.Orientation.Vertical)));
              break;
            default:
              Task.Run(() => MainThread.InvokeOnMainThreadAsync(async () => await DialogService.ShowOkAsync(Localisation.Dialog_Surface_Error_Title, Localisation.Dialog_Surface_Error_Body, DialogIcon.Error, Dialogs.Orientation.Vertical)));
              break;
          }
        },
        doCloseRibbon:() =>
        {
          ClearSkiaSelectionState();
          RaisePropertyChanged(() => GestureMode);
          RaisePropertyChanged(() => Redraw);
        });
  }

  void OnSurfaceTap(object sender, TapEventArgs args)
  {
    Ribbon?.Close();
  }

  public void SetContourMode(bool is3D)
  {
    // This must run before IsShowingVolume is cleared, because the cache step only reads the
    // surface orientation while the volume view is still showing.
    CacheVolumeOrientationForSkia();
    IsShowingVolume = false;
    bool changed = ContoursIn3D != is3D;
    ContoursIn3D = is3D;

    // When contours are hidden, toggling turns them on and rebuilds the renderer; when they are
    // already visible, only the existing contour renderer is switched between 2D and 3D and
    // redrawn.
    if (!IsShowingContours)
    {
      //dont track when view changes, but wasnt visible
      ToggleContoursView(true);
    }
    else if (Renderer is ContourRenderer renderer)
    {
      renderer.Is3D = ContoursIn3D;
      renderer.OnDrawingDataChanged(CurrentDrawingData);
    }

    // Analytics fire only on a real change: calling with is3D true while already in 3D records
    // nothing, while moving from 2D to 3D records "3D".
    if (changed)
      _analyticsService.Track(AnalyticsConstants.UserEvents.ContourViewChangeEvent, (AnalyticsConstants.Properties.ViewProperty, is3D ? "3D" : "2D"));

    RefreshRibbonItems();
    RaisePropertyChanged(() => GestureMode);
    RaisePropertyChanged(() => CanShowGridMode);
    RaisePropertyChanged(() => Redraw);
  }

  //cache the volume rotaton
  private void CacheVolumeOrientationForSkia()
  {
    bool success = false;
    var surfaceQuaternion = new Quaternion();
      if (IsShowingVolume && SurfaceModelControl?.GetOrienationMatrix() is Matrix4x4 orientationMatrix)
        success = Matrix4x4.Decompose(orientationMatrix, out _, out surfaceQuaternion, out _);

    if (success)
    {
      _cachedCameraStateForRendererSwitching ??= new Dictionary<string, object>();
      // The rotation is stored under the "surface" key and also set on the camera, so the Skia
      // renderer starts from the orientation the 3D surface had.
      _cachedCameraStateForRendererSwitching.Update("surface", surfaceQuaternion);
      CameraRenderer?.Camera?.Model3D?.SetRotation(surfaceQuaternion);
    }
  }

  public void ToggleContoursView(bool processResult = true)
  {
    IsShowingContours = !IsShowingContours;
    // ToggleVolumeView flips the flag back to false and hides the 3D surface.
    if (IsShowingVolume)
      ToggleVolumeView();

    _ribbonViewService.ToggleContourView(IsShowingContours, CurrentSkiaResult, GetSelectedLayer(), 
      (contours, stepAmount) =>
        {
          ContourError = null;
          Contours = contours;
          ContourStepAmount = stepAmount;
          // Totals are the sums over all contour layers; for example, layers with areas 12 and 8
          // give 20. A null list gives 0.
          CurrentSurfaceArea = contours != null ? contours.Sum(x => x.SurfaceArea) : 0;
          CurrentSurfaceVolume = contours != null ? contours.Sum(x => x.SurfaceVolume) : 0;
        },
        ex =>
        {
          ContourError = ex;
          // On error the list is emptied rather than set to null, and the error is kept so the
          // renderer can show it after the ribbon closes.
          Contours = new List<MeasurementContourLayer>();
          ContourStepAmount = 0;
          CurrentSurfaceArea = 0;
          CurrentSurfaceVolume = 0;

          switch (ex)
          {
            case RibbonViewService.NoPerimeterException _:
              Task.Run(() => MainThread.InvokeOnMainThreadAsync(async () => await DialogService.ShowOkAsync(Localisation.Dialog_Surface_Error_Title, Localisation.Dialog_Surface_Error_Body_No_Perimeter, DialogIcon.Error, Dialogs.Orientation.Vertical)));
              break;
            default:
              Task.Run(() => MainThread.InvokeOnMainThreadAsync(async () => await DialogService.ShowOkAsync(Localisation.Dialog_Surface_Error_Title, Localisation.Dialog_Surface_Error_Body, DialogIcon.Error, Dialogs.Orientation.Vertical)));
              break;
          }
        },
        doCloseRibbon: () =>
        {
          // The renderer and scene are rebuilt first, so the contour state below is applied to the
          // new ContourRenderer and not to the previous one.
          SetupSkiaRenderer();
          BuildSkiaScene();
          if (ContourRenderer is { })
          {
            ContourRenderer.Error = ContourError;
            ContourRenderer.Is3D = ContoursIn3D;
            ContourRenderer.SetContours(Contours, ContourStepAmount);
          }
          // Passing false skips re-running ProcessResult on the current result after the renderer
          // is rebuilt.
          if (processResult)
            ProcessResult(CurrentSkiaResult);
        });
  }

  #endregion
  /// <summary>
  /// A single-slot semaphore, static and therefore shared by every instance of this view model.
  /// </summary>
  private static SemaphoreSlim AutoSaveLock = new SemaphoreSlim(1, 1);
  /// <summary>
  /// returns a false if the process should be cancelled, true if the action can continue
  /// </summary>
  public async Task<bool> HandleSaveIfNeededPrompt()
  {
    var saveState = await _saveStateService.ShowSavePromptIfNecessary(CurrentSkiaResult);
    switch(saveState)
    {
      case SaveAction.Cancel:
        return false;
      case SaveAction.Save:
        await OnSaveMeasurement(SaveTypeEnum.Save | SaveTypeEnum.ViaPrompt);
        // Saving also returns false, so the caller's action stops after the save; any unrecognised
        // result is treated like continuing without saving.
        return false;
      case SaveAction.ContinueWithoutSaving:
      default:
        return true;
    }
  }

  #region Measure Point Creation

  private async Task StartAngleMeasurement() => await StartMeasurement(MeasurementType.Angle);

  /// <summary>
  /// Both measurement types share the same CanStartMeasurement condition.
  /// </summary>
  private bool CanStartAngle() => CanStartMeasurement;

  private async Task StartPointToPointMeasurement() => await StartMeasurement(MeasurementType.PointToPoint);

  private bool CanStartPointToPoint() => CanStartMeasurement;

  #endregion

  #region Projection

  /// <summary>
  /// Only raises the ProjectionMode change; bound views read the new mode themselves.
  /// </summary>
  private async Task ToggleTopDown() => await RaisePropertyChanged(() => ProjectionMode);

  #endregion Projection

  #region Floor Plan Methods
  public void CycleOrientation()
  {
    // Orientation can only be cycled when a floor plan is shown and something is selected.
    if (FloorPlanRenderer == null || CurrentSelection == null) return;
    _ribbonFloorService.ToggleOrientation(FloorPlanRenderer, CurrentSelection);
    RaisePropertyChanged(() => Redraw);
  }
  public Task OnChangeFeatureType()
  {
    if (FloorPlanRenderer == null) return Task.CompletedTask;

    return _ribbonFloorService.SelectFeatureType();
  }

  private void OnMeasurementFloorPlanFeatureSelectionReturn(ViewModelResultMessage message)
  {
    FloorPlanFeatureType exitType = message.GetResult<FloorPlanFeatureType>();

    // A None result ends here without touching the renderer or the ribbon.
    if (exitType == FloorPlanFeatureType.None) return;
    if (FloorPlanRenderer == null) return;

    _ribbonFloorService.SetFeatureType(FloorPlanRenderer, CurrentSelection, exitType);
    RefreshRibbonItems();
    RaisePropertyChanged(() => Redraw);
  }

  public async Task OnChangeRoomColour()
  {
    if (FloorPlanRenderer == null) return;
    await _ribbonFloorService.SelectRoomColour(FloorPlanRenderer);
    RefreshRibbonItems();
    await RaisePropertyChanged(() => Redraw);

  }


  public async Task OnCreateLabel()
  {
    if(FloorPlanRenderer is null) return;
    // Passing null as the label asks the service for a new label instead of editing an existing
    // one.
    await _ribbonFloorService.EditLabel(null, FloorPlanRenderer);
    RefreshRibbonItems();
    await RaisePropertyChanged(() => Redraw);

  }

  public async Task OnEditLabel()
  {
    if(FloorPlanRenderer is null) return;
    // Edits the label currently selected on the tappable renderer, which may be null if no label
    // is selected.
    await _ribbonFloorService.EditLabel(TappableRenderer?.CurrentLabelSelection, FloorPlanRenderer);
    RefreshRibbonItems();

    await RaisePropertyChanged(() => Redraw);

  }

  public async Task OnDeleteLabel()
  {
    if(FloorPlanRenderer is null) return;
    await _ribbonFloorService.DeleteLabel(TappableRenderer?.CurrentLabelSelection, FloorPlanRenderer);
    RefreshRibbonItems();
    await RaisePropertyChanged(() => Redraw);
  }

  public async Task AddRoom()
  {
    if (FloorPlanRenderer == null) return;
    // A new room can only be added while a Door is the current selection.
    if (CurrentSelection is not Door) return;
    await AddNewRoom();
  }

  #endregion

  #region Replay

  public async Task ReplayMeasurement()
  {
    if(!FeatureToggle.CanReplayMeasurement) return;
    // Replay needs both a floor plan renderer and a measurement result, because the result is
    // passed to the replay view model.
    if(FloorPlanRenderer == null || CurrentSkiaResult?.Result == null) return;
    RefreshSkiaRender();
    // Yields once after the refresh before starting navigation.
    await Task.Yield();
    await NavigationService.Navigate<MeasurementReplayViewModel, MeasurementResult>(CurrentSkiaResult);
  }
  #endregion
}
