/*
 * Contract with Initialize and Stop that exposes CurrentLocation and raises events for location
 * changes and status text changes.
 */
namespace SolsaVel.Core.Location
{
    public interface ILocationService
    {
        LocationModel CurrentLocation { get; }

        event EventHandler<LocationModel> LocationChanged;
        event EventHandler<string> StatusChanged;

        void Initialize();
        void Stop();
    }
}
