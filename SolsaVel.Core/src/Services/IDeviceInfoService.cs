/*
 * Device description contract with string properties, platform checks and battery level as an int.
 * Screen density, height and width are nullable floats, so callers must handle null.
 */
namespace SolsaVel.Core.Services
{
    public interface IDeviceInfoService
    {
        string Platform { get; }
        string Manufacturer { get; }
        string Model { get; }      
        string DeviceType { get; }
        string OSVersion { get; }
        string DeviceName { get; }
        string DeviceID { get; }
        string OSName { get; }

        bool IsAndroid();
        bool IsIOS();
        float? ScreenDensity();
        float? ScreenHeight();
        float? ScreenWidth();
        int CurrentBatteryPercentage();
    }
}
