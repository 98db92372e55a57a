/*
 * Window snapping: none, ninety-degree steps or forty-five-degree steps.
 */
namespace SytaRia.Model.Tools;

public enum SnapWindowConfiguration
{
    None,
    NinetyDegrees,
    FortyFiveDegrees
}
