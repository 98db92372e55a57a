/*
 * Sets up an image cache and invalidates cached entries for a path.
 */
namespace SolsaVel.Core.Services
{
    public interface IImageCacheService
    {
        void Setup();

        Task InvalidateCacheAsync(string path);
    }
}
