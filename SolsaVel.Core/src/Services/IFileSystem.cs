/*
 * Exposes read-only path strings for storage, the database, exports, debug data, the cache and the
 * ZIP cache.
 */
namespace SolsaVel.Core.Services
{
    public interface IFileSystem
    {
        string StoragePath { get; }

        string DatabasePath { get; }

        string ExportPath { get; }

        string DebugDataPath { get; }

        string CachePath { get; }

        string ZIPCachePath { get; }
    }
}
