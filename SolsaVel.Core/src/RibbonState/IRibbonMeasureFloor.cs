/*
 * Reads the current floor plan mode and whether it may change, and sets a new mode.
 */
using SolsaVel.Core.GarneRio.Post;

namespace SolsaVel.Core.RibbonState
{
    public interface IRibbonMeasureFloor
    {
        FloorPlanMode CurrentFloorPlanMode { get; }
        bool CanChangeFloorPlanMode { get; }

        void SetFloorPlanMode(FloorPlanMode mode);
    }
}
