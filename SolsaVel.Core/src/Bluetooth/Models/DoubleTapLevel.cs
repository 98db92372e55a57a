namespace SolsaVel.Core.Bluetooth.Models
{
    /// <summary>
    /// How the device turns on: by a double tap of the given sensitivity, or by rotating it.
    /// </summary>
    public enum DoubleTapLevel
    {
        NotSet,
        Low,
        Medium,
        High,
        Rotate,
        Unknown
    }
}
