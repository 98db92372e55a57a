/*
 * Builds the raw byte frames sent to a device for firmware unlock, bootloader entry, erase,
 * reboot, recovery and sensor calibration. Each method is independent and keeps no state, and each
 * call returns a newly allocated array, so a caller can change it without affecting later calls.
 * Most frames are eight fixed bytes sharing a four-byte prefix. The unlock frame appends a SHA-256
 * digest of the padded serial number, and the calibration data packet carries a sensor index, type
 * and payload.
 */
using System;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using SkiaSharp;

namespace SolsaVel.Core.Utilities
{
    public static class FirmwareUtilities
    {
        /// <summary>
        /// This is the header at the start of any command to the LiteHub to unlock
        /// the existing firmware update process
        /// 
        /// [5A] [5A] [5A] [C0] && 'UNLC' (55 4E 4C 43)
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public static byte[] GetUnlockFirmwareUpdateProcessCommand(string serialNumber)
        {
            // Eight header bytes plus the 32-byte SHA-256 digest fill exactly 40 bytes.
            var command = new byte[40];
            command[0] = 90;
            command[1] = 90;
            command[2] = 90;
            command[3] = 192;
            command[4] = 85;
            command[5] = 78;
            command[6] = 76;
            command[7] = 67;

            var hashedSerial = HashSerialNumber(serialNumber);

            for (var i = 0; i < 32; i++)
            {
                command[8 + i] = hashedSerial[i];
            }

            return command;
        }

        /// <summary>
        /// Prefixes the fixed salt to the hex form of the serial, encodes the result as UTF-8 and
        /// hashes it, so the same serial always gives the same digest.
        /// </summary>
        private static byte[] HashSerialNumber(this string serialNumber)
        {
            var hexadecimalSerialNumber = ToHexadecimalSerialNumber(serialNumber);
            var originalSerialLength = hexadecimalSerialNumber.Length;

            string salt = "NRF52";
            var input = salt + hexadecimalSerialNumber;

            var inputBytes = Encoding.UTF8.GetBytes(input);

            var sha256 = SHA256.Create();
            var result = sha256.ComputeHash(inputBytes);

            return result;
        }

        /// <summary>
        /// Right-pads the serial with spaces to 16 characters, then writes each character as two
        /// uppercase hex digits, so a 16-character string becomes 32 hex characters; e.g. "AB"
        /// becomes "4142" followed by fourteen "20" pairs. Longer serials are not truncated, and a
        /// character above 255 makes Convert.ToByte throw.
        /// </summary>
        private static string ToHexadecimalSerialNumber(this string serialNumber)
        {
            var serialNumberChars = serialNumber.ToCharArray();

            var numSpacesToAdd = 16 - serialNumberChars.Length;

            var sb = new StringBuilder();
            for (var i = 0; i < serialNumberChars.Length; i++)
            {
                sb.Append(serialNumberChars[i]);
            }

            for (var i = 0; i < numSpacesToAdd; i++)
            {
                sb.Append(' ');
            }

            var result1 = sb.ToString();
            var result2 = new string((from c in result1
                                      select Convert.ToByte(c)
                                     into i
                                      select i.ToString("X2"))
                                     .SelectMany(x => x)
                                    .ToArray());

            return result2;
        }

        public static byte[] GetRebootToBootloaderCommand()
        {
            var command = new byte[] { 90, 90, 90, 192, 170, 177, 0, 0 };

            return command;
        }

        public static byte[] GetEraseCommand()
        {
            var command = new byte[] { 90, 90, 90, 192, 170, 178, 224, 240 };

            return command;
        }

        public static byte[] GetRebootCommand()
        {
            var command = new byte[] { 90, 90, 90, 192, 170, 179, 160, 160 };

            return command;
        }

        public static byte[] GetUpdateBluetoothFirmwareCommand()
        {
            // Unlike the other frames, this one is a single byte with no prefix.
            var command = new byte[] { 203 };

            return command;
        }

        public static byte[] GetCalibrationPrepareCommand()
        {
            var command = new byte[] { 90, 90, 90, 192, 67, 65, 76, 80 };

            return command;
        }

        /// <summary>
        /// Rejects indices outside 0 to 47, types other than "A" or "G" and payloads not exactly 96
        /// bytes before building anything.
        /// </summary>
        public static byte[] GetCalibrationDataPacket(int sensorIndex, string sensorType, byte[] data)
        {
            if (sensorIndex < 0 || sensorIndex > 47)
            {
                throw new ArgumentException($"Invalid sensor index ({sensorIndex}). Must be within range 0 - 47.");
            }

            if (sensorType != "A" && sensorType != "G")
            {
                throw new ArgumentException("Invalid sensor type");
            }

            if (data.Length != 96)
            {
                throw new ArgumentException($"Invalid data length. Expected: 96. Got: {data.Length}");
            }

            // The four header bytes come first, then the sensor index at byte 4, the type letter's
            // character code at byte 5, and the 96 payload bytes at 6 to 101.
            var command = new byte[102];
            command[0] = 90;
            command[1] = 90;
            command[2] = 90;
            command[3] = 209;
            command[4] = (byte)sensorIndex;
            command[5] = (byte)sensorType.Single();

            for (var i = 0; i < 96; i++)
            {
                command[i + 6] = data[i];
            }

            return command;
        }

        public static byte[] GetCalibrationFlashCommand()
        {
            var command = new byte[] { 90, 90, 90, 192, 67, 65, 76, 70 };

            return command;
        }

        public static byte[] GetRecoverCommand()
        {
            var command = new byte[] { 90, 90, 90, 192, 170, 82, 67, 86 };

            return command;
        }
    }
}
