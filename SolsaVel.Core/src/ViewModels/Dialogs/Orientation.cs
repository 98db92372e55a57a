/*
 * Horizontal or vertical layout choice for dialogs.
 */
namespace SolsaVel.Core.ViewModels.Dialogs;

public enum Orientation
{
    Horizontal,
    Vertical
}
