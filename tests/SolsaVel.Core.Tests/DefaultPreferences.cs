// Preferences that keep every setting at its default, for tests that run code reading settings.
using System.Threading.Tasks;
using SolsaVel.Core.Services;

namespace SolsaVel.Core.Tests;

class DefaultPreferences : IPreferencesService
{
    public Task Save(string filename, bool includeProtectedProperties = true) => Task.CompletedTask;
    public Task Save(string filename, string path, bool includeProtectedProperties = true) => Task.CompletedTask;
    public Task Load(string filename, bool includeProtectedProperties = true) => Task.CompletedTask;
    public T Get<T>(string key, T def) => def;
    public void Set<T>(string key, T data) { }
    public void Remove(string key) { }
}
