/*
 * Decodes a 124-byte packet of five samples, each a gyroscope triple and an accelerometer triple
 * of 32-bit floats. The base constructor calls ParseTimestamp, which reads the first four bytes.
 * GetSensorData then walks the remaining 120 bytes in 24-byte steps and emits an ACCEL object and
 * then a GYRO object for each step. Sample i is stamped with the packet timestamp plus i times the
 * given period.
 */
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using System;
using System.Collections.Generic;

namespace SolsaVel.Core.Bluetooth.Models
{
    public class FloatDataPacket : SensorDataPacket
    {
        public FloatDataPacket(byte[] rawData) : base(rawData)
        { }

        protected override void ParseTimestamp()
        {
            // Four bytes, least significant first: hex bytes 10 27 00 00 give 10000, which scales
            // to a timestamp of 10.0.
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
                for (int i = 0; i < 5; i++)
                {
                    SensorDataObject acc_tmpSample = new SensorDataObject();
                    SensorDataObject gyr_tmpSample = new SensorDataObject();

                    acc_tmpSample.timestamp = Timestamp + i * period;
                    acc_tmpSample.type = BravaFen.SensorType.ACCEL;
                    acc_tmpSample.data = new double[3];

                    gyr_tmpSample.timestamp = acc_tmpSample.timestamp;
                    gyr_tmpSample.type = BravaFen.SensorType.GYRO;
                    gyr_tmpSample.data = new double[3];

                    try
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            // Within a 24-byte step the gyroscope floats come first and the
                            // accelerometer floats start 12 bytes later. ToSingle reads them in
                            // the host's byte order.
                            acc_tmpSample.data[j] = BitConverter.ToSingle(Data, offset + 12 + 4 * j);
                            gyr_tmpSample.data[j] = BitConverter.ToSingle(Data, offset + 4 * j);
                        }

                    }
                    catch (Exception e)
                    {
                        // A sample that fails to parse is logged and filled with NaN, and parsing
                        // moves on to the next one.
                        Logger.Singleton.LogException(e);
                        for (int j = 0; j < 3; j++)
                        {
                            acc_tmpSample.data[j] = double.NaN;
                            gyr_tmpSample.data[j] = double.NaN;
                        }
                    }
                    sd.Add(acc_tmpSample);
                    sd.Add(gyr_tmpSample);

                    offset += 24;
                }
            }
            catch (Exception e)
            {
                // Any other failure empties the list, so the caller gets either all ten objects or
                // none.
                sd?.Clear();
                Logger.Singleton.Error("ConfigDataPacket.FloatDataPacket", $"Error parsing FloatDataPacket {e.Message}");
                Logger.Singleton.LogSilentException(e);
            }
            return sd;

        }
    }
}
