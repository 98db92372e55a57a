// Written from MeasurementController's calls: a System.Timers.Timer that can be paused and resumed.
namespace SolsaVel.Core.Utilities
{
    public class PausableTimer : System.Timers.Timer
    {
        public PausableTimer(double interval) : base(interval) { }

        public void Pause() => Stop();

        public void Resume() => Start();
    }
}
