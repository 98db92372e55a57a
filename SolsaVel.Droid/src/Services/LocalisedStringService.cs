// Localised text from the head's string resources, found by key as Resources.GetIdentifier does; a key with no resource reads as the key.
using System.Collections.Concurrent;
using Android.App;
using SolsaVel.Core.Services;

namespace SolsaVel.Droid.Services
{
    public class LocalisedStringService : ILocalisedStringService
    {
        readonly ConcurrentDictionary<string, string> _strings = new();

        public string Get(string key) => _strings.GetOrAdd(key, k =>
            typeof(Resource.String).GetField(k)?.GetValue(null) is int id && Application.Context.Resources.GetString(id) is { Length: > 0 } text ? text : k);

        public void ResetStrings() => _strings.Clear();
    }
}
