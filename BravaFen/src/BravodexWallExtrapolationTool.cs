using BravaFen.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Turns the measured paths into wall paths: runs of points held against one wall become a
    /// straight wall, and neighbouring walls meet at extrapolated corners.
    /// </summary>
    public class BravodexWallExtrapolationTool : BravodexTool
    {
        public enum WallModeEnum
        {
            Interpolated,
            FullySegmented
        }

        internal static double WallDistanceThreshold = 0.15;

        private const int ToolOrder = 500;

        internal WallModeEnum WallMode;

        public BravodexWallExtrapolationTool(WallModeEnum wallMode = WallModeEnum.Interpolated)
        {
            WallMode = wallMode;
        }

        internal override int Limit()
        {
            return ToolOrder;
        }

        internal override bool ModifiesPoints()
        {
            return true;
        }

        internal override string Describe()
        {
            return "6," + ((int)WallMode).ToString();
        }

        internal static BravodexWallExtrapolationTool BravodexWallExtrapolationToolFromString(string[] args)
        {
            var mode = WallModeEnum.Interpolated;
            if (args.Length == 2 && int.TryParse(args[1], out int value))
            {
                mode = (WallModeEnum)value;
            }
            return new BravodexWallExtrapolationTool(mode);
        }

        public override void Calculate(BravodexResult result)
        {
            if (result.FlightCompleted || result.Paths.Count == 0)
            {
                return;
            }
            result.PathsBeforeWalls = result.Paths;
            result.StartPointBeforeWalls = result.StartPoint;
            result.FinishPointBeforeWalls = result.FinishPoint;
            result.CompleteionMethod = WallMode;
            var walls = new List<BravodexPath>();
            foreach (var path in result.PathsBeforeWalls)
            {
                walls.Add(path.PathType == BravodexPath.BravodexPathType.Null || path.PathType == BravodexPath.BravodexPathType.LastLeg
                    ? path
                    : new BravodexPath(result, BravodexPath.BravodexPathType.Wall, path.FirstPoint, path.LastPoint));
            }
            result.Paths = walls;
            var firstWall = walls.Find(p => p.PathType == BravodexPath.BravodexPathType.Wall);
            var lastWall = walls.FindLast(p => p.PathType == BravodexPath.BravodexPathType.Wall);
            if (firstWall != null && firstWall.WallPoints.Count > 0 && firstWall.FirstPoint == result.StartPoint)
            {
                result.StartPoint = firstWall.WallPoints.First();
            }
            if (lastWall != null && lastWall.WallPoints.Count > 0 && lastWall.LastPoint == result.FinishPoint)
            {
                result.FinishPoint = lastWall.WallPoints.Last();
            }
        }

        public class WallExtrapolationPoint
        {
            internal int ID;
            internal bool isFirst;
            internal bool isFlipBack;
            internal List<BravodexPoint> correctedPoints = new List<BravodexPoint>();
            internal List<BravodexWarning> correctedWarnings = new List<BravodexWarning>();
            internal double[] correctedNormal = new double[3];
            internal double[] correctedPoint0;
            internal double[] correctedPoint1;
            private double[] anchor = new double[3];

            internal void AddPoint(BravodexPoint point)
            {
                correctedPoints.Add(point);
                double nx = 0, ny = 0;
                anchor = new double[3];
                foreach (var p in correctedPoints)
                {
                    nx += p.Normal[0];
                    ny += p.Normal[1];
                    anchor[0] += p.XYZ[0] / correctedPoints.Count;
                    anchor[1] += p.XYZ[1] / correctedPoints.Count;
                }
                correctedNormal = QuaternionMath.Normalize(new double[] { -ny, nx, 0 });
                var span = QuaternionMath.SubtractVectors(correctedPoints.Last().XYZ, correctedPoints[0].XYZ);
                if (correctedNormal[0] * span[0] + correctedNormal[1] * span[1] < 0)
                {
                    correctedNormal = QuaternionMath.ScaleVector(correctedNormal, -1.0);
                }
            }

            internal bool IsMatchToTest(BravodexPoint point, double runningLength, double distanceThreshold, double lengthLimit)
            {
                var facing = new double[] { correctedNormal[1], -correctedNormal[0], 0 };
                if (Math.Abs(QuaternionMath.VectorAngle(facing.ToPlanarXY(), point.Normal.ToPlanarXY(), true)) > 45 && Math.Abs(QuaternionMath.VectorAngle(QuaternionMath.ScaleVector(facing, -1.0), point.Normal.ToPlanarXY(), true)) > 45)
                {
                    return false;
                }
                double dx = point.XYZ[0] - anchor[0], dy = point.XYZ[1] - anchor[1];
                double distance = Math.Abs(dx * correctedNormal[1] - dy * correctedNormal[0]);
                return distance <= distanceThreshold && runningLength <= lengthLimit;
            }

            internal static double AngleBetween(WallExtrapolationPoint a, WallExtrapolationPoint b)
            {
                double cross = a.correctedNormal[0] * b.correctedNormal[1] - a.correctedNormal[1] * b.correctedNormal[0];
                double dot = a.correctedNormal[0] * b.correctedNormal[0] + a.correctedNormal[1] * b.correctedNormal[1];
                return Math.Atan2(cross, dot) * 180.0 / Math.PI;
            }

            internal static WallExtrapolationPoint Concatenate(WallExtrapolationPoint a, WallExtrapolationPoint b)
            {
                var join = new WallExtrapolationPoint();
                var from = a.correctedPoints.Last();
                var to = b.correctedPoints.First();
                join.correctedPoints.Add(from);
                join.correctedPoints.Add(to);
                join.anchor = from.XYZ.ToPlanarXY();
                join.correctedNormal = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(to.XYZ, from.XYZ).ToPlanarXY());
                return join;
            }

            internal void ExtendEndPoints(WallExtrapolationPoint previous, WallExtrapolationPoint next)
            {
                correctedPoint0 = Geometry.IntersectRayLine(anchor, correctedNormal, previous.anchor, previous.correctedNormal) ?? correctedPoints.First().XYZ.ToPlanarXY();
                correctedPoint1 = Geometry.IntersectRayLine(anchor, correctedNormal, next.anchor, next.correctedNormal) ?? correctedPoints.Last().XYZ.ToPlanarXY();
            }
        }
    }
}
