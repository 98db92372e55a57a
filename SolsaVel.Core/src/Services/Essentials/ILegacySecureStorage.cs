/*
 * Reads and removes values in a legacy secure store; it has no write method.
 */
namespace SolsaVel.Core.Services.Essentials
{
    public interface ILegacySecureStorage
    {
        Task<string> GetAsync(string key);

        bool Remove(string key);

        void RemoveAll();
    }
}
