/*
 * Wraps secure-storage get, set and remove so that failures are returned as Exception values
 * alongside any result.
 */
namespace SolsaVel.Core.Services
{
    public interface ISecureStorageHandler
    {
        bool IsActive { get; set; }

        (bool success, Exception error) TryRemoveSecureStorageValue(string key);

        Task<(T value, Exception error)> TryGetSecureStorageValue<T>(string key);

        Task<Exception> TrySetSecureStorageValue<T>(string key, T value);
    }
}
