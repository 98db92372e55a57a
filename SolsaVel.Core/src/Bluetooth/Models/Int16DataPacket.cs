/*
 * Decodes a 124-byte packet of ten 16-bit samples, each holding an accelerometer triple and a
 * gyroscope triple. ParseTimestamp runs from the base constructor and reads a four-byte timestamp.
 * GetSensorData walks the remaining 120 bytes in 12-byte steps and scales each raw byte pair by a
 * fixed factor for its sensor. Sample i is stamped with Timestamp plus i times the given period.
 */
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using System;
using System.Collections.Generic;

namespace SolsaVel.Core.Bluetooth.Models
{
    public class Int16DataPacket : SensorDataPacket
    {
        public Int16DataPacket(byte[] rawData) : base(rawData)
        { }

        protected override void ParseTimestamp()
        {
            // Least significant byte first: hex bytes E8 03 00 00 give 1000, which scales to a
            // timestamp of 1.0.
            int temp = Data[3];
            temp *= 256;
            temp += Data[2];
            temp *= 256;
            temp += Data[1];
            temp *= 256;
            temp += Data[0];

            Timestamp = temp * 0.001;
        }
        public override List<SensorDataObject> GetSensorData(double period)
        {
            List<SensorDataObject> sd = new List<SensorDataObject>();

            try
            {
                int offset = 4;
                for (int i = 0; i < 10; i++)
                {
                    SensorDataObject acc_tmpSample = new SensorDataObject();
                    SensorDataObject gyr_tmpSample = new SensorDataObject();

                    // With a period of 0.01 and a Timestamp of 1.0, the fourth sample (i = 3) is
                    // stamped 1.03, and both objects of that step share it.
                    acc_tmpSample.timestamp = Timestamp + i * period;
                    gyr_tmpSample.timestamp = acc_tmpSample.timestamp;
                    acc_tmpSample.type = BravaFen.SensorType.ACCEL;
                    acc_tmpSample.data = new double[3];
                    // Axes are interleaved within a step: accelerometer x, y and z sit at byte
                    // offsets 0, 4 and 8, and gyroscope x, y and z sit at 2, 6 and 10.
                    acc_tmpSample.data[0] = DataFormatHelpers.MakeDoubleFromInt16(Data[offset], Data[offset + 1], 0.0002663350321970275);
                    acc_tmpSample.data[1] = DataFormatHelpers.MakeDoubleFromInt16(Data[offset + 4], Data[offset + 5], 0.0002663350321970275);
                    acc_tmpSample.data[2] = DataFormatHelpers.MakeDoubleFromInt16(Data[offset + 8], Data[offset + 9], 0.0002663350321970275);

                    gyr_tmpSample.type = BravaFen.SensorType.GYRO;
                    gyr_tmpSample.data = new double[3];
                    gyr_tmpSample.data[0] = DataFormatHelpers.MakeDoubleFromInt16(Data[offset + 2], Data[offset + 3], 0.0011978514969328898);
                    gyr_tmpSample.data[1] = DataFormatHelpers.MakeDoubleFromInt16(Data[offset + 6], Data[offset + 7], 0.0011978514969328898);
                    gyr_tmpSample.data[2] = DataFormatHelpers.MakeDoubleFromInt16(Data[offset + 10], Data[offset + 11], 0.0011978514969328898);

                    sd.Add(acc_tmpSample);
                    sd.Add(gyr_tmpSample);

                    offset += 12;
                }
            }
            catch (Exception e)
            {
                // Any exception in the loop empties the whole list, so the caller gets either all
                // twenty objects or none.
                sd?.Clear();
                Logger.Singleton.Error("ConfigDataPacket.Int16DataPacket", $"Error parsing Int16DataPacket {e.Message}");
                Logger.Singleton.LogSilentException(e);
            }
            return sd;

        }
    }
}
