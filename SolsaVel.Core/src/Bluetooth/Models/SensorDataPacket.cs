/*
 * Base for fixed-size sensor packets. The constructor copies exactly 124 bytes into Data and then
 * lets the subclass parse its timestamp. Subclasses turn Data into sensor objects.
 */
using SolsaVel.Core.GarneRio;
using System.Collections.Generic;

namespace SolsaVel.Core.Bluetooth.Models
{
    public abstract class SensorDataPacket : BaseDataPacket
    {
        public double Timestamp { get; set; } = 0;
        protected SensorDataPacket(byte[] rawData)
        {
            Data = new byte[124];

            // Null or wrongly sized input leaves Data all zero and Timestamp at 0, and
            // ParseTimestamp is not called.
            if (rawData == null)
            {
                return;
            }

            if (rawData.Length != 124)
            {
                return;
            }

            for (var i = 0; i < 124; i++)
            {
                Data[i] = rawData[i];
            }

            ParseTimestamp();
        }

        public abstract List<SensorDataObject> GetSensorData(double period);

        protected abstract void ParseTimestamp();
    }
}
