/*
 * Marks a menu item as either a sort entry or a filter entry.
 */
namespace SolsaVel.Core.ViewModels.Measurement.Models;

public enum SortFilterMenuItemType
{
    Sort,Filter
}
