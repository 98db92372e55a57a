/*
 * View-ribbon contract that exposes the projection mode, the arc/circle and angle/line toggle
 * options, and volume and contour visibility, along with boolean Can* properties. Toggle methods
 * take the ribbon type or projection mode to act on. OnShowCrossSectionCommand takes viaFab, which
 * defaults to false. SetContourMode selects 3D through is3D, and ToggleContoursView's
 * setupRenderer defaults to true.
 */
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;

namespace SolsaVel.Core.RibbonState;

public interface IRibbonView : IRibbonViewModel
{
    #region Properties

    ProjectionModeEnum ProjectionMode { get; }
    MeasurementToggleOption CurrentArcCircleMode { get; }
    MeasurementToggleOption CurrentAnglesLinesMode { get; }
    bool IsShowingVolume { get; }
    bool IsShowingContours { get; }

    bool CanChangeProjection { get; }
    bool CanToggleDistanceMode { get; }
    bool CanToggleCircleArc { get; }
    bool CanToggleAngles { get; }
    bool CanShowCrossSection { get; }
    bool CanShowVolume { get; }
    bool CanShowContours { get; }

    #endregion

    #region Command Methods

    Task OnShowCrossSectionCommand(bool viaFab = false);
    void ToggleViewProjection(ProjectionModeEnum type);
    void ToggleDistanceView(RibbonTypeEnum type);
    void ToggleCircleArcView(RibbonTypeEnum type);
    void ToggleAngleLinesView(RibbonTypeEnum type);
    void ToggleVolumeView();
    void SetContourMode(bool is3D);
    void ToggleContoursView(bool setupRenderer = true);

    #endregion
}
