/*
 * Timer states ordered Green, Yellow, Red, Dead, numbered 0 to 3.
 */
namespace SolsaVel.Core.GarneRio.Models
{
    public enum MeasurementTimerState
    {
        Green,
        Yellow,
        Red,
        Dead
    }
}
