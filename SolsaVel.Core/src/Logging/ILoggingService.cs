/*
 * Contract for tagged, formatted logging with a settable TraceLevel. It offers several
 * exception-logging variants, a synchronous Flush and a cancellable async flush.
 */
using System.Diagnostics;

namespace SolsaVel.Core.Logging
{
    public interface ILoggingService
    {
        TraceLevel Level { get; set; }

        void Log(TraceLevel level, string tag, string message, params object[] formats);
        void LogException(Exception exception);
        void LogSilentException(Exception exception);
        void LogExceptionWithAttachment(Exception exception, IDictionary<string, string> dictionary);

        void Flush();
        Task FlushAsync(CancellationToken token);
    }
}
