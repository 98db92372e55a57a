/*
 * Gesture kinds such as door, window, stairs, intrusion and extrusion, defaulting to None.
 */
namespace SytaRia.Model.Enums;

public enum GestureType
{
    None,
    Door,
    Window,
    Intrusion,
    Extrusion,
    Stairs,
    Missing,
    Invisible
}
