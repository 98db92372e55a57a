namespace SolsaVel.Core.Bluetooth.Models
{
    /// <summary>
    /// The laser module's 16-bit error code; any value but NONE means the reading failed.
    /// </summary>
    public enum LDMError : ushort
    {
        NONE = 0,
    }
}
