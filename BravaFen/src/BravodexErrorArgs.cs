using System;

namespace BravaFen
{
    /// <summary>
    /// Event for communicating errors.
    /// </summary>
    public class BravodexErrorArgs : EventArgs
    {
        /// <summary>
        /// Types of error.
        /// </summary>
        public enum BravodexErrorType
        {
            /// <summary>
            /// CorruptData is the only type the engine itself reacts to: raising it sets a flag so
            /// later sample failures end the stream without a MissingSamples error.
            /// </summary>
            SaturationAccel = 0,
            SaturationGyro,
            MissingSamples,
            CorruptData
        }

        /// <summary>
        /// Detailed error type;
        /// </summary>
        public BravodexErrorType ErrorType;
    }
}
