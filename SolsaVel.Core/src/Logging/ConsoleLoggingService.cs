/*
 * Writes each entry to the console as time (HH:mm:ss.fff, invariant culture), level, tag and
 * message.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace SolsaVel.Core.Logging
{
    public class ConsoleLoggingService : BaseLoggingService
    {
        public ConsoleLoggingService(TraceLevel level)
            : base(level)
        {
        }

        public override void Log(TraceLevel level, string tag, string message, params object[] formats)
        {
            // string.Format runs only when arguments are given, so a message with literal braces
            // and no arguments prints unchanged. With arguments, a malformed format string throws
            // FormatException.
            if (formats != null && formats.Length > 0)
            {
                Console.WriteLine(
                    $"{DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)} [{level}] ({tag}) {string.Format(message, formats)}");
            }
            else
            {
                Console.WriteLine(
                    $"{DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)} [{level}] ({tag}) {message}");
            }
        }
    }
}
