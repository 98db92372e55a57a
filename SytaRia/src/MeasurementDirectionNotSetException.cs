/// <summary>
/// Represents an exception that is thrown when a method call is invalid for the
/// current status of a shape, line or floor plan. if a feature is not supported
/// by the current status this exception is thrown.
/// </summary>
internal class MeasurementDirectionNotSetException : Exception
{
    /// <summary>
    /// Optional; when null the message omits the shape prefix.
    /// </summary>
    public string? ShapeName { get; set; }

    /// <summary>
    /// With a name, e.g. "Kitchen", reads "Kitchen: Measurement direction not set".
    /// </summary>
    public override string Message => ShapeName is null
        ? "Measurement direction not set"
        : $"{ShapeName}: Measurement direction not set";

    /// <summary>
    /// A null name leaves ShapeName unset rather than assigning it.
    /// </summary>
    public MeasurementDirectionNotSetException(string? shapeName = null)
    {
        if (shapeName is not null)
        {
            ShapeName = shapeName;
        }
    }
}
