// Stands in for Segment.Analytics.CSharp's JSON types (Segment.Serialization) that event context is built from.
using System.Collections.Generic;

namespace Segment.Serialization
{
    public abstract class JsonElement
    {
        public static implicit operator JsonElement(string value) => new JsonPrimitive(value);
        public static implicit operator JsonElement(long value) => new JsonPrimitive(value);
        public static implicit operator JsonElement(float value) => new JsonPrimitive(value);
    }

    public sealed class JsonPrimitive : JsonElement
    {
        public JsonPrimitive(object value) => Value = value;
        public object Value { get; }
    }

    public class JsonObject : JsonElement
    {
        public JsonObject(IDictionary<string, JsonElement> content = null) =>
            Content = content == null ? new Dictionary<string, JsonElement>() : new Dictionary<string, JsonElement>(content);

        public Dictionary<string, JsonElement> Content { get; }
        public bool ContainsKey(string key) => Content.ContainsKey(key);
        public bool Remove(string key) => Content.Remove(key);
        public void Add(string key, JsonElement value) => Content.Add(key, value);
    }
}
