/*
 * Measurement modes, 29 in all. Values are implicit, so Object is 0 and CircleStairCase is 28, and
 * inserting a member shifts every later number wherever the int is stored.
 */
using SytaRia.Model.Inputs;

namespace SolsaVel.Core.GarneRio.Models
{
    public enum MeasurementMode
    {
        Object,
        Space,
        HeightDifference,
        Thickness,
        CableRun,
        AngleBetweenLines,
        AngleBetweenSurfaces,
        HorizontalLevel,
        HorizontalLevelAndDistance,
        VerticalLevel,
        VerticalLevelAndDistance,
        DigitalLevel,
        Gradient,
        GradientAndDistance,
        RiseAndRun,
        Rectangle,
        Draw2D,
        Circle,
        Arc,
        Layout,
        Box,
        Draw3D,
        Trace,
        MultiPath,
        Target,
        Floorplan,
        LengthStairCase,
        AreaStairCase,
        CircleStairCase
    }
}
