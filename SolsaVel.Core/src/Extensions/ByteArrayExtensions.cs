/*
 * Converts a byte array to two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF" and an
 * empty array gives an empty string.
 */
using System.Text;

namespace SolsaVel.Core.Extensions
{
    public static class ByteArrayExtensions
    {
        public static string ToHexadecimalString(this byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in data)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
    }
}
