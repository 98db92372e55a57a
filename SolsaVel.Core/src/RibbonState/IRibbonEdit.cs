/*
 * Edit-ribbon view model contract. It joins IRibbonEditBasic with IRibbonViewModel and adds
 * boolean Can* properties alongside the edit tool methods. Toggles and ResetEdits are synchronous,
 * while the complete tool, paths, start point, background, cut-and-fill, depth mode and tag
 * actions return tasks. GetSelectedPoint and GetSelectedLayer expose the current selection as a
 * BravodexPoint and a MeasurementResultLayer.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;

namespace SolsaVel.Core.RibbonState;

public interface IRibbonEdit : IRibbonEditBasic, IRibbonViewModel
{
    #region Properties

    bool CanComplete { get; }
    bool CanShowVolume { get; }
    bool CanExtrapolateCorner { get; }
    bool CanAutoIgnore { get; }
    bool CanEditStartPoint { get; }
    bool CanEditPaths { get; }
    bool CanEditBackground { get; }
    bool CanInterpolateZ { get; }
    bool CanSquareUp { get; }

    #endregion
    #region Command Methods

    bool CanSetUserTag();
    Task ToggleCompleteTool();
    void ToggleExtrapolatedCorner();
    void ToggleSquareUp(RibbonTypeEnum level);
    void ToggleAutoIgnore();
    void ToggleInterpolateZTool();
    void ResetEdits();
    Task OnShowPathsCommand();
    Task OnShowSetStartPointCommand();
    BravodexPoint GetSelectedPoint();
    MeasurementResultLayer GetSelectedLayer();
    Task OnEditBackground();
    Task OnShowCutAndFill();
    Task OnShowDepthMode();
    Task OnEditTag();
    #endregion

}
