/*
 * Carries one log line, which only the constructor can set.
 */
namespace SytaRia.Model.EventArgs;

public class LoggingEventArgs : System.EventArgs
{
    public LoggingEventArgs(string logLine) =>
        LogLine = logLine;

    public string LogLine { get; private init; }
}
