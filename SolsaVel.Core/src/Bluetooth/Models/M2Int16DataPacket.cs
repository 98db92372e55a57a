/*
 * Decodes a 124-byte packet of ten 16-bit samples whose header carries its own sample rate and
 * scaling. ParseTimestamp runs from the base constructor and reads a three-byte timestamp plus a
 * flag byte. That byte sets the sample period, picks one of two range constants and sets a divisor
 * for each sensor. GetSensorData ignores its period argument and uses these fields instead. It
 * walks 120 bytes in 12-byte steps and adds the GYRO object before the ACCEL object for each step.
 */
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using BravaFen;
using System;
using System.Collections.Generic;

namespace SolsaVel.Core.Bluetooth.Models
{
    public class M2Int16DataPacket : SensorDataPacket
    {
        /// <summary>
        /// The non-standard-range flag picks which pair of factors is used. The Acc constants scale
        /// the first six bytes of a step, and the Gyr constants scale the last six.
        /// </summary>
        private static readonly double AccNonStandardRange = 0.00119783935546875;

        private static readonly double AccStandardRange = 0.004791357421875;
        private static readonly double GyrNonStandardRange = 0.0002663161090079238;
        private static readonly double GyrStandardRange = 0.0010652644360316951;
        private float _sampleFrequency;
        private float _samplePeriod;
        private bool _nonStandardRanges;
        private int _dynScaleAcc;
        private int _dynScaleGyr;

        public M2Int16DataPacket(byte[] rawData) : base(rawData)
        { }

        protected override void ParseTimestamp()
        {
            // Only three timestamp bytes are read, least significant first, because byte 3 holds
            // the flags.
            uint temp = Data[2];
            temp *= 256;
            temp += Data[1];
            temp *= 256;
            temp += Data[0];

            var flag = Data[3];

            // Flag byte 0xC5 gives a frequency of 200 and a period of 0.005, and it turns on
            // non-standard ranges through bit 0x40. Bits 0 and 1 give an accelerometer divisor of
            // 0x01 + 1 = 2. Bits 2 and 3 give a gyroscope divisor of (0x04 >> 2) + 1 = 2. Each
            // divisor ranges from 1 to 4.
            if ((flag & 0x80) != 0)
                _sampleFrequency = 200;
            else
                _sampleFrequency = 100;
            _samplePeriod = 1 / _sampleFrequency;
            _nonStandardRanges = (flag & 0x40) != 0;
            _dynScaleAcc = ((flag & 0x03) + 1);
            _dynScaleGyr = (((flag & 0x0C) >> 2) + 1);

            Timestamp = temp * 0.001;
        }

        public override List<SensorDataObject> GetSensorData(double _)
        {
            var sd = new List<SensorDataObject>();

            try
            {
                var offset = 4;
                double accRange = _nonStandardRanges ? AccNonStandardRange : AccStandardRange;
                double gyrRange = _nonStandardRanges ? GyrNonStandardRange : GyrStandardRange;
                for (var i = 0; i < 10; i++)
                {
                    var tmpAccSample = new SensorDataObject();
                    var tmpGyrSample = new SensorDataObject();

                    tmpAccSample.timestamp = Timestamp + i * _samplePeriod;
                    tmpGyrSample.timestamp = tmpAccSample.timestamp;
                    // The object named tmpGyrSample is typed ACCEL and is built from the first six
                    // bytes with accRange and _dynScaleAcc. tmpAccSample is typed GYRO and is
                    // built from the last six. Each byte pair passes its higher-offset byte first.
                    tmpGyrSample.type = SensorType.ACCEL;
                    tmpGyrSample.data = new double[3];
                    tmpGyrSample.data[0] = DataFormatHelpers.MakeDoubleFromInt16_NaN_on_8000(Data[offset + 1], Data[offset], accRange) / _dynScaleAcc;
                    tmpGyrSample.data[1] = DataFormatHelpers.MakeDoubleFromInt16_NaN_on_8000(Data[offset + 3], Data[offset + 2], accRange) / _dynScaleAcc;
                    tmpGyrSample.data[2] = DataFormatHelpers.MakeDoubleFromInt16_NaN_on_8000(Data[offset + 5], Data[offset + 4], accRange) / _dynScaleAcc;

                    tmpAccSample.type = SensorType.GYRO;
                    tmpAccSample.data = new double[3];
                    tmpAccSample.data[0] = DataFormatHelpers.MakeDoubleFromInt16_NaN_on_8000(Data[offset + 7], Data[offset + 6], gyrRange) / _dynScaleGyr;
                    tmpAccSample.data[1] = DataFormatHelpers.MakeDoubleFromInt16_NaN_on_8000(Data[offset + 9], Data[offset + 8], gyrRange) / _dynScaleGyr;
                    tmpAccSample.data[2] = DataFormatHelpers.MakeDoubleFromInt16_NaN_on_8000(Data[offset + 11], Data[offset + 10], gyrRange) / _dynScaleGyr;

                    sd.Add(tmpAccSample);
                    sd.Add(tmpGyrSample);
                    offset += 12;
                }
            }
            catch (Exception e)
            {
                sd?.Clear();
                Logger.Singleton.Error("ConfigDataPacket.M2Int16DataPacket", $"Error parsing M2Int16DataPacket {e.Message}");
                Logger.Singleton.LogSilentException(e);
            }
            return sd;
        }
    }
}
