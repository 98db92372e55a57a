namespace SolsaVel.Core.Bluetooth.Models
{
    /// <summary>
    /// LED colours; the value is the colour byte of the LED command.
    /// </summary>
    public enum CharacteristicLED : byte
    {
        RED = 0x01,
        GREEN = 0x02,
        YELLOW = 0x03,
    }
}
