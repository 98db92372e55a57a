namespace SytaRia.Exceptions;

/// <summary>
/// Represents an exception that is thrown when all of the Edges are not flattened correctly.
/// </summary>
public class EdgesNotFlattenedException : Exception
{
    /// <summary>
    /// Fixed message; carries no detail about which edges failed.
    /// </summary>
    public override string Message => "Not all Edges were flattened correctly.";
}
