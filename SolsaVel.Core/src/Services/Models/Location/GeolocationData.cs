/*
 * Plain holder for a geographic position; altitude is nullable and may be absent.
 */
namespace SolsaVel.Core.Services.Models.Location
{
    public class GeolocationData
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
    }
}
