/*
 * Exception that stores an inactivity period and builds its message from it on each read, so
 * setting the property changes the text.
 */
using System;

namespace SolsaVel.Core.Exceptions
{
    public class NoDataReceivedException : Exception
    {
        public TimeSpan InactivityPeriod { get; set; }
        
        public NoDataReceivedException(TimeSpan inactivityPeriod) => InactivityPeriod = inactivityPeriod;
        
        /// <summary>
        /// TotalSeconds is fractional, so a 1500 ms period reads as 1.5 seconds.
        /// </summary>
        public override string Message => $"No data has been received for {InactivityPeriod.TotalSeconds} seconds.";
    }
}
