// Stands in for Segment.Analytics.CSharp's Analytics, Configuration and plugin types: accepts the calls and sends nothing.
using System.Collections.Generic;
using Segment.Serialization;

namespace Segment.Analytics
{
    public enum PluginType { Before, Enrichment, Destination, After, Utility }

    public class RawEvent
    {
        public JsonObject Context { get; set; }
    }

    public abstract class Plugin
    {
        public abstract PluginType Type { get; }
        public virtual RawEvent Execute(RawEvent incomingEvent) => incomingEvent;
    }

    public class Configuration
    {
        public Configuration(string writeKey, int flushAt = 20, int flushInterval = 30) { }
    }

    public class Analytics
    {
        public Analytics(Configuration configuration) { }
        public void Add(Plugin plugin) { }
        public void Identify(string userId, Dictionary<string, object> traits) { }
        public void Alias(string newId) { }
        public void Track(string name, Dictionary<string, object> properties) { }
        public void Flush() { }
        public void Reset() { }
    }
}
