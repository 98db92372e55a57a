namespace SolsaVel.Core.Bluetooth.CharacteristicHandlers
{
    /// <summary>
    /// How DataCharacteristicHandler decodes a data notification: the packet format of the device
    /// generation, or the reply to a config request.
    /// </summary>
    public enum DataReadMode
    {
        M1Int32,
        M1Float,
        M2Int16,
        Config,
    }
}
