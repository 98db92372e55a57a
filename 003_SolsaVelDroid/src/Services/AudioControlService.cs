// The head's sounds (a sound pool on a phone). There is no speaker here: the last effect played and the timer state the
// measuring loop sounds for are kept and logged; the loop's pitch, which follows the device's movement, has nothing to change.
using BravaFen;
using SolsaVel.Core.Audio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Logging;

namespace SolsaVel.Droid.Services
{
    public class AudioControlService : IAudioControlService
    {
        public BravodexSFX? LastPlayed { get; private set; }
        public MeasurementTimerState? Loop { get; private set; }

        public void Play(BravodexSFX sound)
        {
            LastPlayed = sound;
            Logger.Singleton.Trace(nameof(AudioControlService), $"Play {sound}");
        }

        public void Update(MeasurementTimerState timerState) => Loop = timerState;
        public void Update(BravodexEventArgs deviceArgs, float speed, float rotation) { }
        public void StopLoops() => Loop = null;
    }
}
