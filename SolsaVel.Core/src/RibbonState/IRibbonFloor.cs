/*
 * Floor-plan ribbon contract that exposes the selected wall, room and label and the selected
 * feature type. The feature type is nullable, so it can hold no value. Its commands change feature
 * types, room colours and labels, add rooms and replay a measurement. Only CycleOrientation is
 * synchronous.
 */
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.SkiaLib.Floorplan;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;

namespace SolsaVel.Core.RibbonState;

public interface IRibbonFloor : IRibbonViewModel
{
    #region Properties
    Wall CurrentSelection { get; }
    Room CurrentRoomSelection { get; }
    IRoomLabelController.LabelInformation CurrentLabelSelection { get; }
    FloorPlanFeatureType? SelectedFeatureType { get; }
    #endregion

    #region Command Methods

    Task OnChangeFeatureType();
    Task OnChangeRoomColour();
    Task OnCreateLabel();
    Task OnEditLabel();
    Task OnDeleteLabel();
    void CycleOrientation();
    Task AddRoom();
    Task ReplayMeasurement();
    #endregion
}
