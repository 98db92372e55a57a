/*
 * Base for deep-link exporters that write floor plans as JSON. Export with a floor plan starts
 * from GenerateBaseObject and adds a Rooms array. Each room becomes an object with a Walls array,
 * and the subclass's GenerateWall builds each wall in it. Subclasses can call AddCommonWallData
 * for type fields and the flat-string helpers for coordinates. Export without a floor plan passes
 * the measurement to a new DefaultExporter instead.
 */
using Newtonsoft.Json.Linq;
using System.Numerics;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.GarneRio.Models;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SolsaVel.Core.Services.Models.FileService;
using Wall = SytaRia.Model.Outputs.Walls.Wall;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Extensions;

namespace SolsaVel.Core.DeepLink.Exporters
{
    public abstract class FloorplanExporter : DeepLinkExporter
    {
        public override bool IsFloorplanExporter => true;

        public override Task<JObject> Export(MeasurementResult measurement)
        {
            // The result is whatever DefaultExporter produces, and none of this class's room or
            // wall output is added.
            return new DefaultExporter().Export(measurement);
        }

        public override Task<JObject> Export(MeasurementResult measurement, FloorPlan floorPlan)
        {
            JObject result = GenerateBaseObject(measurement);
            AddFloorplanResult(result, floorPlan, measurement.FloorplanInformation);
            return Task.FromResult(result);
        }

        private void AddFloorplanResult(JObject result, FloorPlan floorPlan, FloorplanInformation floorPlanInformation)
        {
            var rooms = GenerateRooms(floorPlan, floorPlanInformation);
            // Rooms become a JSON array in the floor plan's room order, one object per room.
            result.Add("Rooms", JToken.FromObject(rooms));
        }

        private List<JObject> GenerateRooms(FloorPlan floorPlan, FloorplanInformation floorPlanInformation)
        {
            return floorPlan.Rooms.Select(x => GenerateRoom(x, floorPlanInformation)).ToList();
        }

        private List<JObject> GenerateWalls(Room room, FloorplanInformation floorPlanInformation)
        {
            return room.Walls.Select(x => GenerateWall(x, floorPlanInformation)).ToList();
        }

        /// <summary>
        /// Virtual so that subclasses can add room-level fields. The base version emits only the
        /// Walls array, keeping the room's wall order.
        /// </summary>
        protected virtual JObject GenerateRoom(Room room, FloorplanInformation floorPlanInformation)
        {
            JObject result = new JObject();
            var wallResults = GenerateWalls(room, floorPlanInformation);
            result.Add("Walls", JToken.FromObject(wallResults));
            return result;
        }

        /// <summary>
        /// Implementations build one wall's JSON object and are called once for each wall of every
        /// room.
        /// </summary>
        protected abstract JObject GenerateWall(Wall wall, FloorplanInformation floorPlanInformation);

        protected void AddCommonWallData(JObject result, Wall wall, FloorplanInformation floorPlanInformation)
        {
            // Cases are tested from the top, so a wall matching Door never reaches the Window or
            // StairOpening checks. JObject.Add throws on a duplicate key, so result must not
            // already hold WallType, Orientation or the opening keys. With a null
            // floorPlanInformation, orientation falls back to the enum's default and the type to a
            // fixed value; a door exports DoorType Door_Single, for example.
            switch (wall)
            {
                case Door door:
                    DoorOrientation doorOrientation = floorPlanInformation?.GetDoorOrientation(door) ?? default;
                    FloorPlanFeatureType doorType = floorPlanInformation?.GetWallType(door) ?? FloorPlanFeatureType.Door_Single;
                    result.Add("WallType", "Door");
                    result.Add("DoorType", doorType.ToString());
                    result.Add("Orientation", doorOrientation.ToString());
                    result.Add("OpeningStart", VectorToFlatString(door.OpeningStartPoint));
                    result.Add("OpeningEnd", VectorToFlatString(door.OpeningEndPoint));
                    break;

                case Window window:
                    WindowOrientation windowOrientation = floorPlanInformation?.GetWindowOrientation(window) ?? default;
                    FloorPlanFeatureType windowType = floorPlanInformation?.GetWallType(window) ?? FloorPlanFeatureType.Window_DoubleOpening;
                    result.Add("WallType", "Window");
                    result.Add("WindowType", windowType.ToString());
                    result.Add("Orientation", windowOrientation.ToString());
                    result.Add("OpeningStart", VectorToFlatString(window.OpeningStartPoint));
                    result.Add("OpeningEnd", VectorToFlatString(window.OpeningEndPoint));
                    break;

                case StairOpening stair:
                    StairsOrientation stairOrientation = floorPlanInformation?.GetStairOrientation(stair) ?? default;
                    FloorPlanFeatureType stairType = floorPlanInformation?.GetWallType(stair) ?? FloorPlanFeatureType.Stairs_Default;
                    result.Add("WallType", "Stairs");
                    result.Add("StairsType", stairType.ToString());
                    result.Add("Orientation", stairOrientation.ToString());
                    result.Add("OpeningStart", VectorToFlatString(stair.OpeningStartPoint));
                    result.Add("OpeningEnd", VectorToFlatString(stair.OpeningEndPoint));
                    break;

                // Plain walls get only WallType, with no orientation or opening points.
                default: // plain wall
                    result.Add("WallType", "Wall");
                    break;
            }
        }

        /// <summary>
        /// Joins each point's flat string with a bare comma inside brackets: (1, 2) and (3.5, 4)
        /// give "[[1, 2],[3.5, 4]]", and an empty outline gives "[]".
        /// </summary>
        protected static string OutlineToFlatString(List<Vector2> outline)
        {
            return $"[{string.Join(",", outline.Select(VectorToFlatString))}]";
        }

        protected static string VectorToFlatString(Vector2 vector)
        {
            // Floats are formatted with the invariant culture, so the decimal mark is always '.':
            // (1.5, 2) gives "[1.5, 2]".
            return $"[{vector.X.ToString(CultureInfo.InvariantCulture)}, {vector.Y.ToString(CultureInfo.InvariantCulture)}]";
        }
    }
}
