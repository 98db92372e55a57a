/// <summary>
/// Represents an exception that is thrown when a FloorPlan is created with only one pause point
/// </summary>
internal class SinglePausePointException : Exception
{
    /// <summary>
    /// Fixed text for the single pause point case.
    /// </summary>
    public override string Message => "Cannot create a FloorPlan from a single pause point.";
}
