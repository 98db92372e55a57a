using SytaRia.Settings;

namespace SytaRia.Exceptions;

/// <summary>
/// Represents an exception that is thrown when a method call is invalid for the
/// current status of a shape, line or floor plan. if a feature is not supported
/// by the current status this exception is thrown.
/// </summary>
public class BranchingException : Exception
{
    /// <summary>
    /// Message is fixed; no constructor takes text, so callers cannot add detail.
    /// </summary>
    public override string Message => "Operation cannot be performed on a shape that contains branching";
}
