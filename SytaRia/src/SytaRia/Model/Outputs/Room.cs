/*
 * Holds one room's walls and outline and works out its area when built; neighbour lookups step
 * through the wall list without wrapping around.
 */
using SytaRia.Model.Outputs.Walls;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace SytaRia.Model.Outputs
{
    /// <summary>
    /// Room object. Encapsulates the walls and outline of a room.
    /// </summary>
    public class Room
    {
        public int Id { get; private set; }
        public string? Name { get; private set; }
        public MeasurementDirection MeasurementDirection { get; private set; }
        public List<Wall>? Walls { get; private set; }
        public List<Vector2>? Outline { get; private set; }
        public float AreaMeterSquared { get; internal set; }
        internal Room(int id, string? name, MeasurementDirection measurementDirection, List<Wall> walls, List<Vector2> outline)
        {
            Id = id;
            Name = name;
            this.MeasurementDirection = measurementDirection;
            this.Walls = walls;
            Outline = outline;
            // Runs last so the room passed to the calculator already has its walls and outline;
            // CalculateArea also stores the result itself.
            this.AreaMeterSquared = CalculateArea();
        }

        /// <summary>
        /// Walls are ordered but not treated as a loop: for walls [A, B, C], A has no previous
        /// wall, and a wall not in the list also gives null.
        /// </summary>
        internal Wall? PreviousWall(Wall referenceWall)
        {
            int index = Walls.IndexOf(referenceWall);
            if (index == -1) return null;

            if (index > 0) // The wall is not the first wall in the list
            {
                return Walls[index - 1];
            }

            return null;
        }

        /// <summary>
        /// Mirrors PreviousWall, so for walls [A, B, C] the last wall C has no next wall.
        /// </summary>
        internal Wall? NextWall(Wall referenceWall)
        {
            int index = Walls.IndexOf(referenceWall);
            if (index == -1) return null;

            if (index + 1 < Walls.Count) // The wall is not the last wall in the list
            {
                return Walls[index + 1];
            }

            return null;
        }

        internal float CalculateArea()
        {
            AreaMeterSquared = AreaCalculator.RoomArea(this, null);
            return AreaMeterSquared;
        }
    }
}
