// Location updates for GPS-tagged points (Android's location manager). This machine has no location provider: starting
// reports that, and no fix arrives.
using System;
using SolsaVel.Core.Location;

namespace SolsaVel.Droid.Services
{
    public class LocationService : ILocationService
    {
        public LocationModel CurrentLocation { get; private set; }
        public event EventHandler<LocationModel> LocationChanged;
        public event EventHandler<string> StatusChanged;

        public void Initialize() => StatusChanged?.Invoke(this, "No location provider");
        public void Stop() { }
    }
}
