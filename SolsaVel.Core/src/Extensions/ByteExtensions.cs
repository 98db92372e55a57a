/*
 * Reads and writes single bits of a byte, with bit 0 as the lowest bit. A bit index outside 0 to 7
 * reads as false and leaves the byte unchanged.
 */
namespace SolsaVel.Core.Extensions
{
    public static class ByteExtensions
    {
        public static bool Get(this byte b, int bit)
        {
            if (bit < 0 || bit >= 8) return false;
            return ((b >> bit) & 1) != 0;
        }

        public static byte Set(this byte b, int bit, bool val)
        {
            if (bit < 0 || bit >= 8) return b;
            if (val) return (byte)(b | (1 << bit));
            // Clearing bit 2 of 0x0F masks with ~0x04 and gives 0x0B.
            return (byte)(b & ~(1 << bit));
        }
    }
}
