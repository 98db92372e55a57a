namespace SytaRia.Exceptions;

/// <summary>
/// Represents an exception that is thrown when a method call is invalid for the
/// current status of a shape, line or floor plan. if a feature is not supported
/// by the current status this exception is thrown.
/// </summary>
public class OpenShapeException : Exception
{
    public string? Name { get; set; }

    /// <summary>
    /// With a name, e.g. "Hall", reads "Hall: Not a valid closed shape".
    /// </summary>
    public override string Message => Name is null ? "Not a valid closed shape" : $"{Name}: Not a valid closed shape";

    /// <summary>
    /// A null name is stored as null and the message drops the prefix.
    /// </summary>
    public OpenShapeException(string? name = null)
    {
        Name = name;
    }
}
