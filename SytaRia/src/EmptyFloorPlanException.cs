using SytaRia.Model;
using SytaRia.Model.Inputs;

/// <summary>
/// Represents an exception that is thrown when a method call is invalid for the
/// current status of a <see cref="FloorPlan"/>. if a feature is not supported
/// by the current status this exception is thrown.
/// </summary>
internal class EmptyFloorPlanException : Exception
{
    /// <summary>
    /// Raised when no room has at least one edge, including a plan with zero rooms.
    /// </summary>
    public override string Message => "FloorPlan contains no rooms.";
}
