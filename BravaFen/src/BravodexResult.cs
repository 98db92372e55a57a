using BravaFen.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace BravaFen
{
    /// <summary>
    /// A measurement: the internal points the engine measured, the points and paths built from
    /// them, the tools applied on top and the sub-layers.
    /// </summary>
    public class BravodexResult
    {
        public enum PointSplitJoinPathsEnum
        {
            Error,
            None,
            Split,
            Join,
            JoinDiff
        }

        public enum AddPathResult
        {
            Success,
            Fail,
            FailNoWalls
        }

        internal readonly object Lock_Pose = new object();

        internal List<BravodexInternalPoint> InternalPoints = new List<BravodexInternalPoint>();
        internal DeviceModel DevModel = DeviceModel.CreateBravodexONE();
        internal List<BravodexTool> Tools = new List<BravodexTool>();
        internal PlanarProjector Projector;
        internal double[] StartQuat = new double[] { 1, 0, 0, 0 };
        internal List<double[]> GravityVectors = new List<double[]>();
        internal List<int> AutoIgnoredPointIds = new List<int>();
        internal List<BravodexPath> PathsBeforeWalls;
        internal BravodexPoint StartPointBeforeWalls;
        internal BravodexPoint FinishPointBeforeWalls;
        internal List<BravodexResult> SubLayers;
        internal BravodexResult ParentLayer;
        internal string ToolCommandsJson = string.Empty;
        internal bool NeedsOrientationAlignment;
        internal bool HasLoadedCompleteTool;
        internal double Latitude;
        internal double Altitude;

        public DateTime UtcTime { get; set; } = DateTime.UtcNow;
        public BravodexModes Mode { get; set; } = BravodexModes.NotSet;
        public double TotalTime { get; set; }
        public bool FlagFlightPoints { get; set; }
        public bool FlagGimbal { get; set; }
        public bool FlagAutoIgnore { get; set; }
        public bool UseBodyFrame { get; set; }
        public bool UseOrtho3DProjection { get; set; }
        public bool EdgeCorrectionMode { get; set; }
        public int ArcPathFittingTimeoutMS { get; set; } = 2000;
        public int GroundGridSize { get; set; } = 11;
        public double DrawingScale { get; set; } = 1.0;
        public BravodexGroundPlane GroundPlane { get; set; }

        public List<BravodexPoint> Points { get; set; } = new List<BravodexPoint>();
        public List<BravodexPath> Paths { get; set; } = new List<BravodexPath>();
        public List<BravodexPoint> TargetPoints { get; } = new List<BravodexPoint>();
        public List<BravodexWarning> Warnings { get; internal set; } = new List<BravodexWarning>();
        public BravodexPoint StartPoint { get; set; }
        public BravodexPoint FinishPoint { get; set; }
        public BravodexPoint DatumPoint { get; set; }
        public BravodexPoint CentrePoint { get; internal set; }
        public BravodexPath LastLegPath { get; internal set; }
        public List<BravodexResult> Results => SubLayers;

        internal List<BravodexPath> PathsFollowedOrder;
        internal BravodexPoint alternateEndPointToJoinTo;
        internal BravodexWallExtrapolationTool.WallModeEnum CompleteionMethod = BravodexWallExtrapolationTool.WallModeEnum.Interpolated;
        internal bool PointsMerged;
        internal bool CornerDirectionsMerged;
        internal bool FlightCompleted;
        internal bool SmartCorrectionHasMovedEdge;
        internal bool AlgorithmHasCompleted;
        internal bool IsFlat;

        public BravodexResult()
        {
            Projector = new PlanarProjector(this);
        }

        public ProjectionModeEnum ProjectionMode
        {
            get => Projector.ProjectionMode;
            set => Projector.ProjectionMode = value;
        }

        public double DistanceToDate => Paths.Select(p => p.GetPathLength(true)).Where(l => !double.IsNaN(l)).Sum();

        public double ErrorPercentage
        {
            get
            {
                var finish = alternateEndPointToJoinTo ?? FinishPoint;
                double distance = DistanceToDate;
                if (StartPoint == null || finish == null || distance <= 0)
                {
                    return 0;
                }
                return QuaternionMath.Norm(QuaternionMath.SubtractVectors(finish.XYZ, StartPoint.XYZ)) / distance * 100.0;
            }
        }

        public double DistanceClosed => ErrorVector == null ? 0 : QuaternionMath.Norm(ErrorVector);

        public double[] ErrorVector => StartPoint == null || FinishPoint == null ? null : QuaternionMath.SubtractVectors(FinishPoint.XYZ, StartPoint.XYZ);

        public bool IsClosedShape => StartPoint != null && FinishPoint != null && StartPoint.ID != FinishPoint.ID
            && (HasToolOfType(typeof(BravodexCompleteTool)) || QuaternionMath.Norm(QuaternionMath.SubtractVectors(StartPoint.XYZ, FinishPoint.XYZ)) < 0.000001);

        public bool HasArea => IsClosedShape && Points.Count(p => p.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default) >= 3;

        public bool IsPerimeterResult => HasArea;

        public bool CanCompleteOrUndo => HasToolOfType(typeof(BravodexCompleteTool)) || (StartPoint != null && FinishPoint != null && StartPoint.ID != FinishPoint.ID);

        public List<BravodexLengthAndZ> Lengths => Paths.SelectMany(p => p.GetLengthsAndZ(true, true)).ToList();

        public BravodexPoint GetFirstPoint() => StartPoint ?? Points.FirstOrDefault();

        public double FirstZ => GetFirstPoint()?.XYZ[2] ?? 0;

        public bool HasSubLayers() => SubLayers != null && SubLayers.Count > 0;

        public bool IsSubLayer() => ParentLayer != null;

        public List<BravodexResult> GetSubLayers() => SubLayers ?? new List<BravodexResult>();

        public void AddSubLayer(BravodexResult layer)
        {
            (SubLayers ??= new List<BravodexResult>()).Add(layer);
            layer.ParentLayer = this;
        }

        public void RemoveSubLayer(BravodexResult layer)
        {
            if (SubLayers != null && SubLayers.Remove(layer))
            {
                layer.ParentLayer = null;
            }
        }

        public string Export(string passphrase) => this.ToEncryptedJson(passphrase);

        public static BravodexResult Import(string data, string passphrase, BravodexModes mode = BravodexModes.Points3D) => BravodexCodec.FromEncryptedJson(data, passphrase, mode);

        public void AddTool(BravodexTool tool)
        {
            Tools.Add(tool);
            CalculatePoints();
        }

        public void RemoveToolsOfType(Type type)
        {
            Tools.RemoveAll(t => t.GetType() == type);
            CalculatePoints();
        }

        public void RemoveToolWithID(int toolId)
        {
            Tools.RemoveAll(t => t.InstanceId == toolId);
            CalculatePoints();
        }

        public void ResetToolsAndIgnore()
        {
            Tools.Clear();
            foreach (var point in InternalPoints)
            {
                point.IsIgnored = false;
            }
            ResetAutoIgnore();
        }

        public void ToggleIgnorePoint(BravodexPoint point)
        {
            var internalPoint = InternalPoints.Find(p => p.ID == point.ID);
            if (internalPoint == null) return;
            internalPoint.IsIgnored = !internalPoint.IsIgnored;
            CalculatePoints();
        }

        public void ResetStartFinishDatumPoints()
        {
            StartPoint = null;
            FinishPoint = null;
            DatumPoint = Points.Where(p => p.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default).Skip(1).FirstOrDefault();
        }

        public void SetStartPoint(BravodexPoint point) => StartPoint = point;

        public void AutoSelectStartPoint()
        {
            StartPoint = Relink(StartPoint) ?? Paths.FirstOrDefault()?.FirstPoint ?? Points.FirstOrDefault();
        }

        public double GetSquareUpAngle() => Tools.OfType<BravodexSquareUpTool>().FirstOrDefault()?.Range ?? 0;

        public void UpdateSquareUpToAngle(double angle)
        {
            foreach (var tool in Tools.OfType<BravodexSquareUpTool>())
            {
                tool.SetRange(angle);
            }
            CalculatePoints();
        }

        public void AddTargetPoints(List<BravodexPoint> points)
        {
            lock (TargetPoints)
            {
                TargetPoints.Clear();
                TargetPoints.AddRange(points);
            }
        }

        public bool CanSetUserTag(BravodexPoint point) => Points.Any(p => p.ID == point.ID && p.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);

        public void SetUserTag(BravodexPoint point, string tag)
        {
            point.UserTag = tag;
            var measured = InternalPoints.Find(p => p.ID == point.ID);
            if (measured != null)
            {
                measured.UserTag = tag;
            }
        }

        public void SetUserTag(BravodexPath path, string tag) => path.UserTag = tag;

        public bool IsPointAPathStartFinishPoint(BravodexPoint point) => Paths.Any(p => p.FirstPoint?.ID == point.ID || p.LastPoint?.ID == point.ID);

        public PointSplitJoinPathsEnum CanPointSplitJoinPaths(BravodexPoint point)
        {
            int ending = Paths.FindIndex(p => p.LastPoint?.ID == point.ID);
            if (ending >= 0 && ending + 1 < Paths.Count && Paths[ending + 1].FirstPoint?.ID == point.ID)
            {
                return Paths[ending].EffectiveType == Paths[ending + 1].EffectiveType ? PointSplitJoinPathsEnum.Join : PointSplitJoinPathsEnum.JoinDiff;
            }
            return PathInside(point) != null ? PointSplitJoinPathsEnum.Split : PointSplitJoinPathsEnum.None;
        }

        public bool SplitPathAtPoint(BravodexPoint point)
        {
            var path = PathInside(point);
            if (path == null)
            {
                return false;
            }
            lock (Lock_Pose)
            {
                var at = Points.Find(p => p.ID == point.ID);
                int index = Paths.IndexOf(path);
                Paths[index] = new BravodexPath(this, path.EffectiveType, path.FirstPoint, at);
                Paths.Insert(index + 1, new BravodexPath(this, path.EffectiveType, at, path.LastPoint));
            }
            return true;
        }

        public bool JoinPathsAtPoint(BravodexPoint point)
        {
            int ending = Paths.FindIndex(p => p.LastPoint?.ID == point.ID);
            return ending >= 0 && JoinPathsAtPointWithPathType(point, Paths[ending].EffectiveType);
        }

        public bool JoinPathsAtPointWithPathType(BravodexPoint point, BravodexPath.BravodexPathType pathType)
        {
            int ending = Paths.FindIndex(p => p.LastPoint?.ID == point.ID);
            if (ending < 0 || ending + 1 >= Paths.Count || Paths[ending + 1].FirstPoint?.ID != point.ID)
            {
                return false;
            }
            lock (Lock_Pose)
            {
                var joined = new BravodexPath(this, pathType, Paths[ending].FirstPoint, Paths[ending + 1].LastPoint);
                Paths.RemoveAt(ending + 1);
                Paths[ending] = joined;
            }
            return true;
        }

        public AddPathResult ChangePathType(BravodexPath path, BravodexPath.BravodexPathType pathType)
        {
            int index = Paths.IndexOf(path);
            if (index < 0 || path.NumberOfPoints < 2)
            {
                return AddPathResult.Fail;
            }
            BravodexPath changed;
            lock (Lock_Pose)
            {
                changed = new BravodexPath(this, pathType, path.FirstPoint, path.LastPoint);
            }
            if (changed.PathType != pathType)
            {
                return pathType == BravodexPath.BravodexPathType.Wall ? AddPathResult.FailNoWalls : AddPathResult.Fail;
            }
            Paths[index] = changed;
            return AddPathResult.Success;
        }

        public void ResetPaths(BravodexPath.BravodexPathType pathType, bool recalculate = false)
        {
            lock (Lock_Pose)
            {
                PathsBeforeWalls = null;
                Paths = Points.Count > 0 ? new List<BravodexPath> { new BravodexPath(this, pathType, Points.First(), Points.Last()) } : new List<BravodexPath>();
            }
            if (recalculate)
            {
                CalculatePoints(false);
            }
        }

        public BravodexSpecificResult GetBravodexSpecificResult(BravodexSpecificResultTypesEnum resultType)
        {
            switch (resultType)
            {
                case BravodexSpecificResultTypesEnum.PolygonArea: return new BravodexPolygonAreaResult(this);
                case BravodexSpecificResultTypesEnum.RectangleArea: return new BravodexRectangleAreaResult(this);
                case BravodexSpecificResultTypesEnum.RectangleAreaAuto: return new BravodexRectangleAreaAutoResult(this);
                case BravodexSpecificResultTypesEnum.Gradient: return new BravodexGradientResult(this);
                case BravodexSpecificResultTypesEnum.Circle: return new BravodexCircleResult(this);
                case BravodexSpecificResultTypesEnum.Angular: return new BravodexAngularResult(this);
                case BravodexSpecificResultTypesEnum.Perpendicular: return new BravodexPerpendicularResult(this);
                case BravodexSpecificResultTypesEnum.P2P: return new BravodexP2PResult(this);
                case BravodexSpecificResultTypesEnum.E2E: return new BravodexE2EResult(this);
                case BravodexSpecificResultTypesEnum.Space: return new BravodexSpaceCheckResult(this);
                case BravodexSpecificResultTypesEnum.Height: return new BravodexHeightDiffResult(this);
                case BravodexSpecificResultTypesEnum.Piperun: return new BravodexPiperunResult(this);
                case BravodexSpecificResultTypesEnum.Levels: return new BravodexLevelsResult(this);
                case BravodexSpecificResultTypesEnum.PitchRoll: return new BravodexPitchRollResult(this);
                default: return null;
            }
        }

        public BravodexOrientation GetBravodexOrientation(BravodexPoint from, BravodexPoint to, BravodexOrientationView view) => GetBravodexOrientation(this, from, this, to, view);

        public BravodexOrientation GetBravodexOrientation(BravodexResult fromResult, BravodexPoint from, BravodexResult toResult, BravodexPoint to, BravodexOrientationView view)
        {
            switch (view)
            {
                case BravodexOrientationView.SideView: return BravodexOrientation.CreateGradientOrientation(fromResult, from, toResult, to, true);
                case BravodexOrientationView.GradientView: return BravodexOrientation.CreateGradientOrientation(fromResult, from, toResult, to, false);
                case BravodexOrientationView.AngleBetweenLines: return BravodexOrientation.CreateAngularOrientation(fromResult, from, to);
                case BravodexOrientationView.AngleBetweenSurfaces: return BravodexOrientation.CreateAngularOrientationAlt(fromResult, from, to);
                default: return BravodexOrientation.CreateFromPointPair(fromResult, from, toResult, to);
            }
        }

        public void GetBestFitPlane(ref Vector3? centroid, ref Vector3? normal)
        {
            if (PlanarProjector.TryFitPlane(out double[] centre, out double[] n, Points))
            {
                n = QuaternionMath.Normalize(n);
                centroid = new Vector3((float)centre[0], (float)centre[1], (float)centre[2]);
                normal = new Vector3((float)n[0], (float)n[1], (float)n[2]);
            }
        }

        public bool HasToolOfType(Type type) => Tools.Any(t => t.GetType() == type);

        public void AddTargetPoint(BravodexPoint point)
        {
            lock (TargetPoints)
            {
                TargetPoints.Add(point);
            }
        }

        internal void SetOrbitAndElevation(double orbit, double elevation) => Projector.SetAngles(orbit, elevation);

        internal void ClearGroundPlane() => GroundPlane = null;

        public void ResetAutoIgnore()
        {
            foreach (var point in InternalPoints)
            {
                point.IsAutoIgnored = false;
            }
            AutoIgnoredPointIds.Clear();
            FlagAutoIgnore = false;
        }

        public void CalculatePoints(bool keepTools = false)
        {
            lock (Lock_Pose)
            {
                if (PathsBeforeWalls != null)
                {
                    Paths = PathsBeforeWalls;
                    PathsBeforeWalls = null;
                }
                Paths.RemoveAll(p => p.PathType == BravodexPath.BravodexPathType.LastLeg || p.NumberOfPoints == 0);
                alternateEndPointToJoinTo = null;
                LastLegPath = null;
                PathsFollowedOrder = null;
                FlightCompleted = false;
                PointsMerged = false;
                CornerDirectionsMerged = false;
                if (FlagAutoIgnore)
                {
                    AutoIgnore();
                }
                Points = InternalPoints.Select(p => new BravodexPoint(p)).ToList();
                foreach (var point in Points.Where(p => AutoIgnoredPointIds.Contains(p.ID)))
                {
                    point.BravodexPointType = BravodexPoint.BravodexPointTypeEnum.IgnorePoint;
                }
                Warnings = InternalPoints.SelectMany(p => p.Warnings).ToList();
                Paths = Paths.Select(Rebuild).ToList();
                if (Paths.Count == 0 && Points.Count > 1)
                {
                    Paths.Add(new BravodexPath(this, BravodexPath.BravodexPathType.Dot2Dot, Points.First(), Points.Last()));
                }
                StartPoint = Relink(StartPoint) ?? Paths.FirstOrDefault()?.FirstPoint ?? Points.FirstOrDefault();
                FinishPoint = Paths.LastOrDefault()?.LastPoint ?? Points.LastOrDefault();
                DatumPoint = Relink(DatumPoint);
                CentrePoint = Paths.FirstOrDefault(p => p.ArcResult != null && (p.PathType == BravodexPath.BravodexPathType.Arc || p.PathType == BravodexPath.BravodexPathType.Circle))?.ArcResult.CentrePoint;
                foreach (var tool in Tools.OrderBy(t => t.Limit()).ToList())
                {
                    try
                    {
                        tool.ConfigureForCalculateInUse(this);
                        tool.Calculate(this);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            if (Points.Count > 0)
            {
                Projector.Reproject(Points);
            }
        }

        private BravodexPath PathInside(BravodexPoint point) => Paths.Find(p => p.NumberOfPoints > 2 && p.FirstPoint.ID != point.ID && p.LastPoint.ID != point.ID && p.m_Points.Any(x => x.ID == point.ID));

        private BravodexPath Rebuild(BravodexPath path)
        {
            var rebuilt = path.EffectiveType == BravodexPath.BravodexPathType.Wall && path.wallExtrapolations == null
                ? new BravodexPath(this, BravodexPath.BravodexPathType.Wall, Relink(path.FirstPoint), Relink(path.LastPoint))
                : new BravodexPath(this, path);
            rebuilt.UserTag = path.UserTag;
            return rebuilt;
        }

        private BravodexPoint Relink(BravodexPoint point) => point == null ? null : Points.Find(p => p.ID == point.ID);

        private void AutoIgnore()
        {
            for (int i = 1; i < InternalPoints.Count - 1; i++)
            {
                var point = InternalPoints[i];
                if (!point.IsFlightPoint && point.Warnings.Any(w => w.Level == BravodexWarning.WarningLevel.Error) && !AutoIgnoredPointIds.Contains(point.ID))
                {
                    point.IsAutoIgnored = true;
                    AutoIgnoredPointIds.Add(point.ID);
                }
            }
        }
    }
}
