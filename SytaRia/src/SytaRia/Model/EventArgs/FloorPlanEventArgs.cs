/*
 * Carries the outcome of a floor-plan attempt to event handlers: the measurement used, the
 * resulting plan, and whether it succeeded.
 */
using SytaRia.Model.Inputs;
using SytaRia.Model.Outputs;

namespace SytaRia.Model.EventArgs;

/// <summary>
/// Reports a floor-plan attempt; FailureReason and FailureDetail default to null and are set only
/// when the caller passes them.
/// </summary>
public class FloorPlanEventArgs : System.EventArgs
{
    internal FloorPlanEventArgs
    (
        Measurement measurement,
        FloorPlan floorPlan,
        bool success,
        FloorPlanFailureReason? failureReason = null,
        string failureDetail = null
    )
    {
        Measurement = measurement;
        FloorPlan = floorPlan;
        Success = success;
        FailureReason = failureReason;
        FailureDetail = failureDetail;
    }

    /// <summary>
    /// Success is inferred from the plan alone, so a null plan reports failure with no reason, and
    /// Measurement stays null.
    /// </summary>
    public FloorPlanEventArgs(FloorPlan floorPlan) : this(null, floorPlan, floorPlan != null) { }

    /// <summary>
    /// Unlike the outcome properties below, these two stay publicly settable after construction.
    /// </summary>
    public Anchor? AddRoomAnchor { get; set; }

    public int InProgressLayer { get; set; }

    public bool Success { get; private set; }

    public Measurement Measurement { get; private set; }

    public FloorPlan FloorPlan { get; private set; }

    public FloorPlanFailureReason? FailureReason { get; private set; }

    public string FailureDetail { get; private set; }
}
