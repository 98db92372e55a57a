namespace SytaRia.Exceptions;

/// <summary>
/// Represents an exception that is thrown when a method call is invalid for the
/// current status of a shape, line or floor plan. if a feature is not supported
/// by the current status this exception is thrown.
/// </summary>
public class ConsolidatedWallsNotSetException : Exception
{
    /// <summary>
    /// Raised when the consolidated wall list is null or empty after consolidation.
    /// </summary>
    public override string Message => "ConsolidatedWalls have not been set";
}
