/*
 * Firmware states of a module, with Unknown as the zero default.
 */
namespace SolsaVel.Core.Services.Models.Firmware
{
    public enum ModuleFirmwareStatus
    {
        Unknown, UpToDate, UpdateAvailable, NeedsRepair
    }
}
