namespace SytaRia.Exceptions;

/// <summary>
/// Represents an exception that is thrown when duplicate ids are detected.
/// </summary>
public class DuplicateIdException : Exception
{
    /// <summary>
    /// Fixed text; the duplicated IDs themselves are not listed.
    /// </summary>
    public override string Message => "Input contains duplicate IDs";
}
