using BravaFen;

namespace SolsaVel.Core.GarneRio
{
    /// <summary>
    /// One sensor sample as the engine takes it: time in seconds, sensor and its three axes.
    /// </summary>
    public class SensorDataObject
    {
        public double timestamp;
        public SensorType type;
        public double[] data;
    }
}
