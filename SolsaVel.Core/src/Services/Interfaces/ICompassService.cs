/*
 * Starts and stops compass readings delivered through ReadingChanged, and samples, locks or
 * unlocks a datum reference; IsSupported reports availability.
 */
using SolsaVel.Core.Services.Essentials;

namespace SolsaVel.Core.Services.Interfaces
{
    public interface ICompassService
    {
        bool IsSupported { get; }

        EventHandler<CompassAlignmentData> ReadingChanged { get; set; }

        bool Start();
        void Stop();

        void SampleDatumReference();

        void LockDatumReference();

        void UnlockDatumReference();
    }
}
