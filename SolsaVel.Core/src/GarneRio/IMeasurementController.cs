/*
 * Contract for running a measurement in a MeasurementMode. It starts and stops the measurement and
 * sets the path type and timer bar durations. It is observed through timer events (durations,
 * ticks, state, start, end, pause, resume) and through measurement events, results and errors.
 */
using SolsaVel.Core.GarneRio.Models;
using BravodexPath = BravaFen.BravodexPath;

namespace SolsaVel.Core.GarneRio
{
    public interface IMeasurementController
    {
        event EventHandler<MeasurementTimerDurations> TimerDidChange;
        event EventHandler<TimeSpan> TimerDidUpdate;
        event EventHandler<MeasurementTimerState> TimerStateDidChange;
        event EventHandler TimerDidStart;
        event EventHandler<MeasurementControllerTimerDidEndEventArgs> TimerDidEnd;
        event EventHandler<MeasurementControllerTimerDidEndEventArgs> TimerDidPause;
        event EventHandler<MeasurementControllerTimerDidResumeEventArgs> TimerDidResume;

        event EventHandler<BravaFen.BravodexEventArgs> MeasurementEvent;
        event EventHandler<MeasurementControllerResult> MeasurementResult;
        event EventHandler<UnhandledExceptionEventArgs> MeasurementError;

        MeasurementTimerDurations Durations { get; }

        Task<bool> Start(MeasurementMode mode);
        Task Stop();

        void SetPathType(BravodexPath.BravodexPathType pathType);
        void SetTimerBarDurations(MeasurementMode mode);
    }
}
