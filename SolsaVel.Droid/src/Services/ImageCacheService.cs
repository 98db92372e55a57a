// The image cache (FFImageLoading) with its disk cache in the app's cache folder; a changed image's entries are dropped.
using System.IO;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;

namespace SolsaVel.Droid.Services
{
    public class ImageCacheService : IImageCacheService
    {
        readonly IFileSystem _fileSystem;

        public ImageCacheService(IFileSystem fileSystem) => _fileSystem = fileSystem;

        public void Setup() => ImageService.Instance.Initialize(new Configuration { Logger = new FFImageLogger(), DiskCachePath = Path.Combine(_fileSystem.CachePath, "FFImages") });

        public Task InvalidateCacheAsync(string path) => ImageService.Instance.InvalidateCacheEntryAsync(path, CacheType.All, true);
    }
}
