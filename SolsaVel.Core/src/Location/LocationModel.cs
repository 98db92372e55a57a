/*
 * Holds one position fix as plain mutable values: latitude, longitude, bearing, accuracy and a
 * timestamp. The constructor sets all of them together, and each one stays writable afterwards.
 */
namespace SolsaVel.Core.Location
{
    public class LocationModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Bearing { get; set; }
        public float Accuracy { get; set; }
        public long TimeStamp { get; set; }
        
        public LocationModel(double latitude, double longitude, float bearing, float accuracy, long time)
        {
            Latitude = latitude;
            Longitude = longitude;
            Bearing = bearing;
            Accuracy = accuracy;
            TimeStamp = time;
        }
    }
}
