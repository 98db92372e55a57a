/*
 * Paired start and end markers for walls, doors, windows and stairs, with WallStart as the default
 * zero.
 */
namespace SytaRia.Model.Inputs;

public enum InputFeatureType
{
    WallStart,
    WallEnd,
    DoorStart,
    DoorEnd,
    WindowStart,
    WindowEnd,
    StairsStart,
    StairsEnd
}
