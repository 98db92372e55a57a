/*
 * Parses a raw configuration packet from the device. The packet is accepted only when it starts
 * with six 0xCF bytes and ends with four 0xCF bytes. When it is accepted, bytes 8 and 9 set the
 * double-tap sensitivity. If parsing throws, for example on a null array, the error is logged and
 * the sensitivity is set to Unknown.
 */
using SolsaVel.Core.Logging;

namespace SolsaVel.Core.Bluetooth.Models;

public class ConfigDataPacket : BaseDataPacket
{
    public bool Valid { get; private set; }

    public DoubleTapLevel DoubleTapSensitivity { get; private set; }

    public ConfigDataPacket(byte[] rawData)
    {
        try
        {
            bool validStart = true;
            bool validEnd = true;
            for (int i = 0; i < 6; i++)
                if (rawData[i] != 0xCF)
                {
                    validStart = false;
                    break;
                }

            for (int i = 0; i < 4; i++)
                if (rawData[rawData.Length - i - 1] != 0xCF)
                {
                    validEnd = false;
                    break;
                }

            if (validStart && validEnd)
            {
                Valid = true;

                // Two 0xFF bytes select Rotate. If byte 8 is 0xC5 and byte 9 is non-zero, byte 9
                // sets the level: below 6 is High, 6 is Medium, and 7 or more is Low.
                if (rawData[8] == 0xFF && rawData[9] == 0xFF)
                    DoubleTapSensitivity = DoubleTapLevel.Rotate;
                else if (rawData[8] == 0xc5 && rawData[9] != 0x00)
                {
                    if (rawData[9] < 6)
                        DoubleTapSensitivity = DoubleTapLevel.High;
                    else if (rawData[9] < 7)
                        DoubleTapSensitivity = DoubleTapLevel.Medium;
                    else
                        DoubleTapSensitivity = DoubleTapLevel.Low;
                }
                else
                {
                    // Otherwise byte 8 sets the level on its own scale. For example, 30 is at
                    // least 24 but below 34, so it gives Medium.
                    if (rawData[8] < 24)
                        DoubleTapSensitivity = DoubleTapLevel.High;
                    else if (rawData[8] < 34)
                        DoubleTapSensitivity = DoubleTapLevel.Medium;
                    else
                        DoubleTapSensitivity = DoubleTapLevel.Low;
                }
            }
        }
        catch (Exception e)
        {
            this.DoubleTapSensitivity = DoubleTapLevel.Unknown;
            Logger.Singleton.Error(nameof(ConfigDataPacket) + "." + nameof(ConfigDataPacket), $"Error parsing ConfigDataPacket {e.Message}");
            Logger.Singleton.LogSilentException(e);
        }
    }
}
