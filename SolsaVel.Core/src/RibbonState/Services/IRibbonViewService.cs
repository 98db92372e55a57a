/*
 * View-ribbon service contract that switches the projection, distance, circle/arc and angle/line
 * views and computes volume and contour displays. Results come back through callbacks rather than
 * return values. SetVolumeView passes two IGLModelData and two floats to handleResult, and
 * ToggleContourView passes a list of MeasurementContourLayer and a float. Both also take onError
 * and doCloseRibbon actions. OnProjectionModeChanged carries a ProjectionModeEnum.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SurfaceMesh;
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;

namespace SolsaVel.Core.RibbonState.Services;

public interface IRibbonViewService
{
    #region Events

    event EventHandler<ProjectionModeEnum> OnProjectionModeChanged;

    #endregion
    /// <summary>
    /// Takes both the target and the previous projection. forceReset and duringMeasurement default
    /// to false, and onReset defaults to null.
    /// </summary>
    void ToggleViewProjection(ProjectionModeEnum toView, ProjectionModeEnum fromView,
        SkiaDrawingEventArgs currentSkiaArgs, bool forceReset = false, Action onReset = null, bool duringMeasurement = false);
    void ToggleDistanceView(RibbonTypeEnum ribbonType, Action onResultAltered, bool duringMeasurement = false);
    void ToggleCircleArcView(RibbonTypeEnum type, MeasurementMode currentMode, Action<MeasurementMode> setMeasurementMode);
    void ToggleAngleLinesView(RibbonTypeEnum type, MeasurementMode currentMode, Action onReset, Action<MeasurementMode> setMeasurementMode, bool duringMeasurement = false);
    void SetVolumeView(bool showVolume, MeasurementResult measurement, Model model, Action<IGLModelData, IGLModelData, float, float> handleResult, Action<Exception> onError, Action doCloseRibbon);

    void ToggleContourView(bool showContours, MeasurementResult measurement, MeasurementResultLayer layer, Action<List<MeasurementContourLayer>, float> handleResult, Action<Exception> onError, Action doCloseRibbon);
}
