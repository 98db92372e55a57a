/*
 * Initialize takes a jagged double array, and GetSensorData returns bytes for a given sensor type
 * and index.
 */
namespace SolsaVel.Core.Calibration
{
    public interface ICalibrationDataTransposer
    {
        void Initialize(double[][] untransposedData);
        byte[] GetSensorData(string sensorType, int sensorIndex);
    }
}
