/*
 * Adapts Microsoft.Extensions.Logging calls to the Logger singleton under a fixed category name.
 * Trace, Debug, Information, Warning and Error map to the Logger methods of the same names.
 * Critical logs as Error and also passes a non-null exception to LogException, and None drops the
 * entry.
 */
using System;
using Microsoft.Extensions.Logging;

namespace SolsaVel.Core.Logging
{
    public class BravodexLogger : ILogger
    {
        private readonly string _name;

        public BravodexLogger(string name)
        {
            _name = name;
        }

        public IDisposable BeginScope<TState>(TState state) => null!;
        /// <summary>
        /// Always true, so the check in Log never returns early; filtering happens in Logger
        /// against each service's Level.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;

            switch (logLevel)
            {
                case LogLevel.Trace:
                    // The formatted text is passed with no format arguments, so the shown services
                    // write any braces in it as they are instead of parsing them again.
                    Logger.Singleton.Trace(_name, formatter(state, exception));
                    break;
                case LogLevel.Debug:
                    Logger.Singleton.Debug(_name, formatter(state, exception));
                    break;
                case LogLevel.Information:
                    Logger.Singleton.Info(_name, formatter(state, exception));
                    break;
                case LogLevel.Error:
                    Logger.Singleton.Error(_name, formatter(state, exception));
                    break;
                case LogLevel.Warning:
                    Logger.Singleton.Warn(_name, formatter(state, exception));
                    break;
                case LogLevel.Critical:
                    Logger.Singleton.Error(_name, formatter(state, exception));
                    if (exception != null) Logger.Singleton.LogException(exception);
                    break;
                case LogLevel.None:
                    break;
            }
        }
    }
}
