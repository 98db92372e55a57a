namespace SytaRia.Exceptions;

/// <summary>
/// Represents an exception that is thrown when a method call is invalid for the
/// current status of a shape, line or floor plan. if a feature is not supported
/// by the current status this exception is thrown.
/// </summary>
public class KnownWallTypesNotSetException : Exception
{
    /// <summary>
    /// Fixed text; carries no detail about which wall types are missing.
    /// </summary>
    public override string Message => "KnownWallTypes not set correctly";
}
