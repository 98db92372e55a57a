// Stands in for Microsoft.Maui.Essentials' Storage (FileSystem, Preferences, SecureStorage): folders and JSON files on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Microsoft.Maui.Storage
{
    public interface IFileSystem
    {
        string AppDataDirectory { get; }
        string CacheDirectory { get; }
    }

    /// <summary>App data and cache live under SOLSAVEL_DATA_DIR, else a SolsaVel folder in the user's local app data.</summary>
    public sealed class FileSystem : IFileSystem
    {
        public static IFileSystem Current { get; } = new FileSystem();

        static string Root => Environment.GetEnvironmentVariable("SOLSAVEL_DATA_DIR") is { Length: > 0 } dir
            ? dir
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SolsaVel");

        static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName;

        public static string AppDataDirectory => Folder("files");
        public static string CacheDirectory => Folder("cache");

        string IFileSystem.AppDataDirectory => AppDataDirectory;
        string IFileSystem.CacheDirectory => CacheDirectory;
    }

    /// <summary>A key/value store kept as one JSON file in the app data folder, rewritten on each change.</summary>
    sealed class JsonFileStore
    {
        readonly string _name;
        readonly object _lock = new object();
        Dictionary<string, JsonElement> _values;
        string _path;

        public JsonFileStore(string name) => _name = name;

        Dictionary<string, JsonElement> Values
        {
            get
            {
                string path = Path.Combine(FileSystem.AppDataDirectory, _name);
                if (_values == null || path != _path)
                {
                    _path = path;
                    _values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                        : new Dictionary<string, JsonElement>();
                }
                return _values;
            }
        }

        void Save()
        {
            File.WriteAllText(_path + ".tmp", JsonSerializer.Serialize(_values));
            File.Move(_path + ".tmp", _path, true);
        }

        public bool ContainsKey(string key) { lock (_lock) return Values.ContainsKey(key); }

        public T Get<T>(string key, T defaultValue)
        {
            lock (_lock)
                return Values.TryGetValue(key, out var value) ? value.Deserialize<T>() : defaultValue;
        }

        public void Set<T>(string key, T value)
        {
            lock (_lock)
            {
                if (value == null)
                    Values.Remove(key);
                else
                    Values[key] = JsonSerializer.SerializeToElement(value);
                Save();
            }
        }

        public bool Remove(string key)
        {
            lock (_lock)
            {
                bool removed = Values.Remove(key);
                Save();
                return removed;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                Values.Clear();
                Save();
            }
        }
    }

    public static class Preferences
    {
        static readonly JsonFileStore Store = new JsonFileStore("preferences.json");

        public static bool ContainsKey(string key) => Store.ContainsKey(key);
        public static T Get<T>(string key, T defaultValue) => Store.Get(key, defaultValue);
        public static void Set<T>(string key, T value) => Store.Set(key, value);
        public static void Remove(string key) => Store.Remove(key);
    }

    /// <summary>Kept in its own file beside the preferences; this machine has no key store to encrypt it with.</summary>
    public static class SecureStorage
    {
        static readonly JsonFileStore Store = new JsonFileStore("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get<string>(key, null));
        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            Store.Set(key, value);
            return Task.CompletedTask;
        }
        public static bool Remove(string key) => Store.Remove(key);
        public static void RemoveAll() => Store.Clear();
    }
}
