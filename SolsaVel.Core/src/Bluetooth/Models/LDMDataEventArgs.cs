using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using System;
using System.Text;

namespace SolsaVel.Core.Bluetooth.Models
{
    /// <summary>
    /// Laser distance reading decoded from one notification of at least 19 bytes; byte 0 is not
    /// read.
    /// </summary>
    public class LDMDataEventArgs : EventArgs
    {
        public LDMError Error { get; set; }
        public LDMStates State { get; set; }
        public uint Range { get; set; }
        public ushort Confidence { get; set; }
        public float Scale { get; set; }
        public float Bias { get; set; }

        public LDMDataEventArgs(byte[] data)
        {
            // Null leaves every property at its default, with Range 0.
            if (data == null)
            {
                return;
            }

            // [b0] [STATE H] [STATE L] [ERROR CODE H] [ERROR CODE L] [MEAS CM HH] [MEAS CM H] [MEAS CM L] [MEAS CM LL] [CONF HH] [CONF LL] [SCALE HH] [SCALE H] [SCALE L] [SCALE LL] [BIAS HH] [BIAS H] [BIAS L] [BIAS LL]
            // STATE            : 2 Bytes, LDMStates
            // ERROR_CODE       : 2 Bytes, LDMError
            // MEAS_CM_XX       : 4 Bytes, unsigned integer distance in CM
            // CONF             : 2 Bytes, Confidence
            // SCALE_XX         : 4 Bytes, float Scale Value
            // BIAS_XX          : 4 Bytes, float Bias value

            // Data
            byte h_state = data[1];
            // Arrays shorter than 19 bytes throw IndexOutOfRangeException from these reads.
            byte l_state = data[2];
            byte h_err_code = data[3];
            byte l_err_code = data[4];
            byte hh_cm = data[5];
            byte h_cm = data[6];
            byte l_cm = data[7];
            byte ll_cm = data[8];
            byte hh_conf = data[9];
            byte ll_conf = data[10];
            byte hh_scale = data[11];
            byte h_scale = data[12];
            byte l_scale = data[13];
            byte ll_scale = data[14];
            byte hh_bias = data[15];
            byte h_bias = data[16];
            byte l_bias = data[17];
            byte ll_bias = data[18];

            Error = (LDMError)((h_err_code << 8) | l_err_code);
            State = (LDMStates)((h_state << 8) | l_state);
            // Big-endian; e.g. bytes 5..8 = 00 00 01 2C give 300 cm.
            Range = ((uint)hh_cm << 24) | ((uint)h_cm << 16) | ((uint)l_cm << 8) | ll_cm;
            Confidence = (ushort)((hh_conf << 8) | ll_conf);

            byte[] scaleBytes = new byte[] { ll_scale, l_scale, h_scale, hh_scale };
            byte[] biasBytes = new byte[] { ll_bias, l_bias, h_bias, hh_bias };

            // Reversing only on big-endian hosts makes the decoded float the same on either
            // host byte order.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(scaleBytes);
                Array.Reverse(biasBytes);
            }

            Scale = BitConverter.ToSingle(scaleBytes);
            Bias = BitConverter.ToSingle(biasBytes);

            // Any error zeroes Range so a failed measurement reports no distance; the other fields
            // keep their decoded values.
            if (Error != LDMError.NONE)
            {
                Range = 0;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"Error      : {Error} (0x{(int)Error:X4})");
            sb.AppendLine($"State      : {State} (0x{(int)State:X4})");
            sb.AppendLine($"Range      : {Range}");
            sb.AppendLine($"Conf. : {Confidence}");
            sb.AppendLine($"Scale      : {Scale:0.0##}");
            sb.Append($"Bias       : {Bias:0.0##}");

            return sb.ToString();
        }
    }
}
