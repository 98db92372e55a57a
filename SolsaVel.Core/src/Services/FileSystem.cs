using System.IO;
namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Represents the file system in a way that will directly 
    /// be usable internally by the rest of the project.
    /// 
    /// It holds onto the path for storing app data.
    /// </summary>
    public abstract class FileSystem : IFileSystem
    {
        /// <summary>
        /// Each platform supplies this path; only the database file lives here, while the export,
        /// debug and ZIP folders all sit under the cache directory.
        /// </summary>
        public abstract string StoragePath { get; }
        public string CachePath => Microsoft.Maui.Storage.FileSystem.Current.CacheDirectory;
        public string DatabasePath => Path.Combine(StoragePath, "Bravodex.db3");
        public string ExportPath => Path.Combine(CachePath, "Export");
        public string DebugDataPath => Path.Combine(CachePath, "Debug");
        public string ZIPCachePath => Path.Combine(CachePath, "ZIP");
    }
}
