// Written from the onboarding practice screen's handlers: arguments of the controller's timer events.
namespace SolsaVel.Core.GarneRio
{
    public class MeasurementControllerTimerDidEndEventArgs : EventArgs
    {
        public MeasurementControllerTimerDidEndEventArgs(float progress) => Progress = progress;

        // Share of the whole timer (green + yellow + red) that had run, 0 to 1.
        public float Progress { get; }
    }

    public class MeasurementControllerTimerDidResumeEventArgs : EventArgs
    {
        public MeasurementControllerTimerDidResumeEventArgs(TimeSpan totalRemaining) => TotalRemaining = totalRemaining;

        public TimeSpan TotalRemaining { get; }
    }
}
