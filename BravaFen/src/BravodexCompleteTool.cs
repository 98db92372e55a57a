/*
 * Closes a recorded path in one of two ways. One is to hand the result to the inherited merge
 * logic, which pulls the finish back onto the start. The other is to add an extrapolated finish
 * point at the start position, joined on by a LastLeg path. Calculate chooses between them from
 * the completion method, the mode, the error percentage and the angle between the start and finish
 * normals. ShouldOfferUserChoice runs a similar test so a caller can ask the user first.
 * AddExtrapolatedFinish also rebuilds every path and updates StartPoint, FinishPoint,
 * alternateEndPointToJoinTo and LastLegPath before setting FlightCompleted.
 */
using BravaFen.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Uses the BravodexMergePointsTool to close the path, or else adds an extrapolated
    /// finish point at the start position, joined on by a last leg.
    /// </summary>
    public class BravodexCompleteTool : BravodexMergePointsTool
    {
        /// <summary>
        /// Auto lets Calculate decide from its quality checks, and JoinSF always merges for an
        /// Interpolated completion. LastLeg, or any other value, goes to the extrapolated finish.
        /// </summary>
        public enum CompleteModeEnum
        {
            Auto,
            LastLeg,
            JoinSF
        }

        private const int MaxLimit = 1000;

        /// <summary>
        /// Read by Calculate and Describe, and set either through the constructor or from an
        /// argument list by CreateCompleteToolFromArgs.
        /// </summary>
        internal CompleteModeEnum CompleteMode;

        internal override int Limit()
        {
            return MaxLimit;
        }

        public BravodexCompleteTool(CompleteModeEnum completeMode = CompleteModeEnum.Auto) : base()
        {
            this.CompleteMode = completeMode;
        }

        /// <summary>
        /// Reports true because both outcomes of Calculate change points: merging moves them, and
        /// the extrapolated finish inserts one.
        /// </summary>
        internal override bool ModifiesPoints()
        {
            return true;
        }

        /// <summary>
        /// The mode is written as its integer value, so JoinSF gives "CompleteTool2" and the
        /// default Auto gives "CompleteTool0".
        /// </summary>
        internal override string Describe()
        {
            return "CompleteTool" + ((int)CompleteMode).ToString();
        }

        /// <summary>
        /// Only a two-entry argument list is read, and its second entry is parsed as the mode's
        /// integer, so "1" selects LastLeg. Any other length, or an entry that does not parse,
        /// leaves Auto. A parsed integer outside the defined members is still cast, and Calculate
        /// then handles it like LastLeg. The result parameter is not used.
        /// </summary>
        internal static BravodexCompleteTool CreateCompleteToolFromArgs(string[] variables, BravodexResult r)
        {
            CompleteModeEnum completeMode = CompleteModeEnum.Auto;
            if (variables.Length == 2)
            {
                if (int.TryParse(variables[1], out int completeModeInt))
                {
                    completeMode = (CompleteModeEnum)completeModeInt;
                }
            }
            return new BravodexCompleteTool(completeMode);
        }

        /// <summary>
        /// Returns true only when both end points have orientations, the angle between their
        /// normals is under 20, and ErrorPercentage is above 2 but at most 10. For example, 5
        /// percent with an angle of 12 gives true, while 1 percent or 12 percent gives false. Like
        /// Calculate, it measures against alternateEndPointToJoinTo when that is set. As a side
        /// effect it overwrites the Normal of the start point and of that finish.
        /// </summary>
        public static bool ShouldOfferUserChoice(BravodexResult result)
        {
            bool MergeVal = false;
            BravodexPoint finish = result.FinishPoint;
            if (result.alternateEndPointToJoinTo != null)
            {
                finish = result.alternateEndPointToJoinTo;
            }

            if (result.StartPoint.Quat != null && finish.Quat != null)
            {
                double[] fwdDir = QuaternionMath.RotateVector(new double[] { 0, 0, 1 }, result.DevModel.ImuBFCorrectQ, true);

                double[] qRot0 = QuaternionMath.UnitYQuaternion;
                result.StartPoint.Normal = BravodexPoint.ToWorldPosition(result.StartPoint, fwdDir, qRot0);
                finish.Normal = BravodexPoint.ToWorldPosition(finish, fwdDir, qRot0);
                double Error = Math.Abs(QuaternionMath.VectorAngle(result.StartPoint.Normal, finish.Normal, true));

                if (result.ErrorPercentage <= 2 && Error < 20.0)
                {
                    // these results are very good, we can allow complete to automatically do it's thing
                }
                else if (result.ErrorPercentage <= 10 && Error < 20.0)
                {
                    MergeVal = true; // we should ask the user what they want to do because we're not 100%
                }

            }

            // First and last paths skip LastLeg entries; if either remaining end is a Wall, no
            // choice is offered.
            if (result.SmartCorrectionHasMovedEdge && MergeVal)
            {
                // These defaults survive only when every path is a LastLeg; First and Last require
                // Paths to be non-empty in this branch.
                BravodexPath first = result.Paths.First();
                BravodexPath last = result.Paths.Last();

                for (int i = 0; i < result.Paths.Count; i++)
                {
                    if (result.Paths[i].PathType != BravodexPath.BravodexPathType.LastLeg)
                    {
                        first = result.Paths[i];
                        break;
                    }
                }
                for (int i = result.Paths.Count - 1; i >= 0; i--)
                {
                    if (result.Paths[i].PathType != BravodexPath.BravodexPathType.LastLeg)
                    {
                        last = result.Paths[i];
                        break;
                    }
                }

                if (first.PathType == BravodexPath.BravodexPathType.Wall || last.PathType == BravodexPath.BravodexPathType.Wall)
                {
                    // We cannot merge walls safely at the moment. 
                    MergeVal = false;
                }
            }

            return MergeVal;
        }

        /// <summary>
        /// PointsMerged is set before any early exit, so it is true even when nothing moves.
        /// Nothing else happens when the completion was fully segmented or when StartPoint and
        /// FinishPoint already lie within 0.000001 of each other. Otherwise the gap is measured to
        /// alternateEndPointToJoinTo when one is set.
        /// </summary>
        public override void Calculate(BravodexResult result)
        {
            result.PointsMerged = true; // shorthand

            // if we have completely segmented, we do not need to fill in the gap.
            if (result.CompleteionMethod == BravodexWallExtrapolationTool.WallModeEnum.FullySegmented)
            {
                return;
            }

            if (QuaternionMath.Norm(QuaternionMath.SubtractVectors(result.StartPoint.XYZ, result.FinishPoint.XYZ)) < 0.000001)
            {
                return;
            }

            BravodexPoint finish = result.FinishPoint;
            if (result.alternateEndPointToJoinTo != null)
            {
                finish = result.alternateEndPointToJoinTo;
            }

            // A merge is considered only for an Interpolated completion; every other completion
            // method takes the extrapolated finish.
            if (QuaternionMath.Norm(QuaternionMath.SubtractVectors(result.StartPoint.XYZ, finish.XYZ)) > 0.000001)
            {
                bool MergeVal = false;

                if (result.CompleteionMethod == BravodexWallExtrapolationTool.WallModeEnum.Interpolated)
                {
                    if (this.CompleteMode == CompleteModeEnum.Auto)
                    {
                        // Auto merges only at 2 percent error or less, and then only when the
                        // start and finish normals are under 20 apart. If either point has no
                        // orientation, the angle test is skipped and the merge goes ahead.
                        if (result.ErrorPercentage <= 2)
                        {
                            // these results are very good, we can allow merge to automatically do it's thing
                            if (result.StartPoint.Quat != null && finish.Quat != null)
                            {
                                double[] fwdDir = QuaternionMath.RotateVector(new double[] { 0, 0, 1 }, result.DevModel.ImuBFCorrectQ, true);

                                double[] qRot0 = new double[] { 0, 0, 1, 0 };
                                result.StartPoint.Normal = BravodexPoint.ToWorldPosition(result.StartPoint, fwdDir, qRot0);
                                finish.Normal = BravodexPoint.ToWorldPosition(finish, fwdDir, qRot0);
                                if (Math.Abs(QuaternionMath.VectorAngle(result.StartPoint.Normal, finish.Normal, true)) < 20.0)
                                {
                                    MergeVal = true;
                                }
                            }
                            else
                            {
                                MergeVal = true;
                            }

                        }
                    }
                    else if (this.CompleteMode == CompleteModeEnum.JoinSF)
                    {
                        MergeVal = true;
                    }
                }

                if (MergeVal)
                {
                    // Hands over to BravodexMergePointsTool.Calculate, which returns without
                    // moving points when a square-up tool, a wall-extrapolation tool or a Wall
                    // path is present.
                    base.Calculate(result);
                }
                else
                {
                    // InstanceId is recorded as the ToolID of the point that is added.
                    AddExtrapolatedFinish(result, finish, InstanceId);
                }
            }
        }

        /// <summary>
        /// Places a new finish point on the start position, after endPoint in time, then rebuilds
        /// the paths and adds a LastLeg path from endPoint to the new point. Afterwards FinishPoint
        /// is the new point and alternateEndPointToJoinTo is endPoint; these are what Calculate and
        /// ShouldOfferUserChoice later compare the start against.
        /// </summary>
        internal static void AddExtrapolatedFinish(BravodexResult result, BravodexPoint endPoint, int toolId)
        {
            // The new ID is one more than the largest ID in Points and, below, in every Wall path,
            // so it matches neither set: IDs up to 40 in Points and 45 on a wall give 46. Points
            // and each Wall path's WallPoints must be non-empty for Max to succeed.
            int ZToBumpNewPointBy = result.Points.Max(a => a.ID) + 1;
            BravodexPoint pointToUseForExtrapolation = result.StartPoint;

            // Prefers the instance in Points that has the start's ID, then the first point of a
            // Wall path that starts with that ID, so the copied coordinates are the ones those
            // lists currently hold.
            BravodexPoint extrapolatedPointToUse = result.Points.Find(a => a.ID == pointToUseForExtrapolation.ID);
            if (extrapolatedPointToUse != null)
            {
                pointToUseForExtrapolation = extrapolatedPointToUse;
            }

            foreach (BravodexPath path in result.Paths)
            {
                if (path.PathType == BravodexPath.BravodexPathType.Wall)
                {
                    ZToBumpNewPointBy = Math.Max(path.WallPoints.Max(a => a.ID) + 1, ZToBumpNewPointBy);
                    if (path.WallPoints.First().ID == pointToUseForExtrapolation.ID)
                    {
                        pointToUseForExtrapolation = path.WallPoints.First(); // use the wall point instead
                    }
                }
            }


            int EndPointIndex = -1;
            // When endPoint is the last point, the new point comes 0.001 after it. Otherwise it
            // takes the midpoint with the following point and is inserted between the two:
            // timestamps 10 and 12 give 11. This places it between them in time as well as in the
            // list.
            double newPointTimestamp = endPoint.Timestamp + 0.001;
            if (result.Points.Last().ID != endPoint.ID)
            {
                // use the actual disconnection point, because we have extrapolated the flight path and not the walls.
                EndPointIndex = result.Points.IndexOf(endPoint);
                newPointTimestamp = (endPoint.Timestamp + result.Points[EndPointIndex + 1].Timestamp) / 2;
            }

            // A new array is built, so the new point does not share its coordinate array with the
            // point it copies.
            BravodexPoint newPoint = new BravodexPoint(
                new double[] { pointToUseForExtrapolation.XYZ[0], pointToUseForExtrapolation.XYZ[1], pointToUseForExtrapolation.XYZ[2] },
                BravodexPoint.BravodexPointTypeEnum.Default,
                ZToBumpNewPointBy);

            newPoint.Timestamp = newPointTimestamp;
            newPoint.IsExtrapolated = true;
            newPoint.ToolID = toolId;
            newPoint.IsVisible = true;

            if (EndPointIndex < 0)
            {
                result.Points.Add(newPoint);
            }
            else
            {
                result.Points.Insert(EndPointIndex + 1, newPoint);
            }

            result.alternateEndPointToJoinTo = endPoint;
            result.FinishPoint = newPoint;

            foreach (BravodexPath path in result.Paths)
            {
                if (path.PathType == BravodexPath.BravodexPathType.Arc || path.PathType == BravodexPath.BravodexPathType.Circle)
                {
                    path.RemoveArcPoints();
                }
            }

            // regenerate the paths from the ones followed so far.
            result.PathsFollowedOrder = result.Paths;
            // StartPoint and FinishPoint are switched to the rebuilt wall points with matching
            // IDs, so they refer to points held by the new paths rather than the old ones.
            result.Paths = new List<BravodexPath>();

            foreach (BravodexPath path in result.PathsFollowedOrder)
            {
                BravodexPath newPath = new BravodexPath(result, path);
                result.Paths.Add(newPath);

                if (path.PathType == BravodexPath.BravodexPathType.Wall)
                {
                    if (path.WallPoints[0].ID == result.StartPoint.ID)
                    {
                        result.StartPoint = (newPath.WallPoints[0]);   // replace with the new regen'd point
                    }
                    if (path.WallPoints.Last().ID == result.FinishPoint.ID)
                    {
                        result.FinishPoint = (newPath.WallPoints.Last());   // replace with the new regen'd point
                    }
                }
            }

            // add the flightPath line now we're finished
            BravodexPath previousPath = null;
            // Scans backwards for the last path that ends at endPoint and puts the LastLeg
            // directly after it: Insert at i + 1 when later paths exist, otherwise Add at the end.
            // If no path ends at endPoint, no LastLeg is added and LastLegPath keeps its old
            // value.
            for (int i = result.Paths.Count - 1; i >= 0; i--)
            {
                BravodexPath temp = result.Paths[i];
                if (temp.LastPoint.ID == endPoint.ID)
                {
                    BravodexPath finalPath = new BravodexPath(result, BravodexPath.BravodexPathType.LastLeg, endPoint, newPoint);
                    if (previousPath != null)
                    {
                        result.Paths.Insert(i + 1, finalPath);
                    }
                    else
                    {
                        result.Paths.Add(finalPath);
                    }
                    result.LastLegPath = finalPath;
                    break;
                }
                previousPath = temp;
            }
            result.FlightCompleted = true; // stops wall extrapolation
        }
    }
}
