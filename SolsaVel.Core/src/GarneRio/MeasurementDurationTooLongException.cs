/*
 * Exception reporting that a measurement ran too long, with its duration in seconds.
 */
namespace SolsaVel.Core.GarneRio
{
    public class MeasurementDurationTooLongException : Exception
    {
        public MeasurementDurationTooLongException(double duration) : 
            base($"Measurement duration too long. Duration {duration} total seconds")
        {
        }
    }
}
