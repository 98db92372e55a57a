namespace SolsaVel.Core.Services.Models.Firmware
{
    /// <summary>
    /// A device's calibration: one row of 24 coefficients per sensor pair, accelerometer then gyro.
    /// </summary>
    public class Calibration
    {
        public double[][] SensorData { get; set; }
    }
}
