/*
 * Base type for Bluetooth packets that carry their raw bytes in Data.
 */
namespace SolsaVel.Core.Bluetooth.Models;

public abstract class BaseDataPacket
{
    public byte[] Data { get; set; } = null;
}
