/*
 * Records each analytics event and screen change as an Information-level breadcrumb on the
 * reporting component, using only the event name; parameters are not recorded. Flush and
 * SetupLastChance do nothing.
 */
using Microsoft.Extensions.Logging;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Reporting;
using System.Threading.Tasks;
using ILogger = Microsoft.Extensions.Logging.ILogger;
namespace SolsaVel.Core.Tracking.Providers
{
    public class SentryProvider : IAnalyticsProvider
    {
        private IReportingComponent ReportingComponent { get; }

        /// <summary>
        /// Resolved by IoCConstruct in AnalyticsService; the null-conditional calls below turn a
        /// null component into a no-op.
        /// </summary>
        public SentryProvider(IReportingComponent reportingComponent) => this.ReportingComponent = reportingComponent;


        public void Flush()
        {
        }
        public void Setup()
        {
            Logger.Singleton.Info(nameof(SentryProvider), "Sentry Analytics setup complete.");
        }

        public Task SetupLastChance()
        {
        return Task.CompletedTask;
        }

        public void TrackEvent(AnalyticsEvent evt)
        {
            ReportingComponent?.AddBreadcrumb(evt.Name, null, LogLevel.Information);
        }

        public void TrackScreen(string screenname)
        {
            ReportingComponent?.AddBreadcrumb($"Screen -> {screenname}", null, LogLevel.Information);
        }
    }
}
