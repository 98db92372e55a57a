using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace SolsaVel.Core.Logging
{
    public class MvxLoggerProvider : ILoggerProvider
    {
        private readonly ConcurrentDictionary<string, BravodexLogger> _loggers = new();

        /// <summary>
        /// One BravodexLogger per category name, created on first request and reused after that.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => 
            _loggers.GetOrAdd(categoryName, name => new BravodexLogger(name));

        public void Dispose()
        {
            _loggers.Clear();
        }
    }
}
