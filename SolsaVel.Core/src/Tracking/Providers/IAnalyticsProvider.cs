/*
 * One analytics back end: Setup, SetupLastChance, flush, and tracking of events and screens.
 */
using System.Threading.Tasks;

namespace SolsaVel.Core.Tracking.Providers;

public interface IAnalyticsProvider
{
    void Setup();
    Task SetupLastChance();
    void Flush();
    void TrackEvent(AnalyticsEvent evt);
    void TrackScreen(string screenname);
}
