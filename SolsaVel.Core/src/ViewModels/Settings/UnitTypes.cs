/*
 * Quantity kinds: linear, angle, area, volume, gradient and export.
 */
namespace SolsaVel.Core.ViewModels.Settings;

public enum UnitTypes
{
    Linear, Angle, Area, Volume, Gradient, Export
}
