/*
 * Manages one segment of a measured route over the shared point list held by a BravodexResult.
 * Each path takes a run of that list, chosen by its first and last point, and reads it by its
 * type: straight, dot-to-dot, traced, arc or circle fit, or wall. Construction goes through Init,
 * which resolves the range and builds the filtered pause list. It then derives extra geometry: arc
 * and centre points from a timed fitting task, riser flags for traces, or corrected wall corner
 * points merged back into Result.Points by timestamp. PathType is the type in force and can drop
 * to Dot2Dot, while EffectiveType keeps the requested type for serialisation and for later
 * rebuilds through AddPoint, PrependPoint and TrimAfterLastPause. The length, rise-and-run and
 * segment queries switch on PathType, and the static helpers flatten a list of paths into segments
 * or into an ordered point sequence without repeated joints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BravaFen.Utils;
using Newtonsoft.Json.Linq;

namespace BravaFen
{
    /// <summary>
    /// Holds references to point objects taken from Result.Points rather than copies, so a type
    /// change made here (an endpoint promoted from IgnorePoint, or slope-failing wall points
    /// demoted to IgnorePoint) is seen by the result and by every other path sharing those points.
    /// </summary>
    public class BravodexPath
    {
        #region enums
        /// <summary>
        /// Null and PointsPath yield no per-leg lengths and a NaN path length unless asked
        /// otherwise, and FromJson does not restore LastLeg.
        /// </summary>
        public enum BravodexPathType
        {
            Null,
            Dot2Dot,
            StraightLine,
            Trace,
            SmoothTrace,
            Arc,
            Wall,
            Circle,
            LastLeg,
            PointsPath,
        }
        #endregion enums

        #region backing fields
        /// <summary>
        /// The type currently used for measuring and building; it can fall to Dot2Dot when an arc
        /// has too few points or its fit times out, when a wall yields no segments, or when tracing
        /// is disallowed.
        /// </summary>
        private BravodexPathType pathType = BravodexPathType.Dot2Dot;
        /// <summary>
        /// The requested type, which survives those downgrades; ToJson writes it, AddPoint uses it
        /// to restore an arc once it has three points, and wall rebuilds test it.
        /// </summary>
        private BravodexPathType correctPathType = BravodexPathType.Dot2Dot;

        /// <summary>
        /// The run of Result.Points from the first to the last endpoint, in Result order; for
        /// PointsPath and LastLeg it is a filtered subset instead of the full run.
        /// </summary>
        public List<BravodexPoint> m_Points = new List<BravodexPoint>();

        public BravodexPathType PathType
        {
          get => pathType;
          internal set => pathType = value;
        }
        internal BravodexPathType EffectiveType
        {
            get => correctPathType;
            set => correctPathType = value;
        }

        internal bool isDirty;
        private BravodexResult result;
        internal BravodexResult Result
        {
            get => result;
            set => result = value;
        }

        /// <summary>
        /// Wall segments built by BuildWallPoints, including flip-back entries inserted between
        /// segments that turn back on themselves; the copy constructor matches them to another
        /// path's list by index.
        /// </summary>
        internal List<BravodexWallExtrapolationTool.WallExtrapolationPoint> wallExtrapolations;

        /// <summary>
        /// The points of m_Points that count as pauses: Default points, plus IgnorePoint points for
        /// traces; fewer than three blocks arc fitting, and TrimAfterLastPause cuts the path back
        /// to one of them.
        /// </summary>
        public List<BravodexPoint> m_PointsPause;
        /// <summary>
        /// Assigned by the fitting task in BuildArc; its ArcPoints and CentrePoint are also
        /// inserted into Result.Points and are removed again by RemoveArcPoints before each refit.
        /// </summary>
        public BravodexCircleFixedPointsResult ArcResult;

        /// <summary>
        /// One start point plus one end point per non-flip-back wall segment, in timestamp order;
        /// the same objects are inserted into Result.Points and are removed and recreated on every
        /// wall rebuild.
        /// </summary>
        public List<BravodexPoint> WallPoints;

        /// <summary>
        /// Set in Init from the device correction quaternion and passed with referenceQuat to the
        /// slope test and surface projection of wall points.
        /// </summary>
        internal double[] alignedUp;
        internal double[] referenceQuat;

        private string userTag;
        public string UserTag
        {
            get => userTag;
            internal set => userTag = value;
        }
        #endregion backing fields

        #region props
        /// <summary>
        /// FirstPoint and LastPoint return null for an empty path rather than throwing.
        /// </summary>
        public int NumberOfPoints => m_Points.Count;
        public BravodexPoint FirstPoint
        {
            get
            {
                if (NumberOfPoints > 0)
                {
                    return m_Points.First();
                }
                else return null;
            }
        }
        public BravodexPoint LastPoint
        {
            get
            {
                if (NumberOfPoints > 0)
                {
                    return m_Points.Last();
                }
                else return null;
            }

        }
        #endregion props


        #region ctor group
        /// <summary>
        /// Rebuilds a path against Result from another path, such as one returned by FromJson that
        /// carries only endpoint IDs. The endpoints are looked up by ID under the pose lock, the
        /// other path's EffectiveType is rebuilt, and for walls each segment's corrected warnings
        /// are carried over.
        /// </summary>
        internal BravodexPath(BravodexResult Result, BravodexPath p)
        {
            m_Points = new List<BravodexPoint>();
            // EffectiveType rather than PathType is used, so a path saved as Arc but running as
            // Dot2Dot tries the arc fit again.
            BravodexPathType pathType = p.EffectiveType;
            var pathPointID = p.FirstPoint.ID;
            var lastPathPointID = p.LastPoint.ID;
            lock(Result.Lock_Pose)
            {
                // Find returns null for an ID not in the list; Init then widens that end to the
                // first or last element of Result.Points.
                var firstPoint = Result.Points.Find(a => a.ID == pathPointID);
                var lastPoint = Result.Points.Find(a => a.ID == lastPathPointID);
                Init(Result, pathType, firstPoint, lastPoint);
                if (pathType == BravodexPathType.Wall)
                {
                    // Warnings are matched to segments by position, so they are copied only when
                    // the rebuilt wall split into the same number of segments; otherwise the new
                    // path keeps the warnings its own BuildWallPoints gathered.
                    if (p.wallExtrapolations.Count != wallExtrapolations.Count)
                    {
                        return;
                    }
                    for(var wsi =0; wsi< p.wallExtrapolations.Count; wsi++)
                    {
                        foreach (var item in p.wallExtrapolations[wsi].correctedWarnings)
                        {
                            wallExtrapolations[wsi].correctedWarnings.Add(item);
                            // Copied warnings are moved to the new segment's corner ID, and that
                            // corner is flagged as having warnings. Flip-back segments have no
                            // corner of their own.
                            if (wallExtrapolations[wsi].isFlipBack)
                            {
                                continue;
                            }
                            item.PointID = wallExtrapolations[wsi].ID;
                            // WallPoints holds the end point whose ID InsertWallPoints stored in
                            // the segment's ID.
                            var p1 = WallPoints.Find(x => x.ID == wallExtrapolations[wsi].ID);
                            p1.HasWarnings = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Resolves endpoints by ID. The IDs default to 0, and an ID that is missing gives a null
        /// point that Init replaces with the list's start or end. Example: firstID 5 with no point
        /// of ID 99 as lastID gives a path from point 5 to the end of Result.Points.
        /// </summary>
        internal BravodexPath(BravodexResult Result, BravodexPath.BravodexPathType pathType = BravodexPath.BravodexPathType.Dot2Dot, int firstID = 0, int lastID = 0)
        {
            // Init inserts wall and arc points into Result.Points, so the constructors run it
            // under Result.Lock_Pose.
            lock(Result.Lock_Pose)
            {
                var firstPoint = Result.Points.Find(a => a.ID == firstID);
                var lastPoint = Result.Points.Find(a => a.ID == lastID);
                Init(Result, pathType, firstPoint, lastPoint);
            }
        }

        /// <summary>
        /// Stores only the type, the endpoint IDs and the tag; the points in between are derived
        /// again from Result.Points on load. EffectiveType is written so that a Dot2Dot fallback is
        /// not saved in place of the requested type.
        /// </summary>
        internal string ToJson()
        {

            JObject o = new JObject
            {
                ["pathType"] = EffectiveType.ToString(),
                ["firstPointID"] = FirstPoint.ID,
                ["lastPointID"] = LastPoint.ID,
                ["userTag"] = UserTag
            };
            return o.ToString();
        }

        /// <summary>
        /// Parses the type name ignoring case; a name that is not in the enum makes Enum.Parse
        /// throw. LastLeg gives null. The returned path has no Result, and its two points carry
        /// only their IDs, which BravodexPath(Result, p) resolves against a result's points.
        /// </summary>
        internal static BravodexPath FromJson(BravodexResult Result, string str)
        {
            var o = JObject.Parse(str);
            var type = (BravodexPathType)Enum.Parse(typeof(BravodexPathType), o["pathType"].ToString(), true);
            if (type == BravodexPathType.LastLeg )
            {
                return null;
            }
            int firstid = (int)o["firstPointID"];
            int lastid = (int)o["lastPointID"];
            string usertag = string.Empty;
            // The tag is optional in the JSON; when absent, UserTag stays string.Empty.
            if (o.ContainsKey("userTag"))
            {
                usertag = o["userTag"].ToString();
            }
            var p = new BravodexPath
            {
                m_Points = new List<BravodexPoint>() { new BravodexPoint() { ID = firstid }, new BravodexPoint() { ID = lastid } },
                PathType = type,
                EffectiveType = type,
                UserTag = usertag
            };
            return p;
        }

        internal BravodexPath() { }


        /// <summary>
        /// Takes endpoint objects directly; null or unknown endpoints widen to the ends of
        /// Result.Points in Init.
        /// </summary>
        internal BravodexPath(BravodexResult Result, BravodexPath.BravodexPathType pathType = BravodexPath.BravodexPathType.Dot2Dot, BravodexPoint firstPoint = null, BravodexPoint lastPoint = null)
        {
            lock(Result.Lock_Pose)
            {
                Init(Result, pathType, firstPoint, lastPoint);
            }
        }
        /// <summary>
        /// Sets both type fields, resolves the endpoint indices, fills m_Points and m_PointsPause,
        /// downgrades arcs that have too few pause points, and then builds the type-specific
        /// geometry. Order matters: the pause list must exist before the arc check, and m_Points
        /// must be complete before BuildArc or BuildWallPoints merge new points around its first
        /// and last elements.
        /// </summary>
        private void Init(BravodexResult Result, BravodexPath.BravodexPathType pathType = BravodexPath.BravodexPathType.Dot2Dot, BravodexPoint firstPoint = null, BravodexPoint lastPoint = null)
        {
            PathType = pathType;
            EffectiveType = PathType;
            this.Result = Result;
            // The up axis (0,0,1) rotated by the device model's ImuBFCorrectQ.
            alignedUp = QuaternionMath.RotateVector(new double[] { 0, 0, 1 }, Result.DevModel.ImuBFCorrectQ, true);
            referenceQuat = new double[] { 0, 0, 1, 0 };
            if (Result.Points.Count > 0)
            {
                int firstIndex = 0, lastIndex = Result.Points.Count - 1;
                if (firstPoint != null)
                {
                    // A point that IndexOf does not find in Result.Points falls back to index 0,
                    // so the path starts at the beginning of the list.
                    firstIndex = Result.Points.IndexOf(firstPoint);
                    if (firstIndex == -1)
                    {
                        firstIndex = 0;
                    }
                    // An ignored endpoint is promoted to Default so it counts as a vertex in the
                    // pause list, in the length sums and in segments.
                    if (firstPoint.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint)
                    {
                        firstPoint.BravodexPointType = BravodexPoint.BravodexPointTypeEnum.Default;
                    }
                }
                if (lastPoint != null)
                {
                    lastIndex = Result.Points.IndexOf(lastPoint);
                    if (lastIndex == -1)
                    {
                        lastIndex = Result.Points.Count - 1;
                    }
                    if (lastPoint.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint)
                    {
                        lastPoint.BravodexPointType = BravodexPoint.BravodexPointTypeEnum.Default;
                    }
                }

                // Reversed endpoints collapse to one point; for example, firstIndex 7 with
                // lastIndex 4 gives lastIndex 7, so the general branch takes GetRange(7, 1).
                if (lastIndex < firstIndex)
                {
                    lastIndex = firstIndex;
                }
                if (pathType == BravodexPath.BravodexPathType.LastLeg)
                {
                    // LastLeg keeps only the two endpoints, the same point twice when the range
                    // collapsed.
                    m_Points.Add(Result.Points[firstIndex]);
                    m_Points.Add(Result.Points[lastIndex]);
                }
                else if (pathType == BravodexPath.BravodexPathType.PointsPath)
                {
                    // Keeps the endpoints and only the recorded Default points between them.
                    // Example: indices 2 to 6 typed Default, FlightPoint, Default, IgnorePoint,
                    // Default give m_Points [2, 4, 6]; an extrapolated Default at index 4 would be
                    // left out as well.
                    m_Points.Add(Result.Points[firstIndex]);
                    for (var i = firstIndex + 1; i < lastIndex; i++)
                    {
                        if (Result.Points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default && !Result.Points[i].IsExtrapolated)
                        {
                            m_Points.Add(Result.Points[i]);
                        }
                    }
                    m_Points.Add(Result.Points[lastIndex]);
                }
                else
                {
                    // Takes every point in range whatever its type, including wall or arc points
                    // that earlier builds inserted into Result.Points.
                    m_Points.AddRange(Result.Points.GetRange(firstIndex, lastIndex - firstIndex + 1));
                }


                // Traces also treat IgnorePoint points as pauses; every other type keeps only
                // Default points.
                if (pathType == BravodexPathType.SmoothTrace || pathType == BravodexPathType.Trace)
                {
                    m_PointsPause = m_Points.FindAll(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default || a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint);
                }
                else
                {
                    m_PointsPause = m_Points.FindAll(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                }
            }
            // An arc or circle needs at least three pause points. With fewer, both the local type
            // and PathType become Dot2Dot, which also skips BuildArc below. EffectiveType still
            // holds Arc or Circle, so AddPoint can restore it once a third point arrives.
            if (m_PointsPause.Count < 3)
            {
                if (pathType == BravodexPath.BravodexPathType.Arc || pathType == BravodexPath.BravodexPathType.Circle)
                {
                    pathType = BravodexPath.BravodexPathType.Dot2Dot;
                    PathType = BravodexPath.BravodexPathType.Dot2Dot;
                }

            }
            if (pathType == BravodexPath.BravodexPathType.Arc || pathType == BravodexPath.BravodexPathType.Circle)
            {
                BuildArc();
            }
            else if (pathType == BravodexPath.BravodexPathType.SmoothTrace || pathType == BravodexPath.BravodexPathType.Trace)
            {
                UpdateTraceRiserLines();
            }
            else if (pathType == BravodexPath.BravodexPathType.Wall)
            {
                BuildWallPoints();
            }
        }

        /// <summary>
        /// Only Default points are accepted; any other type leaves the path unchanged. The point is
        /// appended to both lists and the type's geometry is rebuilt.
        /// </summary>
        internal void AddPoint(BravodexPoint point )
        {
            if (point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
            {
                m_Points.Add(point);
                m_PointsPause.Add(point);

                // Once three points exist, an arc that was running as Dot2Dot is switched back to
                // its requested type and refitted; the return skips the trace and wall checks.
                if (this.EffectiveType == BravodexPath.BravodexPathType.Arc || this.EffectiveType == BravodexPath.BravodexPathType.Circle)
                {
                    if (m_Points.Count >= 3)
                    {
                        this.PathType = this.EffectiveType;
                        BuildArc();
                        return;
                    }
                }
                // The trace test reads PathType, so a path downgraded by TraceNotAllowed gets no
                // riser updates. The wall test reads EffectiveType, so a wall that fell back to
                // Dot2Dot for lack of segments is tried again.
                if (PathType == BravodexPath.BravodexPathType.SmoothTrace || PathType == BravodexPath.BravodexPathType.Trace)
                {
                    UpdateTraceRiserLines();
                }
                else if (this.EffectiveType == BravodexPathType.Wall)
                {
                    BuildWallPoints();
                }
            }
        }

        /// <summary>
        /// Replaces the current first point with the new Default point, so the point count is
        /// unchanged. Removing the old first point from m_PointsPause does nothing when it was not
        /// a pause point.
        /// </summary>
        internal void PrependPoint(BravodexPoint point)
        {
            if (point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
            {
                var removed = m_Points.First();
                m_Points.Remove(removed);
                m_PointsPause.Remove(removed);
                m_Points.Insert(0, point);
                m_PointsPause.Insert(0, point);
                
                if (this.EffectiveType == BravodexPath.BravodexPathType.Arc || this.EffectiveType == BravodexPath.BravodexPathType.Circle)
                {
                    if (m_Points.Count >= 3)
                    {
                        this.PathType = this.EffectiveType;
                        BuildArc();
                        return;
                    }
                }
                if (PathType == BravodexPath.BravodexPathType.SmoothTrace || PathType == BravodexPath.BravodexPathType.Trace)
                {
                    UpdateTraceRiserLines();
                }
                else if (this.EffectiveType == BravodexPathType.Wall)
                {
                    BuildWallPoints();
                }
            }
        }

        /// <summary>
        /// Walks m_Points, collecting the FlightPoint points that lie between Default points and
        /// clearing their flags. At each Default point it flags up to three of the collected
        /// points, evenly spread, and starts a new group. Other point types neither join a group
        /// nor end one, and flight points after the last Default point stay unflagged.
        /// </summary>
        internal void UpdateTraceRiserLines()
        {

            var pointsBeforeRiser = new List<BravodexPoint>();
            foreach (var item in m_Points)
            {
                if (item.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
                {
                    try
                    {
                        // More than ten points get three flags at the quarter points; for example,
                        // 12 points flag indices 3, 6 and 9.
                        if (pointsBeforeRiser.Count > 10)
                        {
                            var numpointsBeforeTarget = pointsBeforeRiser.Count;
                            int num4th = (int)Math.Round(numpointsBeforeTarget * 0.25f);
                            int num5th = (int)Math.Round(numpointsBeforeTarget * 0.5f);
                            int num_3_4th = (int)Math.Round(numpointsBeforeTarget * 0.75f);
                            pointsBeforeRiser[num4th].TracerRiserLine = true;
                            pointsBeforeRiser[num5th].TracerRiserLine = true;
                            pointsBeforeRiser[num_3_4th].TracerRiserLine = true;
                        }
                        else if (pointsBeforeRiser.Count > 5)
                        {
                            var numpointsBeforeTarget = pointsBeforeRiser.Count;
                            int num3rd = (int)Math.Round(numpointsBeforeTarget * 0.333f);
                            int num_2_3rd = (int)Math.Round(numpointsBeforeTarget * 0.667f);
                            pointsBeforeRiser[num3rd].TracerRiserLine = true;
                            pointsBeforeRiser[num_2_3rd].TracerRiserLine = true;

                        }
                        else if (pointsBeforeRiser.Count > 2)
                        {
                            var target4 = (int)Math.Round(pointsBeforeRiser.Count * 0.5f);
                            pointsBeforeRiser[target4].TracerRiserLine = true;
                        }
                        pointsBeforeRiser.Clear();
                    }
                    catch
                    {

                    }
                    // Cleared again outside the try so the next group starts empty even when the
                    // marking threw.
                    pointsBeforeRiser.Clear();
                }
                else if (item.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint)
                {
                    pointsBeforeRiser.Add(item);
                    item.TracerRiserLine = false;
                }
            }

        }
        /// <summary>
        /// Fits the path's Default points into straight wall segments, moves the warnings of
        /// slope-failing points onto kept points, sets each segment's corrected start and end in
        /// the plane, and finally merges corner points into Result.Points. PathType falls to
        /// Dot2Dot when no point passes the slope test.
        /// </summary>
        internal void BuildWallPoints()
        {
            // A first build allocates the lists. A rebuild first removes the previous corner
            // points from Result.Points so they are not merged in twice.
            if (wallExtrapolations == null)
            {
                wallExtrapolations = new List<BravodexWallExtrapolationTool.WallExtrapolationPoint>();
                WallPoints = new List<BravodexPoint>();
            }
            else
            {
                wallExtrapolations.Clear();
                foreach (var wp in WallPoints)
                {
                    Result.Points.Remove(wp);
                }
                WallPoints.Clear();
            }

            // Only Default points take part in the fit; flight and ignored points are skipped.
            var pointsWWarnings = m_Points.FindAll(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default );
            // A single point always counts as a first riser. Otherwise the first point is kept out
            // of the segments when another non-Null path already ends there; it is then used only
            // as the start of the first segment's corrected line.
            var isFirstRiser = pointsWWarnings.Count > 1 ? CanStartWallAt(pointsWWarnings.First()) : true;
            double runningLength = 0.0;

            var prev = pointsWWarnings.First();
            BravodexWallExtrapolationTool.WallExtrapolationPoint segment = null;
            var ignoreList = new List<BravodexPoint>();
            foreach (var item in pointsWWarnings)
            {

                // Cumulative 3D distance from the first point along the kept points, handed to
                // IsMatchToTest.
                runningLength += QuaternionMath.Norm(QuaternionMath.SubtractVectors(prev.XYZ, item.XYZ));
                // Points failing the slope test are set aside and still advance prev, so the
                // running distance keeps counting through them.
                if (!BravodexPoint.UpdateNormalWithinSlope(item, alignedUp, referenceQuat))
                {
                    ignoreList.Add(item);
                    prev = item;
                }
                else if (isFirstRiser || item.ID != pointsWWarnings.First().ID)
                {
                    if (segment == null)
                    {
                        // The first accepted point opens the first segment, which is marked
                        // isFirst.
                        segment = new BravodexWallExtrapolationTool.WallExtrapolationPoint();
                        segment.isFirst = true;
                        segment.AddPoint(item);
                        wallExtrapolations.Add(segment);
                    }
                    else
                    {
                        // IsMatchToTest decides whether the point continues the current segment;
                        // if not, the point opens a new segment and later points are tested
                        // against that one.
                        if (segment.IsMatchToTest(item,runningLength, BravodexWallExtrapolationTool.WallDistanceThreshold, double.MaxValue))
                        {
                            segment.AddPoint(item);
                        }
                        else
                        {
                            segment = new BravodexWallExtrapolationTool.WallExtrapolationPoint();
                            segment.AddPoint(item);
                            wallExtrapolations.Add(segment);
                        }
                    }
                    prev = item;
                }
            }
            // With no segment, only PathType changes; EffectiveType stays Wall, and the set-aside
            // points keep their Default type because the marking below is skipped.
            if (wallExtrapolations.Count < 1)
            {
                PathType = BravodexPath.BravodexPathType.Dot2Dot;
                return;
            }
            foreach (var item in ignoreList)
            {
                item.BravodexPointType = BravodexPoint.BravodexPointTypeEnum.IgnorePoint;
            }
            // Where consecutive segments differ in angle by more than 170, a concatenated
            // flip-back segment is inserted between them. The extra i++ steps past the inserted
            // entry, so the next comparison is the original pair that follows.
            for (int i = 1; i < wallExtrapolations.Count; i++)
            {
                if (Math.Abs(BravodexWallExtrapolationTool.WallExtrapolationPoint.AngleBetween(wallExtrapolations[i - 1], wallExtrapolations[i])) > 170)
                {
                    var newPath = BravodexWallExtrapolationTool.WallExtrapolationPoint.Concatenate(wallExtrapolations[i - 1], wallExtrapolations[i]);
                    newPath.isFlipBack = true;
                    wallExtrapolations.Insert(i, newPath);
                    i++;
                }
            }

            // Warnings on ignored points strictly between the path's first and last IDs are moved
            // to the first Default point in m_Points with a larger ID. Example: ignored point 12
            // with warnings and next Default point 15 give those warnings PointID 15, and point 15
            // is flagged.
            var firstPossibleID = this.m_Points.First().ID;
            var lastPossibleID = this.m_Points.Last().ID;
            var warnings = this.m_Points.FindAll(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint && a.ID > firstPossibleID && a.ID < lastPossibleID && a.HasWarnings);
            foreach (var item in warnings)
            {
                var temp = Result.Warnings.FindAll(a => a.PointID == item.ID);
                if (temp != null && temp.Count > 0)
                {
                    var ptemp = this.m_Points.Find(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default && a.ID > item.ID);
                    if (ptemp != null)
                    {
                        ptemp.HasWarnings = true;
                        foreach(var w in temp)
                        {
                            w.PointID = ptemp.ID;
                        }
                    }
                }
            }
            
            // Each segment gathers the warnings of its flagged points so InsertWallPoints can move
            // them onto the segment's end point.
            foreach (var item in wallExtrapolations)
            {
                foreach (var p1 in item.correctedPoints)
                {
                    if (p1.HasWarnings)
                    {
                        item.correctedWarnings.AddRange(Result.Warnings.FindAll(a => a.PointID == p1.ID));
                    }
                }
            }

            
            // Interior segments extend their ends using both neighbours; this loop runs only when
            // there are three or more segments.
            for (int i = 1; i < wallExtrapolations.Count - 1; i++)
            {
                wallExtrapolations[i].ExtendEndPoints(wallExtrapolations[i - 1], wallExtrapolations[i + 1]);
            }
            var item0 = wallExtrapolations.First();
            // When the first point was kept out of the fit, the wall starts at that point so it
            // joins the preceding path; otherwise it starts at the first fitted point.
            if (!isFirstRiser)
            {
                item0.correctedPoint0 = DeviceGeometryExtensions.ToPlanarXY(pointsWWarnings.First().XYZ);
            }
            else
            {
                item0.correctedPoint0 = DeviceGeometryExtensions.ToPlanarXY(item0.correctedPoints.First().XYZ);
            }
            var itemLast = wallExtrapolations.Last();
            // With one segment, item0 and itemLast are the same segment, and its end is its last
            // fitted point.
            if (wallExtrapolations.Count == 1)
            {
                item0.correctedPoint1 = DeviceGeometryExtensions.ToPlanarXY(itemLast.correctedPoints.Last().XYZ);
            }
            else if (wallExtrapolations.Count == 2)
            {
                itemLast.correctedPoint1 = DeviceGeometryExtensions.ToPlanarXY(itemLast.correctedPoints.Last().XYZ);
                // With two segments, the shared corner is where the lines from the first start and
                // the second end, each along its own planar normal, meet according to
                // ProjectAlongDirection; both segments use that point.
                var smootedhJoinPoint = Geometry.ProjectAlongDirection(item0.correctedPoint0, DeviceGeometryExtensions.ToPlanarXY(item0.correctedNormal), itemLast.correctedPoint1, DeviceGeometryExtensions.ToPlanarXY(itemLast.correctedNormal));
                item0.correctedPoint1 = smootedhJoinPoint;
                itemLast.correctedPoint0 = smootedhJoinPoint;
            }
            else
            {
                // With three or more segments, the outer segments take their inner ends from the
                // neighbours' ends set by ExtendEndPoints.
                itemLast.correctedPoint1 = DeviceGeometryExtensions.ToPlanarXY(itemLast.correctedPoints.Last().XYZ);
                item0.correctedPoint1 = wallExtrapolations[1].correctedPoint0;
                itemLast.correctedPoint0 = wallExtrapolations[wallExtrapolations.Count - 2].correctedPoint1;
            }

            InsertWallPoints();

        }

        /// <summary>
        /// Creates the wall's corner points with fresh IDs above every ID in Result.Points and
        /// merges them into Result.Points by timestamp. Example: a highest ID of 40 makes the start
        /// point 41 and the first segment end 42.
        /// </summary>
        internal void InsertWallPoints()
        {
            var maxId = Result.Points.Max(a => a.ID) + 1;
            WallPoints.Clear();
            var item = wallExtrapolations.First();
            var p0 = new BravodexPoint(item.correctedPoint0, BravodexPoint.BravodexPointTypeEnum.WallPoint, maxId++);
            p0.IsExtrapolated = true;
            // Offsetting the timestamps slightly before the first fitted point, and slightly after
            // each segment's last fitted point, places each corner next to its segment when
            // merging by time.
            p0.Timestamp = item.correctedPoints.First().Timestamp - 0.0001;
            p0.Normal = DeviceGeometryExtensions.ToPlanarXY(item.correctedNormal);
            p0.Quat = BravodexPoint.ProjectToSurface(p0, alignedUp, referenceQuat);
            WallPoints.Add(p0);

            for (int i = 0; i < wallExtrapolations.Count; i++)
            {
                var seg = wallExtrapolations[i];
                // Flip-back segments get no corner point, and their ID is left unset.
                if (seg.isFlipBack)
                {
                    continue;
                }

                var s1 = new BravodexPoint(seg.correctedPoint1, BravodexPoint.BravodexPointTypeEnum.WallPoint, maxId++);
                s1.IsExtrapolated = true;
                s1.Timestamp = seg.correctedPoints.Last().Timestamp + 0.0001;
                s1.Normal = DeviceGeometryExtensions.ToPlanarXY(seg.correctedNormal);
                s1.Quat = BravodexPoint.ProjectToSurface(s1, alignedUp, referenceQuat);
                // The segment's gathered warnings are re-pointed at its end point, which is
                // flagged.
                if (seg.correctedWarnings.Count != 0)
                {
                    s1.HasWarnings = true;
                    foreach (var item1 in seg.correctedWarnings)
                    {
                        item1.PointID = s1.ID;
                    }
                }
                WallPoints.Add(s1);
                // The copy constructor finds this corner again through the segment's ID.
                seg.ID = s1.ID;
            }
            var idx1 = Result.Points.IndexOf(m_Points.First());
            var idx3 = Result.Points.IndexOf(m_Points.Last());
            int w = 0, lastWall = WallPoints.Count - 1;
            // Walks Result.Points from the path's first point to its last. Before each element
            // whose timestamp is at or after the next corner's timestamp, that corner is inserted;
            // idx3 moves with each insert so it still marks the path's last point.
            for (int j = idx1; j <= idx3; j++)
            {
                while (Result.Points[j].Timestamp >= WallPoints[w].Timestamp)
                {
                    Result.Points.Insert(j, WallPoints[w]);
                    w++;
                    idx3++;
                    if (w > lastWall)
                    {
                        break;
                    }
                }
                if (w > lastWall)
                {
                    break;
                }
            }
            // Corners later than every path point are inserted at position idx3.
            while (w <= lastWall)
            {
                Result.Points.Insert(idx3, WallPoints[w]);
                w++;
                idx3++;
            }


        }
        #endregion ctor group

        #region helpers
        /// <summary>
        /// Recorded points are tested by ID range, which relies on IDs rising along the path; for
        /// example, with endpoints 10 and 20, point 15 is inside and point 25 is not. Extrapolated
        /// points are instead looked up by ID in m_Points, since wall points take IDs above every
        /// existing one.
        /// </summary>
        public bool ContainsPoint(BravodexPoint point)
        {
            if (!point.IsExtrapolated)
            {
                if (this.m_Points.First().ID <= point.ID && this.m_Points.Last().ID >= point.ID)
                {
                    return true;
                }
                return false;
            }
            else
            {
                var found = this.m_Points.Find(a => a.ID == point.ID);
                if (found != null)
                {
                    return true;
                }
            }
            return false;

        }
        /// <summary>
        /// Inserts after the last element with a strictly earlier timestamp, so the new point goes
        /// before existing ones with the same timestamp; for example, with timestamps 1, 2, 2, 3, a
        /// point at 2 lands at index 1. Both lists are updated independently and the point's type
        /// is not checked.
        /// </summary>
        internal void InsertPointByTimestamp(BravodexPoint point)
        {
            var neighbour = m_Points.FindLastIndex(a => a.Timestamp < point.Timestamp);
            if (neighbour >= 0)
            {
                m_Points.Insert(neighbour + 1, point);
            }
            else
            {
                m_Points.Insert(0, point);
            }
            var neighbourPause = m_PointsPause.FindLastIndex(a => a.Timestamp < point.Timestamp);
            if (neighbourPause >= 0)
            {
                m_PointsPause.Insert(neighbourPause + 1, point);
            }
            else
            {
                m_PointsPause.Insert(0, point);
            }

        }

        /// <summary>
        /// Only PathType changes, so ToJson still saves the trace type and the copy constructor
        /// rebuilds it as a trace.
        /// </summary>
        public void TraceNotAllowed()
        {
            if (PathType == BravodexPathType.SmoothTrace || PathType == BravodexPathType.Trace)
            {
                PathType = BravodexPathType.Dot2Dot;
            }
        }

        /// <summary>
        /// Removes the previous fit's centre and arc points from Result.Points so a refit does not
        /// leave duplicates.
        /// </summary>
        internal void RemoveArcPoints()
        {
            if (ArcResult != null)
            {
                Result.Points.Remove(ArcResult.CentrePoint);
                foreach (var p1 in ArcResult.ArcPoints)
                {
                    Result.Points.Remove(p1);
                }

            }
        }

        /// <summary>
        /// Runs the arc or circle fit on a task and waits up to Result.ArcPathFittingTimeoutMS.
        /// When it finishes, the arc points are merged into Result.Points by timestamp, followed by
        /// the centre point. On timeout the token is cancelled and PathType falls to Dot2Dot; the
        /// old arc points have already been removed.
        /// </summary>
        internal void BuildArc()
        {
            RemoveArcPoints();
            CancellationTokenSource source = new CancellationTokenSource();
            Task function1 = new Task(() => ArcResult = new BravodexCircleFixedPointsResult(this, source.Token, PathType == BravodexPathType.Circle));
            function1.Start();
            if (function1.Wait(Result.ArcPathFittingTimeoutMS) == true)
            {
                var idxFirst = Result.Points.IndexOf(m_Points.First());
                var idxLast = Result.Points.IndexOf(m_Points.Last());
                int i = 0, c = ArcResult.ArcPoints.Count - 1;
                // Before each element at or after the next arc point's timestamp, that arc point
                // is inserted and idxLast advances. The inner loop stops before the last arc
                // point, which the trailing loop inserts.
                for (int j = idxFirst; j <= idxLast; j++)
                {
                    while (Result.Points[j].Timestamp >= ArcResult.ArcPoints[i].Timestamp)
                    {
                        Result.Points.Insert(j, ArcResult.ArcPoints[i]);
                        i++;
                        idxLast++;
                        j++;
                        if (i >= c)
                        {
                            break;
                        }
                    }
                    if (i >= c)
                    {
                        break;
                    }
                }
                while (i <= c)
                {
                    Result.Points.Insert(idxLast, ArcResult.ArcPoints[i]);
                    i++;
                    idxLast++;
                }
                // The centre point goes at idxLast, after the arc points that the trailing loop
                // placed there.
                Result.Points.Insert(idxLast, ArcResult.CentrePoint);
            }
            else
            {
                source.Cancel();
                PathType = BravodexPath.BravodexPathType.Dot2Dot;
            }
        }

        /// <summary>
        /// Returns null for an index outside 0 to NumberOfPoints - 1.
        /// </summary>
        public BravodexPoint GetPointFromIdx(int idx)
        {

            if (idx >= 0)
            {
                if (idx < this.NumberOfPoints)
                {
                    return m_Points[idx];
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on ID and exact timestamp equality; returns null when nothing matches or the
        /// path is empty.
        /// </summary>
        public BravodexPoint GetPointFromTimestampAndId(double timestamp, int Id)
        {
            if (NumberOfPoints > 0)
            {
                return m_Points.Find(a => a.ID == Id && a.Timestamp == timestamp);
            }
            else return null;
        }
        #endregion helpers

        #region getlength
        public List<double[]> ExportXYZ()
        {
            return BravodexPointExtensions.ExportXYZ(m_Points, true);
        }
        /// <summary>
        /// Per-leg lengths for the active PathType: one chord for straight and LastLeg paths, one
        /// arc length or circumference for arcs, and a list for the rest. Null and PointsPath give
        /// an empty list.
        /// </summary>
        public List<double> GetLengths(bool use3DLengths = true)
        {
            List<double> lengths = new List<double>();

            switch (PathType)
            {
                case BravodexPathType.Null:
                    break;
                case BravodexPathType.Dot2Dot:
                    lengths = GetDot2DotLengths(use3DLengths);
                    break;
                case BravodexPathType.StraightLine:
                case BravodexPathType.LastLeg:
                    lengths.Add(GetStraightLength(use3DLengths));
                    break;
                case BravodexPathType.Trace:
                case BravodexPathType.SmoothTrace:
                    lengths = GetTraceSegmentLengths(use3DLengths);
                    break;
                case BravodexPathType.Arc:
                case BravodexPathType.Circle:
                    lengths.Add(GetArcLength(use3DLengths));
                    break;
                case BravodexPathType.Wall:
                    lengths = GetWallLengths(use3DLengths);
                    break;
                case BravodexPathType.PointsPath:
                    break;
                default:
                    break;
            }

            return lengths;
        }

        /// <summary>
        /// Same dispatch as GetLengths, with each length paired with a Z value and the point it
        /// ends at. With fewer than two points, GetStraightLengthAndZ returns null and that null is
        /// added to the list.
        /// </summary>
        public List<BravodexLengthAndZ> GetLengthsAndZ(bool use3DLengths = true, bool useTrueZ = true)
        {
            List<BravodexLengthAndZ> lengths = new List<BravodexLengthAndZ>();

            switch (PathType)
            {
                case BravodexPathType.Null:
                    break;
                case BravodexPathType.Dot2Dot:
                    lengths = GetDot2DotLengthsAndZ(use3DLengths, useTrueZ);
                    break;
                case BravodexPathType.StraightLine:
                case BravodexPathType.LastLeg:
                    lengths.Add(GetStraightLengthAndZ(use3DLengths, useTrueZ));
                    break;
                case BravodexPathType.Trace:
                case BravodexPathType.SmoothTrace:
                    lengths = GetTraceLengthsAndZ(use3DLengths, useTrueZ);
                    break;
                case BravodexPathType.Arc:
                case BravodexPathType.Circle:
                    lengths.Add(GetArcLengthAndZ(use3DLengths, useTrueZ));
                    break;
                case BravodexPathType.Wall:
                    lengths = GetWallLengthsAndZ(use3DLengths, useTrueZ);
                    break;
                case BravodexPathType.PointsPath:
                    break;
                default:
                    break;
            }

            return lengths;
        }

        /// <summary>
        /// Null and PointsPath give NaN unless useNullLength is set, in which case they are
        /// measured dot to dot.
        /// </summary>
        public double GetPathLength(bool use3DLengths = true,  bool useNullLength = false)
        {
            double pathLength = 0.0;

                switch (PathType)
                {
                    case BravodexPathType.Null: 
                    case BravodexPathType.PointsPath:
                    if (useNullLength)
                    {
                        pathLength = GetDot2DotLength(use3DLengths);
                    } else
                    {
                            pathLength = double.NaN;
                    }
                        break;
                    case BravodexPathType.Dot2Dot:
                        pathLength = GetDot2DotLength(use3DLengths);
                        break;
                    case BravodexPathType.StraightLine:
                    case BravodexPathType.LastLeg:
                        pathLength = GetStraightLength(use3DLengths);
                        break;
                    case BravodexPathType.Trace:
                    case BravodexPathType.SmoothTrace:
                        pathLength = GetTraceLength(use3DLengths);
                        break;
                    case BravodexPathType.Arc:
                    case BravodexPathType.Circle:
                        pathLength = GetArcLength(use3DLengths);
                        break;
                    case BravodexPathType.Wall:
                        pathLength = GetWallLength(use3DLengths);
                        break;
                    default:
                        break;
                }
           
            return pathLength;
        }
        /// <summary>
        /// Straight types, Wall included, give the direct distance between p1 and p2. Traces widen
        /// the range outward to the nearest Default points and sum the polyline between them: with
        /// points D0 F1 F2 D3 F4 D5, p1 = F1 and p2 = F4 sum the legs from index 0 to index 5. Arcs
        /// and circles give the whole arc length or circumference, ignoring p1 and p2.
        /// </summary>
        public double GetLength(BravodexPoint p1, BravodexPoint p2,  bool flag3D = true)
        {
            double length = 0.0;
            var searchType = PathType;
            switch (searchType)
            {
                case BravodexPathType.Dot2Dot:
         
                case BravodexPathType.StraightLine:
                case BravodexPathType.Wall:

                case BravodexPathType.LastLeg:
                    if (flag3D)
                    {
                        length = QuaternionMath.Norm(QuaternionMath.SubtractVectors(p2.XYZ, p1.XYZ));
                    }
                    else
                    {
                        length = QuaternionMath.Norm(QuaternionMath.SubtractVectors(p2.ProjXYZ, p1.ProjXYZ));
                    }
                    break;
                case BravodexPathType.Trace:
             
                case BravodexPathType.SmoothTrace:
                    int firstIndex = m_Points.IndexOf(p1);
                    int lastIndex = m_Points.IndexOf(p2);
                    
                    while (m_Points[firstIndex].BravodexPointType != BravodexPoint.BravodexPointTypeEnum.Default)
                    {
                        firstIndex--;
                    }
                    while (m_Points[lastIndex].BravodexPointType != BravodexPoint.BravodexPointTypeEnum.Default)
                    {
                        lastIndex++;
                    }
                    for (int i= firstIndex+1; i <= lastIndex; i++)
                    {
                        if (flag3D)
                        {
                            length += QuaternionMath.Norm(QuaternionMath.SubtractVectors(m_Points[i].XYZ, m_Points[i - 1].XYZ));
                        }
                        else
                        {
                            length += QuaternionMath.Norm(QuaternionMath.SubtractVectors(m_Points[i].ProjXYZ, m_Points[i - 1].ProjXYZ));
                        }
                    }
                    break;
                case BravodexPathType.Arc:
                    length = ArcResult.ArcLength;
                    break;
                case BravodexPathType.Circle:
                    length = ArcResult.Circumference;
                    break;
                case BravodexPathType.Null:
                case BravodexPathType.PointsPath:
                    length = double.NaN;
                    break;
                default:
                    break;
            }

            return length;
        }
        /// <summary>
        /// Returns {rise, run}: the Z difference and the horizontal XY distance. For example,
        /// (0,0,0) to (3,4,2) gives rise 2 and run 5. Traces widen to the surrounding Default
        /// points as GetLength does, and arcs use the path's endpoints. Wall has no case, so it
        /// returns {0, 0}.
        /// </summary>
        public double[] GetRiseAndRun(BravodexPoint p1, BravodexPoint p2, bool flag3D = true)
        {
            double[] rAr = new double[2];
            var searchType = PathType;

            switch (searchType)
            {
                case BravodexPathType.Dot2Dot:

                case BravodexPathType.StraightLine:

                case BravodexPathType.LastLeg:
                    if (flag3D)
                    {
                        rAr[0] = p2.XYZ[2] - p1.XYZ[2];
                        var deltaX = p2.XYZ[0] - p1.XYZ[0];
                        var deltaY = p2.XYZ[1] - p1.XYZ[1];
                        rAr[1] = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

                    }
                    else
                    {
                        rAr[0] = p2.ProjXYZ[2] - p1.ProjXYZ[2];
                        var deltaX = p2.ProjXYZ[0] - p1.ProjXYZ[0];
                        var deltaY = p2.ProjXYZ[1] - p1.ProjXYZ[1];
                        rAr[1] = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                    }
                    break;
                case BravodexPathType.Trace:

                case BravodexPathType.SmoothTrace:
                    int firstIndex = m_Points.IndexOf(p1);
                    int lastIndex = m_Points.IndexOf(p2);

                    while (m_Points[firstIndex].BravodexPointType != BravodexPoint.BravodexPointTypeEnum.Default)
                    {
                        firstIndex--;
                    }
                    while (m_Points[lastIndex].BravodexPointType != BravodexPoint.BravodexPointTypeEnum.Default)
                    {
                        lastIndex++;
                    }

                    if (flag3D)
                    {
                        rAr[0] = m_Points[lastIndex].XYZ[2] - m_Points[firstIndex].XYZ[2];
                        var deltaX = m_Points[lastIndex].XYZ[0] - m_Points[firstIndex].XYZ[0];
                        var deltaY = m_Points[lastIndex].XYZ[1] - m_Points[firstIndex].XYZ[1];
                        rAr[1] = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                    }
                    else
                    {
                        rAr[0] = m_Points[lastIndex].ProjXYZ[2] - m_Points[firstIndex].ProjXYZ[2];
                        var deltaX = m_Points[lastIndex].ProjXYZ[0] - m_Points[firstIndex].ProjXYZ[0];
                        var deltaY = m_Points[lastIndex].ProjXYZ[1] - m_Points[firstIndex].ProjXYZ[1];
                        rAr[1] = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                    }
                    break;
                case BravodexPathType.Arc:

                case BravodexPathType.Circle:
                    if (flag3D)
                    {
                        rAr[0] = m_Points.Last().XYZ[2] - m_Points.First().XYZ[2];
                        var deltaX = m_Points.Last().XYZ[0] - m_Points.First().XYZ[0];
                        var deltaY = m_Points.Last().XYZ[1] - m_Points.First().XYZ[1];
                        rAr[1] = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                    }
                    else
                    {
                        rAr[0] = m_Points.Last().ProjXYZ[2] - m_Points.First().ProjXYZ[2];
                        var deltaX = m_Points.Last().ProjXYZ[0] - m_Points.First().ProjXYZ[0];
                        var deltaY = m_Points.Last().ProjXYZ[1] - m_Points.First().ProjXYZ[1];
                        rAr[1] = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                    }
                    break;
                case BravodexPathType.Null:
                case BravodexPathType.PointsPath:
                    rAr[0] = double.NaN;
                    rAr[1] = double.NaN;
                    break;
                default:
                    break;
            }

            return rAr;
        }
        /// <summary>
        /// The corrected value is the fitted ArcLength; otherwise the projected lengths of the legs
        /// between consecutive arc points are summed.
        /// </summary>
        internal double GetArcLength(bool GetCorrected3DLengths)
        {
            if (GetCorrected3DLengths)
            {
                return ArcResult.ArcLength;
            }
            else
            {
                double pathLength = 0.0;
                var last = this.ArcResult.ArcPoints.First().ProjXYZ;
                for (int i = 1; i < ArcResult.ArcPoints.Count; i++)
                {
                    var next = ArcResult.ArcPoints[i].ProjXYZ;
                    var pointLength = QuaternionMath.Norm(QuaternionMath.SubtractVectors(next, last));
                    pathLength += pointLength;
                    last = next;
                }
                return pathLength;
            }
        }

        internal BravodexLengthAndZ GetArcLengthAndZ(bool GetCorrected3DLengths, bool trueValues)
        {
            double pathLength = 0.0;
            if (GetCorrected3DLengths)
            {
                pathLength= ArcResult.ArcLength;
            }
            else
            {
                var last = this.ArcResult.ArcPoints.First().ProjXYZ;
                for (int i = 1; i < ArcResult.ArcPoints.Count; i++)
                {
                    var next = ArcResult.ArcPoints[i].ProjXYZ;
                    var pointLength = QuaternionMath.Norm(QuaternionMath.SubtractVectors(next, last));
                    pathLength += pointLength;
                    last = next;
                }

            }
            
            var lastP = ArcResult.ArcPoints.Last();
            // The Z value is taken from the last arc point, but the attached point is the path's
            // LastPoint.
            return new BravodexLengthAndZ(pathLength, trueValues ? lastP.XYZ[2] : lastP.ProjXYZ[2], LastPoint);
        }
        /// <summary>
        /// One length per pair of consecutive corner points, so n corners give n - 1 lengths; fewer
        /// than two corners give an empty list.
        /// </summary>
        internal List<double> GetWallLengths(bool GetCorrected3DLengths)
        {
            List<double> lengths = new List<double>();
            if (WallPoints.Count > 1)
            {
                var last = GetCorrected3DLengths ? WallPoints.First().XYZ : WallPoints.First().ProjXYZ;
                for (int i = 1; i < WallPoints.Count; i++)
                {
                    var pos = GetCorrected3DLengths ? WallPoints[i].XYZ : WallPoints[i].ProjXYZ;
                    var temp = QuaternionMath.Norm(QuaternionMath.SubtractVectors(pos, last));
                    lengths.Add(temp);
                    last = pos;
                }
            }
            return lengths;
        }
        internal List<BravodexLengthAndZ> GetWallLengthsAndZ(bool GetCorrected3DLengths, bool trueValues)
        {
            var lengths = new List<BravodexLengthAndZ>();
            if (WallPoints.Count > 1)
            {
                var last = GetCorrected3DLengths ? WallPoints.First().XYZ : WallPoints.First().ProjXYZ;
                for (int i = 1; i < WallPoints.Count; i++)
                {
                    var pos = GetCorrected3DLengths ? WallPoints[i].XYZ : WallPoints[i].ProjXYZ;
                    var temp = QuaternionMath.Norm(QuaternionMath.SubtractVectors(pos, last));
                    lengths.Add(new BravodexLengthAndZ(temp, trueValues ? WallPoints[i].XYZ[2] : WallPoints[i].ProjXYZ[2], WallPoints[i]));
                    last = pos;
                }
            }
            return lengths;
        }
        /// <summary>
        /// Measures only between Default points, starting at the first one. Example: D0 F1 D2 I3 D4
        /// gives two lengths, D0 to D2 and D2 to D4.
        /// </summary>
        internal List<double> GetDot2DotLengths(bool GetCorrected3DLengths)
        {
            List<double> lengths = new List<double>();
            if (this.NumberOfPoints > 1)
            {
                var startIndex = m_Points.FindIndex(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                if (startIndex >= 0 && startIndex < this.NumberOfPoints)
                {
                    var last = GetCorrected3DLengths ? m_Points[startIndex].XYZ : m_Points[startIndex].ProjXYZ;
                    for (int i = startIndex + 1; i < this.NumberOfPoints; i++)
                    {
                        if (m_Points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
                        {
                            var pos = GetCorrected3DLengths ? m_Points[i].XYZ : m_Points[i].ProjXYZ;
                            var temp = QuaternionMath.Norm(QuaternionMath.SubtractVectors(pos, last));
                            lengths.Add(temp);
                            last = pos;
                        }
                    }
                }
            }
            return lengths;


        }
        internal List<BravodexLengthAndZ> GetDot2DotLengthsAndZ(bool GetCorrected3DLengths, bool trueValues)
        {
            List<BravodexLengthAndZ> lengths = new List<BravodexLengthAndZ>();
            if (this.NumberOfPoints > 1)
            {
                var startIndex = m_Points.FindIndex(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                if (startIndex >= 0 && startIndex < this.NumberOfPoints)
                {
                    var last = GetCorrected3DLengths ? m_Points[startIndex].XYZ : m_Points[startIndex].ProjXYZ;
                    for (int i = startIndex + 1; i < this.NumberOfPoints; i++)
                    {
                        if (m_Points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
                        {
                            var pos = GetCorrected3DLengths ? m_Points[i].XYZ : m_Points[i].ProjXYZ;
                            var temp = QuaternionMath.Norm(QuaternionMath.SubtractVectors(pos, last));
                            lengths.Add(new BravodexLengthAndZ(temp, trueValues ? m_Points[i].XYZ[2] : m_Points[i].ProjXYZ[2], m_Points[i]));
                            last = pos;
                        }
                    }
                }
            }
            return lengths;


        }
        internal double GetWallLength(bool GetCorrected3DLengths)
        {
            double length = 0.0;
            if (WallPoints.Count > 1)
            {
                var last = GetCorrected3DLengths ? WallPoints.First().XYZ : WallPoints.First().ProjXYZ;
                for (int i = 1; i < WallPoints.Count; i++)
                {
                    var pos = GetCorrected3DLengths ? WallPoints[i].XYZ : WallPoints[i].ProjXYZ;
                    var temp = QuaternionMath.Norm(QuaternionMath.SubtractVectors(pos, last));
                    length += temp;
                    last = pos;
                }
            }
            return length;
        }
        internal double GetDot2DotLength(bool GetCorrected3DLengths)
        {
            double length = 0.0;
            if (this.NumberOfPoints > 1)
            {
                var startIndex = m_Points.FindIndex(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                if (startIndex >= 0 && startIndex < this.NumberOfPoints)
                {
                    var last = GetCorrected3DLengths ? m_Points[startIndex].XYZ : m_Points[startIndex].ProjXYZ;
                    for (int i = startIndex + 1; i < this.NumberOfPoints; i++)
                    {
                        if (m_Points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
                        {
                            var pos = GetCorrected3DLengths ? m_Points[i].XYZ : m_Points[i].ProjXYZ;
                            var temp = QuaternionMath.Norm(QuaternionMath.SubtractVectors(pos, last));
                            length += temp;
                            last = pos;
                        }
                    }
                }
            }
            return length;
        }
        /// <summary>
        /// Only the chord between the first and last points; points in between are ignored.
        /// </summary>
        internal double GetStraightLength(bool GetCorrected3DLengths)
        {
            double length = 0.0;
            if (this.NumberOfPoints > 1)
            {
                var start = GetCorrected3DLengths ? this.FirstPoint.XYZ : this.FirstPoint.ProjXYZ;
                var end = GetCorrected3DLengths ? this.LastPoint.XYZ : this.LastPoint.ProjXYZ;
                length = QuaternionMath.Norm(QuaternionMath.SubtractVectors(end, start));
            }
            return length;
        }
        internal BravodexLengthAndZ GetStraightLengthAndZ(bool GetCorrected3DLengths, bool trueValues)
        {
            BravodexLengthAndZ length = null;
            if (this.NumberOfPoints > 1)
            {
                var start = GetCorrected3DLengths ? this.FirstPoint.XYZ : this.FirstPoint.ProjXYZ;
                var end = GetCorrected3DLengths ? this.LastPoint.XYZ : this.LastPoint.ProjXYZ;
                length = new BravodexLengthAndZ(QuaternionMath.Norm(QuaternionMath.SubtractVectors(end, start)), trueValues ? this.LastPoint.XYZ[2] : this.LastPoint.ProjXYZ[2], LastPoint);
            }
            return length;
        }
        /// <summary>
        /// Sums every consecutive pair of points, flight points included. It returns 0 without a
        /// Result, with fewer than two points, or when no Default point exists.
        /// </summary>
        internal double GetTraceLength(bool GetCorrected3DLengths)
        {
            double length = 0.0;
            if (this.NumberOfPoints > 1)
            {
                if (Result != null)
                {
                    var numPointsSpacers = m_Points.Count(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                    if (numPointsSpacers > 0)
                    {
                        var previous = GetCorrected3DLengths ? this.FirstPoint.XYZ : this.FirstPoint.ProjXYZ;
                        for (int i = 1; i < this.NumberOfPoints; i++)
                        {
                            var point = GetCorrected3DLengths ? m_Points[i].XYZ : m_Points[i].ProjXYZ;
                            var temp = QuaternionMath.Norm(QuaternionMath.SubtractVectors(point, previous));
                            length += temp;
                            previous = point;
                        }
                    }
                }
            }
            return length;
        }
        /// <summary>
        /// Accumulates leg lengths and closes a segment at each Default point and at the final
        /// point. Example: D0 F1 F2 D3 F4 gives two entries, legs 0 to 3 summed and then leg 3 to
        /// 4.
        /// </summary>
        internal List<double> GetTraceSegmentLengths(bool GetCorrected3DLengths)
        {
            List<double> lengths = new List<double>();
            double len = 0.0;
            if (this.NumberOfPoints > 1)
            {
                if (Result != null)
                {
                    var numPointsSpacers = m_Points.Count(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                    if (numPointsSpacers > 0)
                    {
                        var previous = GetCorrected3DLengths ? this.FirstPoint.XYZ : this.FirstPoint.ProjXYZ;
                        for (int i = 1; i < this.NumberOfPoints; i++)
                        {
                            var point = GetCorrected3DLengths ? m_Points[i].XYZ : m_Points[i].ProjXYZ;
                            var temp = QuaternionMath.Norm(QuaternionMath.SubtractVectors(point, previous));
                            len += temp;
                            if (m_Points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default || i == m_Points.Count-1)
                            {
                                lengths.Add(len);
                                len = 0.0;
                            }
                            previous = point;
                        }
                    }
                }
            }
            return lengths;
        }
        internal List<BravodexLengthAndZ> GetTraceLengthsAndZ(bool GetCorrected3DLengths, bool trueValues)
        {
            List<BravodexLengthAndZ> lengths = new List<BravodexLengthAndZ>();
            double len = 0.0;
            if (this.NumberOfPoints > 1)
            {
                if (Result != null)
                {
                    var numPointsSpacers = m_Points.Count(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                    if (numPointsSpacers > 0)
                    {
                        var previous = GetCorrected3DLengths ? this.FirstPoint.XYZ : this.FirstPoint.ProjXYZ;
                        for (int i = 1; i < this.NumberOfPoints; i++)
                        {
                            var point = GetCorrected3DLengths ? m_Points[i].XYZ : m_Points[i].ProjXYZ;
                            var temp = QuaternionMath.Norm(QuaternionMath.SubtractVectors(point, previous));
                            len += temp;
                            if (m_Points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default || i == m_Points.Count-1)
                            {
                                lengths.Add(new BravodexLengthAndZ(len,trueValues ? m_Points[i].XYZ[2] : m_Points[i].ProjXYZ[2], m_Points[i]));
                                len = 0.0;
                            }
                            previous = point;
                        }
                    }
                }
            }
            return lengths;
        }

        /// <summary>
        /// Flattens paths into point pairs. Dot-to-dot, trace and PointsPath paths pair consecutive
        /// Default points, skipping flight points. Straight, arc and circle paths give one
        /// first-to-last chord, walls pair consecutive corners, and Null and LastLeg give nothing.
        /// </summary>
        internal static List<Tuple<BravodexPoint, BravodexPoint>> GetSegments(List<BravodexPath> paths)
        {
            List<Tuple<BravodexPoint, BravodexPoint>> retVal = new List<Tuple<BravodexPoint, BravodexPoint>>();
            foreach (var p in paths)
            {
                switch (p.PathType)
                {
                    case BravodexPath.BravodexPathType.Dot2Dot:

                    case BravodexPath.BravodexPathType.Trace:

                    case BravodexPath.BravodexPathType.SmoothTrace:

                    case BravodexPath.BravodexPathType.PointsPath:

                        var BravodexPoints = p.m_Points.FindAll(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                        for (int i = 1; i < BravodexPoints.Count; i++)
                        {
                            retVal.Add(new Tuple<BravodexPoint, BravodexPoint>(BravodexPoints[i - 1], BravodexPoints[i]));
                        }
                        break;
                    case BravodexPath.BravodexPathType.StraightLine:

                    case BravodexPath.BravodexPathType.Arc:

                    case BravodexPath.BravodexPathType.Circle:
                        if (p.m_Points.Count >= 2)
                        {
                            retVal.Add(new Tuple<BravodexPoint, BravodexPoint>(p.FirstPoint, p.LastPoint));
                        }
                        break;
                    case BravodexPath.BravodexPathType.Wall:
                        for (int i = 1; i < p.WallPoints.Count; i++)
                        {
                            retVal.Add(new Tuple<BravodexPoint, BravodexPoint>(p.WallPoints[i - 1], p.WallPoints[i]));
                        }
                        break;
                    case BravodexPath.BravodexPathType.Null:
                        break;
                    case BravodexPath.BravodexPathType.LastLeg:
                        break;
                    default:
                        break;
                }
            }
            return retVal;
        }



        /// <summary>
        /// Concatenates each path's points in order. Where a path begins with the same ID as the
        /// last point already collected, that shared joint is dropped. Traces include flight
        /// points, arcs use their fitted arc points, walls use their corners, and Null and
        /// PointsPath contribute nothing.
        /// </summary>
        internal static List<BravodexPoint> GetOrderedPoints(List<BravodexPath> paths)
        {
            List<BravodexPoint> retVal = new List<BravodexPoint>();
            foreach (var p in paths)
            {
                switch (p.PathType)
                {
                    case BravodexPath.BravodexPathType.Dot2Dot:
                        var BravodexPoints = p.m_Points.FindAll(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                        if (retVal.Count > 0)
                        {
                            if (retVal.Last().ID == BravodexPoints.First().ID)
                            {
                                BravodexPoints.RemoveAt(0);
                            }
                        }
                        retVal.AddRange(BravodexPoints);
                        break;
                    case BravodexPath.BravodexPathType.Wall:
                        var warningPoints = p.WallPoints.ToList();
                        if (retVal.Count > 0)
                        {
                            if (retVal.Last().ID == warningPoints.First().ID)
                            {
                                warningPoints.RemoveAt(0);
                            }
                        }
                        retVal.AddRange(warningPoints);
                        break;
                    case BravodexPath.BravodexPathType.StraightLine:
                    case BravodexPath.BravodexPathType.LastLeg:
                        var first = p.FirstPoint;
                        var last = p.LastPoint;
                        if (retVal.Count ==0 || retVal.Last().ID != first.ID)
                        {
                            retVal.Add(first);
                        }
                        retVal.Add(last);
                        break;
                    case BravodexPath.BravodexPathType.Trace:
                    case BravodexPath.BravodexPathType.SmoothTrace:
                        
                        var uniquepoints = p.m_Points.FindAll(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default || a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint);
                        if (retVal.Count > 0)
                        {
                            if (retVal.Last().ID == uniquepoints.First().ID)
                            {
                                uniquepoints.RemoveAt(0);
                            }
                        }
                        retVal.AddRange(uniquepoints);
                        break;
                    case BravodexPath.BravodexPathType.Arc:
                    case BravodexPath.BravodexPathType.Circle:
                        var arcpoints = p.ArcResult.ArcPoints.ToList();
                        if (retVal.Count > 0)
                        {
                            if (retVal.Last().ID == arcpoints.First().ID)
                            {
                                arcpoints.RemoveAt(0);
                            }
                        }
                        retVal.AddRange(arcpoints);
                        break;
                    case BravodexPath.BravodexPathType.Null:
                        break;
                    case BravodexPath.BravodexPathType.PointsPath:
                        break;
                    default:
                        break;
                }
            }
            return retVal;
        }
        #endregion getlength

        #region calculate corrected points and warnings

        /// <summary>
        /// The first path in Result.Paths that ends at fp decides: a Null path allows the start,
        /// and any other type forbids it. When no path ends at fp, the start is allowed.
        /// </summary>
        internal bool CanStartWallAt(BravodexPoint fp)
        {
            var retVal = true;
            foreach (var path in Result.Paths)
            {
                if (path.LastPoint.ID == fp.ID)
                {
                    if (path.PathType == BravodexPathType.Null )
                    {
                        break;
                    }
                    else
                    {
                        retVal = false;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Cuts the path back to the last pause point that is Default and earlier than the current
        /// last point, then rebuilds the pause list and the type's geometry. Example: D0 F1 D2 F3
        /// D4 becomes D0 F1 D2. Returns the new last point, or null with the path unchanged when no
        /// such point exists.
        /// </summary>
        internal BravodexPoint TrimAfterLastPause()
        {
            var correctedLast = m_PointsPause.FindLast(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default && a.Timestamp < LastPoint.Timestamp);
            if (correctedLast != null)
            {
                var id1x = m_Points.IndexOf(correctedLast) + 1;
                m_Points.RemoveRange(id1x, m_Points.Count - id1x);
                if (PathType == BravodexPathType.SmoothTrace || PathType == BravodexPathType.Trace)
                {
                    m_PointsPause = m_Points.FindAll(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default || a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint);
                }
                else
                {
                    m_PointsPause = m_Points.FindAll(a => a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                }

                // As in Init, an arc with fewer than three pause points falls back to Dot2Dot;
                // only PathType changes, so EffectiveType still records the arc.
                if (m_PointsPause.Count < 3)
                {
                    if (PathType == BravodexPath.BravodexPathType.Arc || PathType == BravodexPath.BravodexPathType.Circle)
                    {
                        PathType = BravodexPath.BravodexPathType.Dot2Dot;
                    }

                }
                if (PathType == BravodexPath.BravodexPathType.Arc || PathType == BravodexPath.BravodexPathType.Circle)
                {
                    BuildArc();
                }
                else if (PathType == BravodexPath.BravodexPathType.SmoothTrace || PathType == BravodexPath.BravodexPathType.Trace)
                {
                    UpdateTraceRiserLines();
                }
                else if (EffectiveType == BravodexPathType.Wall )
                {
                    BuildWallPoints();
                }
            }
            return correctedLast;
        }
        #endregion calculate corrected points and warnings
    }
}
