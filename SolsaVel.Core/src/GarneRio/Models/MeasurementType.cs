/*
 * Measurement types with explicit values 0 to 8, each carrying a Description label; PointToPoint,
 * for example, reads as Point to Point. Because the numbers are explicit, reordering members
 * leaves their values unchanged.
 */
using BravaFen;
using System.ComponentModel;

namespace SolsaVel.Core.GarneRio.Models
{
    public enum MeasurementType
    {
        [Description("Closed Shape")]
        ClosedShape = 0,
        [Description("Open Shape")]
        OpenShape = 1,
        [Description("Point to Point")]
        PointToPoint = 2,
        [Description("Angle")]
        Angle = 3,
        [Description("API")]
        API = 4,
        [Description("Layer")]
        Layer = 5,
        [Description("Target")]
        Target = 6,
        [Description("Floor Plan")]
        FloorPlan = 7,
        [Description("Floor Plan - Add Room")]
        FloorPlanAddRoom = 8,
    }
}
