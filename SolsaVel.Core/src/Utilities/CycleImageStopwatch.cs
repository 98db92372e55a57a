using System;

namespace SolsaVel.Core.Utilities
{
    /// <summary>
    /// Crossfade timer on a 5000 ms loop: the first 4000 ms hold, the last 1000 ms fade. All reads
    /// use the time captured by the last Snapshot call, not the live clock.
    /// </summary>
    public class CycleImageStopwatch
    {
        /// <summary>
        /// Store Timer as Singleton to retain state across
        /// multiple instances of the use
        /// </summary>
        private static CycleImageStopwatch _singleton;

        /// <summary>
        /// Singleton
        /// </summary>
        public static CycleImageStopwatch Singleton => _singleton ??= new CycleImageStopwatch();

        /// <summary>
        /// Start time of the animation (in terms of system time)
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// Time since last refresh. 
        /// Saved as snapshot to avoid race conditions
        /// </summary>
        private long _snapshot;


        private long CurrentPointInLoop => _snapshot % Duration;

        private long Duration => 5000;

        private long CrossfadeKeyframe => Duration - CrossfadeTime;

        public long CrossfadeTime => 1000;
        public long CrossfadeHoldDuration => Duration - CrossfadeTime;

        /// <summary>
        /// Resets the timer
        /// </summary>
        public void Start()
        {
            _snapshot = 0;
            _startTime = DateTime.Now;
        }

        /// <summary>
        /// Updates the snapshot.
        /// </summary>
        public void Snapshot()
        {
            TimeSpan _timeSinceStart = DateTime.Now - _startTime;
            _snapshot = (long)_timeSinceStart.TotalMilliseconds;
        }

        /// <summary>
        /// Computes the current cycle, given the snapshot.
        /// </summary>
        /// <returns></returns>
        public int CurrentCycle()
        {
            // Long integer division already floors, e.g. a snapshot of 12300 gives cycle 2.
            return (int)Math.Floor((double)(_snapshot / Duration));
        }


        /// <summary>
        /// Computes the alpha value for the second image.
        /// 
        /// </summary>
        /// <returns></returns>
        public float Alpha()
        {
            var currentMod = CurrentPointInLoop;
            if (currentMod < CrossfadeKeyframe)
            {
                return 1;
            }
            else
            {
                // Falls linearly from 1 to 0 over the fade; 4500 ms into the loop gives 1 -
                // 500/1000 = 0.5.
                return 1 - (float)(currentMod - CrossfadeHoldDuration) / CrossfadeTime;
            }
        }

        /// <summary>
        /// Computes how long until the animation crossfades.
        /// </summary>
        /// <returns></returns>
        public long CrossfadeTimeLeft()
        {
            var currentMod = CurrentPointInLoop;
            if (currentMod < CrossfadeKeyframe)
            {
                // During the hold this reports the full fade length, not the time until the fade
                // starts.
                return CrossfadeTime;
            }
            else
            {
                // e.g. 4500 ms into the loop leaves 500.
                return Duration - currentMod;
            }
        }

        /// <summary>
        /// Computes the amount of time left in the current crossfade hold
        /// </summary>
        /// <returns></returns>
        public long CrossfadeHoldTimeLeft()
        {
            var currentMod = CurrentPointInLoop;
            if (currentMod < CrossfadeKeyframe)
            {
                return CrossfadeKeyframe - currentMod;
            }
            else
            {
                // Returns 0 once the fade has begun.
                return 0;
            }

        }
    }
}
