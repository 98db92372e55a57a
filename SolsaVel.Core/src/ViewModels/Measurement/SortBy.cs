/*
 * Field to sort by: name, last opened, last modified or creation.
 */
namespace SolsaVel.Core.ViewModels.Measurement;

public enum SortBy
{
    Name,
    LastOpened,
    LastModified,
    Creation
}
