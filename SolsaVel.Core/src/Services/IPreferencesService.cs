/*
 * Stores typed preference values by key and saves or loads them to a named file, optionally with
 * protected properties.
 */
namespace SolsaVel.Core.Services
{
    public interface IPreferencesService
    {
        Task Save(string filename, bool includeProtectedProperties = true);

        Task Save(string filename, string path, bool includeProtectedProperties = true);

        Task Load(string filename, bool includeProtectedProperties = true);

        /// <summary>
        /// def is returned as the value type T.
        /// </summary>
        T Get<T>(string key, T def);

        void Set<T>(string key, T data);

        void Remove(string key);
    }
}
