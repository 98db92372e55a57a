/*
 * Kinds of coach feedback. Each heuristic declares one FeedbackType, which must be unique among
 * heuristics. Feedback items carry it, and the coach service uses it to dismiss or mark features.
 */
namespace SolsaVel.Core.Services.Models.Coach
{
    public enum FeedbackType
    {
        /// <summary>
        /// None is zero, the default for an unset type.
        /// </summary>
        None,
        Time,
        CrashImpact,
        RotationTooFast,
        DitheringHorizontal,
        DitheringOther,
        LowSpeed,
        ExcessPitchRoll,
        ExcessBodyYaw,
        LargeError,
        ShapeCrossover,
        SmallErrorTip,
        SquareUpTip,
        ReqSupportTip,
        Average,
        UnexpectedRotation,
        UnexpectedMovement,
        Summary,
        StartFinishSamePointAutoJoin,
        VeryLargeError,
        CorruptDataAcc,
        CorruptDataGyr,
        Gimbal,
        ChangePathType,
        Try3d,
        Warn_Setting_Out_Slope
    }
}
