using BravaFen;
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.Audio
{
    /// <summary>
    /// Plays the app's sound effects and the looping measuring sounds, which follow the timer state
    /// and the device's movement; the platform supplies the sounds.
    /// </summary>
    public interface IAudioControlService
    {
        void Play(BravodexSFX sound);

        void Update(MeasurementTimerState timerState);

        void Update(BravodexEventArgs deviceArgs, float speed, float rotation);

        void StopLoops();
    }
}
