namespace SolsaVel.Core.Bluetooth.Models
{
    /// <summary>
    /// The laser module's 16-bit state word as reported in an LDM notification.
    /// </summary>
    public enum LDMStates : ushort
    {
    }
}
