/*
 * Reasons a floor plan can fail, such as compliance, an open shape or failed stitching.
 */
namespace SytaRia.Model.EventArgs;

public enum FloorPlanFailureReason
{
    Unknown,
    Compliance,
    OpenShape,
    StitchingFailed,
}
