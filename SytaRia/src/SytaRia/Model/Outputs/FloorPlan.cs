/*
 * Holds a finished floor plan as its rooms and walls, both set once through the internal
 * constructor.
 */
namespace SytaRia.Model.Outputs
{
    using global::SytaRia.Model.Outputs.Walls;
    using System.Collections.Generic;

    public class FloorPlan
    {
        public List<Room> Rooms { get; private set; }
        public List<Wall> Walls { get; private set; }

        internal FloorPlan(List<Room> rooms, List<Wall> walls)
        {
            Rooms = rooms;
            Walls = walls;
        }
    }
}
