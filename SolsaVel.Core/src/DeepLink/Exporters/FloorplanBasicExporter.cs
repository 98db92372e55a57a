/*
 * Writes every wall as start and end points, adding Thickness only when IsJustAWall holds, then
 * the shared fields from AddCommonWallData. Rooms use the FloorplanExporter base unchanged.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Models.FileService;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Exporters
{
    public class FloorplanBasicExporter : FloorplanExporter
    {
        #region Protected -
        #region Functions -
        protected override JObject GenerateWall(Wall wall, FloorplanInformation floorPlanInformation)
        {
            JObject newWall = new JObject();

            // A missing StartPoint is written as the default vector.
            newWall.Add("Start", VectorToFlatString(wall.StartPoint.GetValueOrDefault()));
            newWall.Add("End", VectorToFlatString(wall.EndPoint));

            if (wall.IsJustAWall())
                newWall.Add("Thickness", wall.Thickness);

            AddCommonWallData(newWall, wall, floorPlanInformation);

            return newWall;
        }
        #endregion
        #endregion
    }
}
