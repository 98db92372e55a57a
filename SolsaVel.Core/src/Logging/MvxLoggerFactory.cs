/*
 * Holds one logger provider at a time: adding a provider disposes the previous one. Loggers come
 * from the current provider, and null is returned when none has been added.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace SolsaVel.Core.Logging
{
    public class MvxLoggerFactory : ILoggerFactory
    {
        private ILoggerProvider? _currentProvider;

        public void AddProvider(ILoggerProvider provider)
        {
            _currentProvider?.Dispose();
            _currentProvider = provider;
        }

        // Return null for categories that we don't want to be logged
        public ILogger? CreateLogger(string categoryName)
        {
            if (categoryName == "MvxPlugin.Messenger")
                return null;
            
            return _currentProvider?.CreateLogger(categoryName);
        }

        public void Dispose()
        {
            _currentProvider?.Dispose();
        }
    }
}
