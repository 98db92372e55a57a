// Device details as the head reads them: Essentials' DeviceInfo, the display metrics, and the battery level from the kernel's
// power supply (a machine with no battery runs on mains: full). The device id is the machine id, as Android's ANDROID_ID.
using System;
using System.IO;
using System.Linq;
using Android.App;
using Microsoft.Maui.Devices;
using SolsaVel.Core.Services;

namespace SolsaVel.Droid.Services
{
    public class DeviceInfoService : IDeviceInfoService
    {
        const string MachineId = "/etc/machine-id", PowerSupply = "/sys/class/power_supply";
        static Android.Util.DisplayMetrics Metrics => Application.Context.Resources.DisplayMetrics;

        public string Platform => DeviceInfo.Platform.ToString();
        public string Manufacturer => DeviceInfo.Manufacturer;
        public string Model => DeviceInfo.Model;
        public string DeviceType => DeviceInfo.DeviceType.ToString();
        public string OSVersion => DeviceInfo.VersionString;
        public string DeviceName => DeviceInfo.Name;
        public string DeviceID => File.Exists(MachineId) ? File.ReadAllText(MachineId).Trim() : Environment.MachineName;
        public string OSName => DeviceInfo.Platform.ToString();

        public bool IsAndroid() => DeviceInfo.Platform == DevicePlatform.Android;
        public bool IsIOS() => DeviceInfo.Platform == DevicePlatform.iOS;
        public float? ScreenDensity() => Metrics.Density;
        public float? ScreenHeight() => Metrics.HeightPixels;
        public float? ScreenWidth() => Metrics.WidthPixels;

        public int CurrentBatteryPercentage()
        {
            var capacity = Directory.Exists(PowerSupply) ? Directory.GetDirectories(PowerSupply).Select(d => Path.Combine(d, "capacity")).FirstOrDefault(File.Exists) : null;
            return capacity != null && int.TryParse(File.ReadAllText(capacity).Trim(), out var percent) ? percent : 100;
        }
    }
}
