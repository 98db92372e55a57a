/*
 * Event arguments that carry a firmware status as a hexadecimal string made from the raw status
 * bytes.
 */
using SolsaVel.Core.Extensions;

namespace SolsaVel.Core.Bluetooth.Models;

public class FirmwareStatusEventArgs : EventArgs
{
    public string StatusCode { get; private set; }

    public FirmwareStatusEventArgs(byte[] data)
    {
        // For null input, StatusCode stays null.
        if (data == null)
            return;

        this.StatusCode = data.ToHexadecimalString();
    }
}
