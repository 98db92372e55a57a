/*
 * States a measurement can be in, from connecting and verifying through moving and restarting to
 * failure, disconnection or Done; None is the default.
 */
namespace SolsaVel.Core.ViewModels.Measurement.Models;

public enum MeasurementState
{
    None,
    Connecting,
    Verifying,
    Starting,
    WaitingForStartPosition,
    WaitingToMove,
    Moving,
    WaitingForRestartPosition,
    WaitingToRestart,
    Failed,
    FailedVerification,
    Disconnected,
    Done
}
