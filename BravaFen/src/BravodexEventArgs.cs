using System;

namespace BravaFen
{
    /// <summary>
    /// Event for new points and results.
    /// </summary>
    public class BravodexEventArgs : EventArgs
    {
        /// <summary>
        /// Whether the device is currently stationary.
        /// </summary>
        public bool Stationary { get; set; }

        /// <summary>
        /// Whether the status has changed since last event.
        /// </summary>
        public bool StatusHasChanged { get; set; }

        /// <summary>
        /// Device status.
        /// </summary>
        public StatusFlag Status { get; set; }

        /// <summary>
        /// Current set of measurements.
        /// </summary>
        public BravodexResult Result { get; set; }

        /// <summary>
        /// True when the event was published with the paused flag set; passed through from the
        /// caller of PublishResult without change.
        /// </summary>
        public bool Paused { get; set; }

        /// <summary>
        /// Tag number at publish time, copied unchanged from the caller of PublishResult.
        /// </summary>
        public int TagNumber { get; set; }
    }
}
