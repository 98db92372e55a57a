/*
 * Publishes diagnostics through two static events, one carrying geometry edge lists and one
 * carrying log text. The Log helpers build a step-status line and pass it to EdgeFactory, which
 * drops blank lines and raises LogLineAvailable. Both events are raised with a null sender, and
 * nothing happens when no handler is attached.
 */
using System.Numerics;
using SytaRia.Logging.Models;
using SytaRia.Model.EventArgs;
using SytaRia.Model.Outputs;
using SytaRia.Settings;

namespace SytaRia.Logging;

public static class Diagnostics
{
    /// <summary>
    /// Fixed at Detailed, so LogDetailed always emits non-blank lines and the None check in
    /// EdgeFactory drops nothing while this holds.
    /// </summary>
    public static DiagnosticLevel Level => DiagnosticLevel.Detailed;
    public static event EventHandler<DiagnosticEventArgs>? DiagnosticsAvailable;

    internal static void RaiseDiagnosticsAvailable(List<Vector2> startingVertices, List<Edge> centerLine,
        List<Edge> innerLine, List<Edge> outerLine)
    {
        DiagnosticsAvailable?.Invoke(null, new DiagnosticEventArgs(startingVertices, centerLine, innerLine, outerLine));
    }

    public static event EventHandler<LoggingEventArgs>? LogLineAvailable;

    internal static void RaiseLogLineAvailable(string line)
    {
        LogLineAvailable?.Invoke(null, new LoggingEventArgs(line));
    }

    internal static void LogStarted(string logStepName, TimeSpan? startTime = null)
    {
        // With a start time the seconds are printed to three decimals, so 1.5 seconds for a step
        // named Load gives "---- 1.500 Load Started ----".
        var message = startTime is null ? $"---- {logStepName} Started ----" : $"---- {startTime.Value.TotalSeconds:0.000} {logStepName} Started ----";
        EdgeFactory(message);
    }

    internal static void LogCompleted(string logStepName, TimeSpan? runDuration = null)
    {
        var message = runDuration is null ? $"---- {logStepName} Completed ----" : $"---- {runDuration.Value.TotalSeconds:0.000} {logStepName} Completed ----";
        EdgeFactory(message);
    }

    internal static void LogSkipped(string logStepName, TimeSpan? runDuration = null)
    {
        var message = runDuration is null ? $"---- {logStepName} Skipped ----" : $"---- {runDuration.Value.TotalSeconds:0.000} {logStepName} Skipped ----";
        EdgeFactory(message);
    }

    internal static void LogFailed(string logStepName, string? errorMessage = null, TimeSpan? runDuration = null)
    {
        var message = runDuration is null ? $"---- {logStepName} Failed ----" : $"---- {runDuration.Value.TotalSeconds:0.000} {logStepName} Failed ----";
        EdgeFactory(message);
        // A null or blank error message is dropped by EdgeFactory, leaving only the Failed line.
        EdgeFactory(errorMessage);
    }

    internal static void LogVersion()
    {
        var version = Settings.Version.Current;
        EdgeFactory($"SytaRia version: {version}");
    }

    internal static void LogDetailed(string? line)
    {
        if (string.IsNullOrWhiteSpace(line) || Level != DiagnosticLevel.Detailed)
        {
            return;
        }

        EdgeFactory(line);
    }

    /// <summary>
    /// Every log path ends here; it is the only caller of RaiseLogLineAvailable within this class.
    /// </summary>
    internal static void EdgeFactory(string? line)
    {
        if (Level == DiagnosticLevel.None)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(line))
        {
            return;
        }

        RaiseLogLineAvailable(line);
    }
}
