/*
 * Event arguments that pass a parsed Bluetooth data packet to event subscribers.
 */
namespace SolsaVel.Core.Bluetooth.Models;

public class DataCommandEventArgs : EventArgs
{
    public BaseDataPacket Data { get; private set; }
    public DataCommandEventArgs(BaseDataPacket data)
    {
        this.Data = data;
    }
}
