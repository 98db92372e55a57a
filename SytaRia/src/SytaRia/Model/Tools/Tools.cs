/*
 * Factory methods that return a new tool instance as ITool on each call.
 */
using SytaRia.Model.Tools.Alignment;
using SytaRia.Model.Tools.Wallpath;

namespace SytaRia.Model.Tools
{
    public static class Tools
    {
        /// <summary>
        /// The defaults give a tolerance of 5 and 45-degree snap windows, and the constructor
        /// builds SnapTargets from both.
        /// </summary>
        public static ITool GetSquareUp(float tolerance = 5,
            SnapWindowConfiguration snapWindowConfiguration = SnapWindowConfiguration.FortyFiveDegrees) =>
            new SquareUpTool(tolerance, snapWindowConfiguration);

        public static ITool GetSnapXY() => new SnapXyTool();

        public static ITool GetOriginAlignment() => new OriginAlignmentTool();

        public static ITool GetRoomAlignment() => new RoomAlignmentTool();

        public static ITool GetGesturesTool() => new GesturesTool();

        public static ITool GetWallpathIntersectsTool() => new WallpathIntersectsTool();

        public static ITool GetWallpathCompleteTool() => new WallpathCompleteTool();
        
    }
}
