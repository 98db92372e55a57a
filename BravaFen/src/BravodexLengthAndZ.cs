/*
 * Groups a length, a Z value and an optional BravodexPoint, which is null when the constructor is
 * not given one.
 */
namespace BravaFen
{
    public class BravodexLengthAndZ
    {
        public double Length { get; set; }
        public double Z { get; set; }
        public BravodexPoint Point { get; set; }
        public BravodexLengthAndZ(double length, double z, BravodexPoint point = null)
        {
            Length = length;
            Z = z;
            Point = point;
        }
    }
}
