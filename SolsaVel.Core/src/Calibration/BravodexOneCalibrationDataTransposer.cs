/*
 * Turns raw calibration rows, one 24-value row per sensor index for 48 indexes, into 96-byte
 * buffers of 12 doubles for either the accelerometer or the gyroscope half. Initialize must be
 * called first to supply the rows. Each GetSensorData call validates the index, row length and
 * type, reorders the coefficients and packs them with BitConverter in the platform's byte order.
 */
namespace SolsaVel.Core.Calibration
{
    public class BravodexOneCalibrationDataTransposer : ICalibrationDataTransposer
    {
        private double[][] _untransposedData;

        private int numberOfSensors = 48;

        /// <summary>
        /// The first nine entries read a 3x3 block in column order instead of row order (0,3,6 then
        /// 1,4,7 then 2,5,8); the last three are copied in place. The gyrometer order applies the
        /// same pattern offset by 12.
        /// </summary>
        private int[] _accelerometerCoefficientOrder = new int[] { 0, 3, 6, 1, 4, 7, 2, 5, 8, 9, 10, 11 };
        private int[] _gyrometerCoefficientOrder = new int[] { 12, 15, 18, 13, 16, 19, 14, 17, 20, 21, 22, 23 };

        public BravodexOneCalibrationDataTransposer()
        {

        }

        public void Initialize(double[][] untransposedData)
        {

            _untransposedData = untransposedData;
        }

        public byte[] GetSensorData(string sensorType, int sensorIndex)
        {
            // Only the range 0–47 is checked here; the array passed to Initialize must have at
            // least that many rows.
            if (sensorIndex < 0 || sensorIndex >= numberOfSensors)
            {
                throw new ArgumentException("Invalid sensor index");
            }

            var sensorPairData = _untransposedData[sensorIndex];

            if (sensorPairData.Length != 24)
            {
                throw new ArgumentException($"Sensor pair data is the wrong length. Expected: 24. Got: {sensorPairData.Length}");
            }

            int[] coefficientOrder;

            // The type is matched case-insensitively, so "A" and "G" also work; a null type throws
            // before reaching the check.
            if (sensorType.ToLowerInvariant() == "a")
            {
                coefficientOrder = _accelerometerCoefficientOrder;
            }
            else if (sensorType.ToLowerInvariant() == "g")
            {
                coefficientOrder = _gyrometerCoefficientOrder;
            }
            else
            {
                throw new ArgumentException("Invalid sensor type");
            }

            var sensorData = new byte[96];
            for (int i = 0; i < 12; i++)
            {
                var sensorOffset = coefficientOrder[i];
                var coefficient = sensorPairData[sensorOffset];
                var coefficientByteData = BitConverter.GetBytes(coefficient);
                // Since i is below 12, the offset is i*8. Example: for the accelerometer, i = 1
                // reads source index 3 and writes bytes 8–15.
                Buffer.BlockCopy(coefficientByteData, 0, sensorData, i % 12 * 8, 8);
            }

            return sensorData;
        }
    }
}
