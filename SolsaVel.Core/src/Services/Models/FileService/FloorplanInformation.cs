using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.SkiaLib.Floorplan;
using SytaRia.Model.Outputs.Walls;

namespace SolsaVel.Core.Services.Models.FileService
{
    /// <summary>
    /// The user's floor plan choices saved with a measurement. Doors, windows and stairs are keyed
    /// by their start point, since wall ids change each time the plan is built.
    /// </summary>
    public class FloorplanInformation
    {
        public List<(Vector2 Point, DoorOrientation Orientation)> DoorOrientations { get; set; } = new();
        public List<(Vector2 Point, WindowOrientation Orientation)> WindowOrientations { get; set; } = new();
        public List<(Vector2 Point, StairsOrientation Orientation)> StairOrientations { get; set; } = new();
        public List<(Vector2 Point, FloorPlanFeatureType Type)> WallTypes { get; set; } = new();
        public Dictionary<int, string> RoomColours { get; set; } = new();
        public List<IRoomLabelController.LabelInformation> LabelInformation { get; set; } = new();

        public DoorOrientation? GetDoorOrientation(Wall wall) => Find(DoorOrientations, wall);
        public WindowOrientation? GetWindowOrientation(Wall wall) => Find(WindowOrientations, wall);
        public StairsOrientation? GetStairOrientation(Wall wall) => Find(StairOrientations, wall);
        public FloorPlanFeatureType? GetWallType(Wall wall) => Find(WallTypes, wall);

        private static T? Find<T>(List<(Vector2, T)> saved, Wall wall) where T : struct
        {
            var point = wall?.StartXy ?? Vector2.Zero;
            var match = saved?.Where(x => Vector2.DistanceSquared(x.Item1, point) < 1e-6f).ToList();
            return match?.Count > 0 ? match[0].Item2 : null;
        }
    }
}
