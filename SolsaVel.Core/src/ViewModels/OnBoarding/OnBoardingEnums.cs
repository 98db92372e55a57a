/*
 * Enums used by the onboarding screens: unit choice, area tutorial stages, flow type, practice
 * states and practice grade. The practice states are grouped into common, stage-specific and error
 * values. Each enum's default value is its first member.
 */
namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public enum MeasuringUnitSelection
    {
        Imperial,
        Metric
    }

    public enum OnBoardingAreaStage
    {
        Intro,
        Join,
        JoinDone,
        LastLeg,
        LastLegDone,
    };

    public enum OnBoardingFlowType
    {
        Unknown,
        Full,
        Lite,
        None
    };

    public enum OnBoardingPracticeState
    {
        /// <summary>
        /// Default value of the practice state, before any stage is entered.
        /// </summary>
        None,

        // Common
        Intro,
        IntroNoConnectedDevice,
        Connecting,
        Connected,
        Practice,

        // Stage Specific

        Practice_WaitingForStartPosition,

        Practice_WaitingToMove,
        Practice_WaitingToRestart,
        Practice_WaitingForRestartPosition,
        Practice_Moving,
        /// <summary>
        /// Done is followed by the error states, which fall outside the normal practice sequence.
        /// </summary>
        Done,

        // Errors

        Error_NoBLE,
        Error_NoModule,
        Error_Denied,
        Error_ConnectionFailed,
        Error_Disconnected,
        Error_MeasurementStartFailed,
        Error_MeasurementError
    };

    public enum PracticeGrade
    {
        /// <summary>
        /// None is the default value, meaning no grade has been given yet.
        /// </summary>
        None,
        Perfect,
        Ok,
        Bad
    };
}
