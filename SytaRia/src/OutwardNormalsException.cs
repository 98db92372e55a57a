/// <summary>
/// Represents an exception that is thrown when a shape has outward-facing normals.
/// </summary>
internal class OutwardNormalsException : Exception
{
    public string? ShapeName { get; set; }

    /// <summary>
    /// WallCentersStep creates this without a name, so the unprefixed text is what appears there.
    /// </summary>
    public override string Message => ShapeName is null
        ? "Shape has outward-facing normals"
        : $"{ShapeName}: Shape has outward-facing normals";

    public OutwardNormalsException(string? shapeName = null)
    {
        if (shapeName is not null)
        {
            ShapeName = shapeName;
        }
    }
}
