/*
 * Plain settable record of one wall's 2D extent within a room; nothing here ties Length to the two
 * endpoints.
 */
namespace SytaRia.Model.Outputs.Walls
{
    using System.Numerics;

    public class WallBoundary
    {
        public int WallId { get; set; }
        public int RoomId { get; set; }
        public Vector2 StartPoint { get; set; }
        public Vector2 EndPoint { get; set; }
        public Vector2 Normal { get; set; }
        public float Length { get; set; }
    }
}
