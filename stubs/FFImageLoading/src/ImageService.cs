// Stands in for FFImageLoading's image service and cache: images loaded from files are kept in memory and in a disk cache folder until invalidated.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using FFImageLoading.Helpers;
using FFImageLoading.Work;

namespace FFImageLoading.Helpers
{
    public interface IMiniLogger
    {
        void Debug(string message);
        void Error(string errorMessage);
        void Error(string errorMessage, Exception ex);
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public IMiniLogger Logger { get; set; }
        public string DiskCachePath { get; set; } = Path.Combine(Path.GetTempPath(), "FFSimpleDiskCache");
    }
}

namespace FFImageLoading.Cache
{
    [Flags]
    public enum CacheType { None = 0, Memory = 1, Disk = 2, All = Memory | Disk }
}

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
        internal TaskParameter(string path) => Path = path;
        public string Path { get; }
        /// <summary>The image's bytes: from the memory cache, else the disk cache, else the file.</summary>
        public Task<Stream> AsStreamAsync() => ImageService.Instance.LoadAsync(Path);
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        readonly ConcurrentDictionary<string, byte[]> _memory = new ConcurrentDictionary<string, byte[]>();

        public static ImageService Instance { get; } = new ImageService();
        public Configuration Config { get; private set; } = new Configuration();

        public void Initialize(Configuration configuration) => Config = configuration;

        public TaskParameter LoadFile(string filepath) => new TaskParameter(filepath);

        string DiskPath(string key) =>
            Path.Combine(Config.DiskCachePath, Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(key))));

        internal async Task<Stream> LoadAsync(string key)
        {
            if (!_memory.TryGetValue(key, out var bytes))
            {
                string cached = DiskPath(key);
                bool onDisk = File.Exists(cached);
                bytes = await File.ReadAllBytesAsync(onDisk ? cached : key);
                if (!onDisk)
                {
                    Directory.CreateDirectory(Config.DiskCachePath);
                    await File.WriteAllBytesAsync(cached, bytes);
                }
                _memory[key] = bytes;
                Config.Logger?.Debug($"Image loaded from {(onDisk ? "disk cache" : "file")}: {key}");
            }
            return new MemoryStream(bytes, false);
        }

        /// <summary>Drops the entry for key; with removeSimilar also those whose key starts with it.</summary>
        public Task InvalidateCacheEntryAsync(string key, CacheType cacheType, bool removeSimilar = false)
        {
            foreach (var cachedKey in _memory.Keys.Where(k => removeSimilar && k.StartsWith(key, StringComparison.Ordinal)).Append(key))
            {
                if (cacheType.HasFlag(CacheType.Memory))
                    _memory.TryRemove(cachedKey, out _);
                if (cacheType.HasFlag(CacheType.Disk) && File.Exists(DiskPath(cachedKey)))
                    File.Delete(DiskPath(cachedKey));
            }
            Config.Logger?.Debug($"Image cache entry invalidated: {key}");
            return Task.CompletedTask;
        }
    }
}
