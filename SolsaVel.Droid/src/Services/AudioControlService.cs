// The head's sounds (a sound pool on a phone). There is no speaker here: each effect played is logged, none while mute is on;
// the measuring loop (its timer state and its pitch, which follows the device's movement) has nothing to sound on.
using BravaFen;
using SolsaVel.Core.Audio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Settings;

namespace SolsaVel.Droid.Services
{
    public class AudioControlService : IAudioControlService
    {
        public void Play(BravodexSFX sound)
        {
            if (!MeasurementModeOptionSettings.MuteAudioEnabled) Logger.Singleton.Trace(nameof(AudioControlService), $"Play {sound}");
        }

        public void Update(MeasurementTimerState timerState) { }
        public void Update(BravodexEventArgs deviceArgs, float speed, float rotation) { }
        public void StopLoops() { }
    }
}
