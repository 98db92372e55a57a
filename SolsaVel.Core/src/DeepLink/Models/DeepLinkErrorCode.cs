/*
 * Explicit numeric error codes; UnsupportedDevice is 123, placed out of order between 104 and 130.
 */
namespace SolsaVel.Core.DeepLink.Models;

public enum DeepLinkErrorCode
{
    UnknownCommand = 100,
    MissingAllParameters = 101,
    ExceptionOccured = 102,
    NoReturnLink = 103,
    UnknownUrl = 104,
    NoAccount = 130,
    NoDevices = 131,
    UnsupportedDevice = 123
}
