/*
 * Represents a wall segment between two 2D points, with its feature type, wall type, thickness,
 * outline and the rooms it borders. Its main work is placing anchors. CreateAnchor converts a
 * coordinate to world space, finds the wall normal facing a given room, projects the point onto
 * the wall clamped to the segment, then pushes it out by half the thickness. Which side the normal
 * faces depends on GetMeasurementDirection, which compares this wall's ends with a neighbouring
 * wall of the room. The geometry methods throw when StartPoint has no value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;

namespace SytaRia.Model.Outputs.Walls
{
    public class Wall : Edge
    {
        public FeatureType FeatureType { get; private set; }
        public WallType WallType { get; private set; }

        /// <summary>
        /// Starts empty and is replaced, not merged, by SetRooms.
        /// </summary>
        public List<Room> Rooms { get; private set; } = new List<Room>();
        public float Thickness { get; private set; }
        public List<Vector2> Outline { get; private set; }

        internal Wall(int id, Vector2 startPoint, Vector2 endPoint, FeatureType featureType, WallType wallType,
            float thickness, List<Vector2> outline)
        {
            this.Id = id;
            this.StartXy = startPoint;
            // The 3D ends are made by passing 0 as the third coordinate, so they match the 2D ends
            // on a flat plane.
            this.StartXyz = startPoint.ToVector3(0);
            this.EndXy = endPoint;
            this.EndXyz = endPoint.ToVector3(0);
            FeatureType = featureType;
            WallType = wallType;
            Thickness = thickness;
            Outline = outline;
        }

        internal void SetRooms(List<Room> rooms)
        {
            // The given list is kept by reference.
            Rooms = rooms;
        }

        internal void SetFeatureType(FeatureType featureType)
        {
            FeatureType = featureType;
        }

        /// <summary>
        /// Tells ToWorldCoordinates how to read a coordinate: as is, or as an offset from the
        /// start, the end or the midpoint.
        /// </summary>
        public enum CoordinatesType
        {
            Absolute,
            DeltaFromStart,
            DeltaFromEnd,
            DeltaFromMidPoint
        }
        public Anchor CreateAnchor(Room room, Vector2 coordinate, Wall.CoordinatesType coordinatesType = CoordinatesType.Absolute, Anchor.AnchorPosition anchorPosition = Anchor.AnchorPosition.SnapToMidPointSurface)
        {
            //create Position
            Vector3 xyz = ToWorldCoordinates(coordinatesType, coordinate);
            // The normal faces into the given room, so the anchor lands on that room's face of the
            // wall.
            Vector3 wallNormal = GetWallNormalForRoom(room).ToVector3(0).Normalized3D();

            // get intersection point between the wall and the normal, and change position to the intersection point
            Vector3 roomNormalPoint = ProjectAnchorOntoWall(xyz, wallNormal);

            //move the normal outside the wall
            Vector3 roomNormalPointMoved = roomNormalPoint + wallNormal * Thickness / 2;

            // For example, a wall from (0,0) to (4,0) with thickness 0.2 and normal (0,1) projects
            // the point (1,3) to (1,0) and places the anchor at (1,0.1,0).
            return new Anchor()
            {
                XYZ = roomNormalPointMoved,
                Normal = wallNormal,
                Position = anchorPosition,
            };
        }
        public Vector2 GetWallNormalForRoom(Room room)
        {
            //calc normal
            MeasurementDirection measurementDirection = GetMeasurementDirection(room);
            // When the room gives no direction for this wall, the wall is treated as clockwise.
            if (measurementDirection == MeasurementDirection.None) measurementDirection = MeasurementDirection.Clockwise;
            Quaternion toRotate = QuaternionExtensions.QuarterTurnZ;
            // The quarter turn is used as is for counter-clockwise and inverted by conjugation for
            // clockwise, so the two directions give opposite normals.
            if (measurementDirection == MeasurementDirection.Clockwise) toRotate = Quaternion.Conjugate(toRotate);
            if (!this.StartPoint.HasValue) throw new ArgumentNullException(nameof(this.StartPoint), "wall's start point cannot be null here");
            // The start-to-end vector is rotated about the origin and then scaled to unit length,
            // so the wall's length does not affect the normal.
            Vector2 normal = (EndPoint - this.StartPoint.Value).RotateAroundPoint2D(Vector2.Zero, toRotate).Normalized2D();
            return normal;
        }
        internal Vector3 ProjectAnchorOntoWall(Vector3 xyz, Vector3 normal)
        {
            //get intersection point between wall line and normal line
            // check for null
            if (!this.StartPoint.HasValue) throw new ArgumentNullException(nameof(this.StartPoint), "wall's start point cannot be null here");

            // Both lines are defined by two points and intersected as unbounded lines, which is
            // why the result is clamped to the segment below.
            LinearFunction wallLine = new LinearFunction(this.StartPoint.Value, this.EndPoint);

            // The z component is dropped; this line passes through the point along the normal's
            // direction.
            LinearFunction normalLine = new LinearFunction(VectorExtensions2.ToVector2(xyz), VectorExtensions2.ToVector2(xyz + normal));

            Vector2? intersection = LineIntersections.Intersect(wallLine, normalLine);

            if (!intersection.HasValue)
            {
                throw new InvalidDataException("wall and normal doesn't intersect!");
            }

            Vector2 line = EndPoint - this.StartPoint.Value;
            // if insection point is to far away from the middle point
            // take the closest point (start or end)
            float distanceToMiddlePoint = ((this.StartPoint.Value + EndPoint) / 2 - intersection.Value).Length();
            float length = line.Length();
            // A point more than half the length away from the midpoint lies beyond an end, so it
            // snaps to the nearer end. For example, on a wall from (0,0) to (4,0), the point (5,0)
            // is 3 from (2,0), more than 2, so it becomes (4,0).
            if (distanceToMiddlePoint > length / 2)
            {
                // The comparison is strict, so an exact tie goes to the start point.
                if ((intersection.Value - EndPoint).LengthSquared() < (intersection.Value - StartPoint.Value).LengthSquared())
                {
                    intersection = EndPoint;
                }
                else
                {
                    intersection = this.StartPoint.Value;
                }
            }

            return intersection.Value.ToVector3(0);

        }

        /// <summary>
        /// get the direction in which the wall is measured within the room
        /// </summary>
        /// <param name="room"> the room the wall belongs to</param>
        /// <returns>if it is clockwise or counter clockwise measured</returns>
        /// <exception cref="InvalidOperationException">when room doesn't have either Next or Previous wall</exception>
        internal MeasurementDirection GetMeasurementDirection(Room room)
        {
            if (!this.StartPoint.HasValue) throw new ArgumentNullException(nameof(this.StartPoint), "wall's start point cannot be null here");

            Wall? prevWall = room.PreviousWall(this);
            Wall? nextWall = room.NextWall(this);
            if (prevWall == null && nextWall == null) throw new InvalidOperationException("Room doesn't have a Next nor a Previous wall");
            MeasurementDirection measurementDirection = room.MeasurementDirection;
            // The previous wall decides when there is one; the next wall is checked only when the
            // previous is missing.
            if (prevWall != null)
            {
                if (!prevWall.StartPoint.HasValue) throw new ArgumentNullException(nameof(this.StartPoint), "prev wall's start point cannot be null here");

                // If the previous wall touches this wall's start, this wall runs in the room's own
                // direction; otherwise it runs reversed, and the opposite direction is returned.
                if (prevWall.StartPoint.Value.ApproximatelyEquals2D(this.StartPoint.Value, null) ||
                    prevWall.EndPoint.ApproximatelyEquals2D(this.StartPoint.Value, null))
                {
                    return measurementDirection;
                }
                else
                {
                    return measurementDirection.GetOpposite();
                }
            }
            else
            {
                if (!nextWall.StartPoint.HasValue) throw new ArgumentNullException(nameof(this.StartPoint), "next wall's start point cannot be null here");

                // This mirrors the previous-wall check: a next wall that meets this wall's end
                // means the same direction, and anything else means the opposite.
                if (nextWall.StartPoint.Value.ApproximatelyEquals2D(this.EndPoint, null) ||
                    nextWall.EndPoint.ApproximatelyEquals2D(this.EndPoint, null))
                {
                    return measurementDirection;
                }
                else
                {
                    return measurementDirection.GetOpposite();
                }
            }
        }
        /// <summary>
        /// Delta modes add the coordinate as an offset. For example, DeltaFromMidPoint with (1,0)
        /// on a wall from (0,0) to (4,2) gives (2,1)+(1,0) = (3,1).
        /// </summary>
        internal Vector3 ToWorldCoordinates(Wall.CoordinatesType coordinatesType, Vector2 coordinates)
        {
            switch (coordinatesType)
            {
                case Wall.CoordinatesType.Absolute:
                    return coordinates.ToVector3(0);
                case Wall.CoordinatesType.DeltaFromStart:
                    if (!this.StartPoint.HasValue) throw new ArgumentNullException(nameof(StartPoint), "DeltaFromStart requires a valid StartPoint");
                    return (coordinates + StartPoint.Value).ToVector3(0);
                case Wall.CoordinatesType.DeltaFromEnd:
                    // EndPoint is used directly, without the null check that StartPoint needs.
                    return (coordinates + EndPoint).ToVector3(0);
                case Wall.CoordinatesType.DeltaFromMidPoint:
                    if (!this.StartPoint.HasValue) throw new ArgumentNullException(nameof(StartPoint), "DeltaFromMidPoint requires a valid StartPoint");
                    return (coordinates + (StartPoint.Value + EndPoint) / 2).ToVector3(0);
                default:
                    // Only reached for values outside the four named members, such as an integer
                    // cast to the enum.
                    throw new NotImplementedException($"Unexpected option for coordinatesType: {coordinatesType}");
            }
        }
    }
}
