/*
 * Floor-plan ribbon service contract. Wall orientation and feature type changes, room colour
 * selection and label edits act on the ISkiaFloorPlanRenderer passed in. SetFloorPlanMode takes
 * the layer and an onSetMode action that receives a FloorPlanMode. SelectFeatureType takes no
 * arguments and returns a task.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Floorplan;
using SytaRia.Model.Outputs.Walls;

namespace SolsaVel.Core.RibbonState.Services
{
    public interface IRibbonFloorService
    {
        void ToggleOrientation(ISkiaFloorPlanRenderer floorPlanRenderer, Wall wall);
        Task SelectFeatureType();
        void SetFeatureType(ISkiaFloorPlanRenderer floorPlanRenderer, Wall wall, FloorPlanFeatureType type);
        void SetFloorPlanMode(FloorPlanMode mode, MeasurementResultLayer result, Action<FloorPlanMode> onSetMode);
        Task SelectRoomColour(ISkiaFloorPlanRenderer floorPlanRenderer);
        Task EditLabel(IRoomLabelController.LabelInformation label, ISkiaFloorPlanRenderer floorPlanRenderer);
        Task DeleteLabel(IRoomLabelController.LabelInformation label, ISkiaFloorPlanRenderer floorPlanRenderer);
    }
}
