// Stands in for Microsoft.Maui.Essentials' DeviceInfo and Compass: an Android phone simulated on this machine.
using System;

namespace Microsoft.Maui.Devices
{
    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public override string ToString() => Name;
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static string Manufacturer => "SolsaVel example";
        public static string Model => Environment.MachineName;
        public static string Name => Environment.MachineName;
        public static string VersionString => Environment.OSVersion.Version.ToString();
    }
}

namespace Microsoft.Maui.Devices.Sensors
{
    public enum SensorSpeed { Default, UI, Game, Fastest }

    public readonly record struct CompassData(double HeadingMagneticNorth);

    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(CompassData reading) => Reading = reading;
        public CompassData Reading { get; }
    }

    /// <summary>No sensor here: readings come only from Report, and only while started.</summary>
    public class Compass
    {
        public static Compass Default { get; } = new Compass();

        public bool IsSupported => true;
        public bool IsMonitoring { get; private set; }
        public event EventHandler<CompassChangedEventArgs> ReadingChanged;

        public void Start(SensorSpeed sensorSpeed, bool applyLowPassFilter = false) => IsMonitoring = true;
        public void Stop() => IsMonitoring = false;

        /// <summary>Feeds a heading in degrees, as the sensor would.</summary>
        public void Report(double headingMagneticNorth)
        {
            if (IsMonitoring)
                ReadingChanged?.Invoke(this, new CompassChangedEventArgs(new CompassData(headingMagneticNorth)));
        }
    }
}
