/*
 * Choices of which date to display; Default is 0.
 */
namespace SolsaVel.Core.Converters;

public enum DateToDisplay
{
    Default,
    Opened,
    Modified,
    Created,
    Autosave
}
