/*
 * Ascending or descending order; Asc is the default value.
 */
namespace SolsaVel.Core.ViewModels.Measurement;

public enum SortDirection
{
    Asc,Desc
}
