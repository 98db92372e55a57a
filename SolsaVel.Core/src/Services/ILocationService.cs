/*
 * Gets geolocation data asynchronously, cancellable through the supplied token.
 */
using SolsaVel.Core.Services.Models.Location;

namespace SolsaVel.Core.Services
{
    public interface ILocationService
    {
        public Task<GeolocationData> GetLocationAsync(CancellationToken token);
    }
}
