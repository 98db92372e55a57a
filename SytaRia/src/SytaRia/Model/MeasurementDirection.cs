/*
 * Winding direction of a room's edges; the compliance validator rejects None.
 */
namespace SytaRia.Model;

public enum MeasurementDirection
{
    None,
    Clockwise,
    AntiClockwise
}
