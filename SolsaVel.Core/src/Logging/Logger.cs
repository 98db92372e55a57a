/*
 * Central logger: a lazily created singleton sends each entry to its registered ILoggingService
 * instances and flushes them every 50 entries. At construction the list holds only an
 * InMemoryLoggingService at Info level; RegisterLoggingService and DeregisterLoggingService change
 * it. A service receives an entry only when its Level is at or above the entry's level, and
 * exception reports go to each service at Error or higher. Setting SupressFlushes turns both flush
 * methods into a logged warning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Logging
{
    public class Logger
    {
        private static Logger _singleton;
        /// <summary>
        /// Created on the first read and then kept in the static field for every later read.
        /// </summary>
        public static Logger Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new Logger();
                }
                return _singleton;
            }
        }

        public static bool SupressFlushes { get; set; }
        
        private int CountSinceFlush { 
            get;
            set; 
        }

        private readonly int AutoFlushCount = 50;
        private List<ILoggingService> _loggers = new List<ILoggingService>();

        public Logger()
        {
            SetupLoggers();
        }

        /// <summary>
        /// Debug entries are sent at Info level, so they pass the same filter as Info. Trace uses
        /// Verbose, which an Info-level service does not receive.
        /// </summary>
        public void Debug(string tag, string message, params object[] formats) => Log(TraceLevel.Info, tag, message, formats);
        public void Info(string tag, string message, params object[] formats) => Log(TraceLevel.Info, tag, message, formats);
        public void Warn(string tag, string message, params object[] formats) => Log(TraceLevel.Warning, tag, message, formats);
        public void Error(string tag, string message, params object[] formats) => Log(TraceLevel.Error, tag, message, formats);
        public void Trace(string tag, string message, params object[] formats) => Log(TraceLevel.Verbose, tag, message, formats);
        
        public void LogException(Exception exception)
        {
            foreach(var logger in _loggers) {
                // TraceLevel orders Off < Error < Warning < Info < Verbose, so this passes every
                // service not set to Off.
                if (logger.Level >= TraceLevel.Error)
                {
                    logger.LogException(exception);
                }
            }
        }

        public void LogSilentException(Exception exception)
        {
            foreach(var logger in _loggers) {
                if (logger.Level >= TraceLevel.Error)
                {
                    logger.LogSilentException(exception);
                }
            }
        }

        public void LogExceptionWithAttachment(Exception exception, IDictionary<string, string> dictionary)
        {
            foreach(var logger in _loggers) {
                if (logger.Level >= TraceLevel.Error)
                {
                    logger.LogExceptionWithAttachment(exception, dictionary);
                }
            }
        }
        
        public void RegisterLoggingService(ILoggingService service)
        {
            // The list accepts the same service twice, and it would then receive each entry twice.
            // Deregister removes only the first occurrence.
            _loggers.Add(service);
        }

        public void DeregisterLoggingService(ILoggingService service)
        {
            _loggers.Remove(service);
        }
        
        /// <summary>
        /// Returns the first registered service that is a T, or null when none matches.
        /// </summary>
        public T? GetLoggingService<T>() where T : class, ILoggingService => _loggers.FirstOrDefault(x => x is T) as T;
        
        public void Flush()
        {
            if (SupressFlushes)
            {
                Warn("Logger", "Flushing supressed...");
            }
            else
            {
                // This line is logged and counted before the services flush, so it appears in what
                // they write.
                Info("Logger", "Flushing Logs...");

                foreach (var logger in _loggers) logger.Flush();
            }
        }

        public async Task FlushAsync(CancellationToken token)
        {
            if (SupressFlushes)
            {
                Warn("Logger", "Flushing supressed...");
                return;
            }

            Info("Logger", "Flushing Logs (Async)...");

            // Services are flushed one after another, each awaited before the next starts.
            foreach (var logger in _loggers) await logger.FlushAsync(token);
        }
        
        private void Log(TraceLevel level, string tag, string message, params object[] formats)
        {
            foreach(var logger in _loggers) {
                // For example, a service at Info (3) receives Error (1), Warning (2) and Info (3)
                // entries but not Verbose (4).
                if (logger.Level >= level)
                {
                    logger.Log(level, tag, message, formats);
                }
            }

            // The count grows on every call, even when no service accepted the entry.
            CountSinceFlush += 1;
            
            if(CountSinceFlush >= AutoFlushCount)
            {
                // The counter is reset before Flush because Flush logs a line through this method.
                // That line raises the counter only to 1, so it cannot start another flush.
                CountSinceFlush = 0;
                Flush();
            }
        }

        private void SetupLoggers()
        {
            var level = TraceLevel.Info;
            CountSinceFlush = 0;

            _loggers.Clear();
            
            _loggers.Add(new InMemoryLoggingService(level));
        }
    }
}
