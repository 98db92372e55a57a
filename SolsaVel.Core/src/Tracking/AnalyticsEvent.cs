/*
 * Carries an analytics event's name and optional parameter map; the two-argument constructor
 * leaves Parameters null when no dictionary is given.
 */
using System.Collections.Generic;

namespace SolsaVel.Core.Tracking
{
    public class AnalyticsEvent
    {
        public string Name { get; set; }
        public Dictionary<string, object> Parameters { get; set; }

        public AnalyticsEvent()
        { }

        public AnalyticsEvent(string name, Dictionary<string, object> parameters = null)
        {
            Name = name;
            Parameters = parameters;
        }
    }
}
