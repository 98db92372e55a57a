/*
 * Numbers app API errors in groups: 100 unknown command, 120 to 124 for mode, device and option
 * problems, 130 and 131 for devices, and 200 unknown.
 */
namespace SolsaVel.Core.Services.Models.AppApi
{
    public enum ApiErrorCode
    {
        UnknownCommand = 100,
        MissingMode = 120,
        UnknownMode = 121,
        UnsupportedMode = 122,
        UnsupportedDevice = 123,
        InvalidOption = 124,
        UnknownDevices = 130,
        NoDevices = 131,
        UnknownError = 200,
    }
}
