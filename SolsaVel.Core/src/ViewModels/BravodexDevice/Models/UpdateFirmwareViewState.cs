/*
 * States a firmware update screen can show, from connecting through errors.
 */
namespace SolsaVel.Core.ViewModels.BravodexDevice.Models
{
    public enum UpdateFirmwareViewState
    {
        Connecting,
        ConnectionError,
        UpdateAvailable,
        UpToDate,
        Updating,
        Error,
    }
}
