/*
 * Names a coordinate axis, with Unknown as the default zero value.
 */
namespace SytaRia.Model.Enums;

public enum Axis
{
    Unknown,
    X,
    Y,
    Z
}
