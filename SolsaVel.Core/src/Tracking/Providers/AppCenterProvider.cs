/*
 * Forwards analytics events to App Center Analytics; setup, flush and screen tracking do nothing
 * here.
 */
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using System.Linq;
using System.Threading.Tasks;

namespace SolsaVel.Core.Tracking.Providers
{
    public class AppCenterProvider : IAnalyticsProvider
    {
        public void Setup()
        {
        }

        public Task SetupLastChance() => Task.CompletedTask;

        public void Flush()
        {
        }

        /// <summary>
        /// Null events are dropped. Each parameter value is sent as its string form, null values as
        /// empty strings, and a null parameter collection passes through as null.
        /// </summary>
        public void TrackEvent(AnalyticsEvent evt)
        {
            if (evt == null)
                return;
            Analytics.TrackEvent(
                evt.Name,
                evt.Parameters?
                   .ToDictionary(k => k.Key, k => k.Value?.ToString() ?? "")
            );
        }

        public void TrackScreen(string name) { }
    }
}
