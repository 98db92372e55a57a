/*
 * Six states, None through Finish, implicitly numbered 0 to 5.
 */
namespace SolsaVel.Core.Messages
{
    public enum AppApiState
    {
        None,
        Init,
        SetupApiState,
        StartMeasurement,
        ClearMeasurement,
        Finish
    }
}
