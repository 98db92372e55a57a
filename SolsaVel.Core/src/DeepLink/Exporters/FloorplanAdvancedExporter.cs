/*
 * Refines the FloorplanExporter base JSON. A wall for which IsJustAWall holds is written as its
 * flattened outline; any other wall is written as start and end points. Each room gets the base
 * room object plus its flattened outline. Shared wall fields come from AddCommonWallData.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Models.FileService;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Exporters
{
    public class FloorplanAdvancedExporter : FloorplanExporter
    {
        #region Protected -
        #region Functions -
        protected override JObject GenerateWall(Wall wall, FloorplanInformation floorPlanInformation)
        {
            JObject newWall = new JObject();

            if (wall.IsJustAWall())
            {
                newWall.Add("Outline", OutlineToFlatString(wall.Outline));
            }
            else
            {
                // StartPoint is nullable, and GetValueOrDefault writes the default vector when it
                // is missing.
                newWall.Add("Start", VectorToFlatString(wall.StartPoint.GetValueOrDefault()));
                newWall.Add("End", VectorToFlatString(wall.EndPoint));
            }

            AddCommonWallData(newWall, wall, floorPlanInformation);

            return newWall;
        }

        protected override JObject GenerateRoom(Room room, FloorplanInformation floorPlanInformation)
        {
            var jRoom = base.GenerateRoom(room, floorPlanInformation);
            // Adds Outline on top of whatever keys the base room object already holds. JObject.Add
            // throws if the base has already added an Outline key.
            jRoom.Add("Outline", JToken.FromObject(OutlineToFlatString(room.Outline)));

            return jRoom;
        }
        #endregion
        #endregion
    }
}
