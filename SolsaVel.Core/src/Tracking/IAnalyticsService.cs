/*
 * Tracking facade covering screens, named events with optional name-value pairs, event objects and
 * measurement results, plus setup and flush.
 */
using SolsaVel.Core.GarneRio.Models;
using System.Threading.Tasks;

namespace SolsaVel.Core.Tracking;

public interface IAnalyticsService
{
    Task SetupLastChance();
    void Flush();
    void TrackMeasurementResult(MeasurementResult result, MeasurementMode mode, MeasurementType type, bool asLayer, bool isApiReturn = false);
    void TrackScreen(string screenName);
    void Track(string name);
    void Track(AnalyticsEvent evnt);
    /// <summary>
    /// The params tuples let callers pass any number of (name, value) pairs inline.
    /// </summary>
    void Track(string name, params (string, object)[] parameters);
}
