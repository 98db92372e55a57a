// The head's settings on Essentials Preferences, each value kept as JSON text; Save and Load write and read them all as one
// JSON file, the protected settings (account, modules, features) only when asked.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using SolsaVel.Core.Utilities;
using IFileSystem = SolsaVel.Core.Services.IFileSystem;

namespace SolsaVel.Droid.Services
{
    public class PreferencesService : SolsaVel.Core.Services.IPreferencesService
    {
        const string KeysKey = "PreferencesService.Keys";
        readonly IFileSystem _fileSystem;
        HashSet<string> _keys;

        public PreferencesService(IFileSystem fileSystem) => _fileSystem = fileSystem;

        HashSet<string> Keys => _keys ??= JsonConvert.DeserializeObject<HashSet<string>>(Preferences.Get(KeysKey, "[]"));

        public T Get<T>(string key, T def) => Preferences.ContainsKey(key) ? JsonConvert.DeserializeObject<T>(Preferences.Get(key, "")) : def;

        public void Set<T>(string key, T data) => Put(key, JsonConvert.SerializeObject(data));

        void Put(string key, string json)
        {
            lock (Keys)
            {
                Preferences.Set(key, json);
                if (Keys.Add(key)) Preferences.Set(KeysKey, JsonConvert.SerializeObject(Keys));
            }
        }

        public void Remove(string key)
        {
            lock (Keys)
            {
                Preferences.Remove(key);
                if (Keys.Remove(key)) Preferences.Set(KeysKey, JsonConvert.SerializeObject(Keys));
            }
        }

        static bool Included(string key, bool includeProtectedProperties) => includeProtectedProperties || !PreferenceUtilities.ProtectedSettings.Contains(key);

        public Task Save(string filename, bool includeProtectedProperties = true) => Save(filename, _fileSystem.StoragePath, includeProtectedProperties);

        public Task Save(string filename, string path, bool includeProtectedProperties = true)
        {
            Dictionary<string, string> values;
            lock (Keys) values = Keys.Where(k => Included(k, includeProtectedProperties)).ToDictionary(k => k, k => Preferences.Get(k, ""));
            Directory.CreateDirectory(path);
            return File.WriteAllTextAsync(Path.Combine(path, filename), JsonConvert.SerializeObject(values));
        }

        public async Task Load(string filename, bool includeProtectedProperties = true)
        {
            var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(await File.ReadAllTextAsync(Path.Combine(_fileSystem.StoragePath, filename)));
            foreach (var (key, json) in values.Where(v => Included(v.Key, includeProtectedProperties)))
                Put(key, json);
        }
    }
}
