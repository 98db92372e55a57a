/*
 * Turns a big-endian pair of bytes into a signed 16-bit number (two's complement) and multiplies
 * it by a resolution to give a double.
 */
using System;

namespace SolsaVel.Core.Helpers
{
    public static class DataFormatHelpers
    {
        public static double MakeDoubleFromInt16(byte msb, byte lsb, double resolution)
        {
            var number = (int)msb;
            number = number * 256;
            number = number + lsb;
            // Raw values of 32768 and above are negative. For example, msb 255 and lsb 254 give
            // 65534, which becomes -2; with resolution 0.1 the result is -0.2.
            if (number >= 32768)
            {
                number = number - 65536;
            }

            return resolution * number;
        }

        public static double MakeDoubleFromInt16_NaN_on_8000(byte msb, byte lsb, double resolution)
        {
            var number = (int)msb;
            number = number * 256;
            number = number + lsb;
            // Msb 128 with lsb 0 gives 32768, which returns NaN here instead of resolution times
            // -32768.
            if (number == 32768)
            {
                return Double.NaN;
            }
            if (number >= 32768)
            {
                number = number - 65536;
            }

            return resolution * number;
        }
    }
}
