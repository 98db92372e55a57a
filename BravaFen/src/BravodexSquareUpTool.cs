using BravaFen.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// BravodexSquareUpTool implements the algorithm to square up the corners of the room.
    /// After the room has been measured we will look at the points entered and determine where the corners of the room lay.
    /// Each successive vector from one corner to the next will be compared to determine the "turn" angle.  The corner will 
    /// be compared to a list of acceptable corners with the closest being picked.
    /// </summary>
    public class BravodexSquareUpTool : BravodexTool
    {
        #region Object (Internal)

        /// <summary>
        /// Value returned by Limit(); the base tool returns 0.
        /// </summary>
        internal const int DefaultLimit = 1200;

        internal override int Limit()
        {
            return DefaultLimit;
        }

        internal override bool ModifiesPoints()
        {
            return true;
        }

        /// <summary>
        /// Range (in degrees around 0, 90, 180 and -90) holds the amount that we can adjust the corner to fit
        /// one of the expected values.
        /// </summary>
        internal double Range = 5.0;

        /// <summary>
        /// Sectors holds a list of the acceptable corners as (lower bound, upper bound, snapped angle).
        /// </summary>
        internal List<Tuple<double, double, double>> Sectors = new List<Tuple<double, double, double>>();

        #endregion /* Object (Internal) */

        #region Object (Public)

        /// <summary>
        /// The constructor defaults the range to 5 degrees and creates
        /// the square up list.
        /// </summary>
        public BravodexSquareUpTool(double range = 5.0)
        {
            SetRange(range);
        }
        #endregion /* Object (Public) */

        #region SquareUp (Internal)

        /// <summary>
        /// SetRange stores the range and rebuilds the list of acceptable corners.
        /// </summary>
        internal void SetRange(double range)
        {
            Range = range;
            BuildSectors(Sectors, range);
        }

        /// <summary>
        /// BuildSectors creates the list of acceptable corners based upon a given range that is presented to the
        /// method.  The list holds allowed corners for 90 degree, 180 degree, -90 degree and 0 degree turns.
        /// </summary>
        internal static  void BuildSectors(List<Tuple<double, double, double>> squareUpList, double range)
        {
            // Cleared first so that rebuilding after SetRange replaces the sectors instead of
            // appending a second set.
            squareUpList.Clear();
            squareUpList.Add(new Tuple<double, double, double>(90 - range, 90 + range, 90));
            // A half turn is split into two sectors because wrapped angles land either just below
            // 180 or just above -180. With a range of 5 these are 175..180 and -180..-175, and
            // both snap to the same direction.
            squareUpList.Add(new Tuple<double, double, double>(180 - range, 180.0, 180.0));
            squareUpList.Add(new Tuple<double, double, double>(-180.0, -180 + range, -180.0));
            squareUpList.Add(new Tuple<double, double, double>(-90 - range, -90.0 + range, -90.0));
            // Order matters because FindSectorAngle takes the first match. With a range over 45
            // the sectors overlap and earlier entries win: with a range of 50, an angle of 45
            // falls in both 40..140 and -50..50 and snaps to 90.
            squareUpList.Add(new Tuple<double, double, double>(0.0 - range, 0.0 + range, 0.0));
        }
        #endregion /* SquareUp (Internal) */

        #region Object (Internal - Overrides)
        internal override string Describe()
        {
            return string.Format(StringTable.Lookup(15878), Range);
        }
        #endregion /* Object (Internal - Overrides) */

        #region Internal

        internal static BravodexSquareUpTool Parse(string[] csv)
        {

            // Only a command of exactly two fields supplies a range. Any other count, or a value
            // TryParse rejects, gives the default of 5 degrees.
            if (csv.Length == 2)
            {
                var range = 0.0;

                if (double.TryParse(csv[1], out range))
                {
                    return new BravodexSquareUpTool(range);
                }
            }

            return new BravodexSquareUpTool();
        }

        internal static double FindSectorAngle(List<Tuple<double, double, double>> squareUpList, double angle)
        {
            // NaN means no sector matched. Callers test IsNaN rather than a sentinel because 0 is
            // a valid snapped angle.
            var squareUp = double.NaN;

            foreach (var tuple in squareUpList)
            {
                // Both bounds are inclusive, so with a range of 5 an angle of exactly 95 still
                // snaps to 90.
                if (angle >= tuple.Item1 && angle <= tuple.Item2)
                {
                    squareUp = tuple.Item3;
                    break;
                }
            }

            return squareUp;
        }

        #endregion /* Internal */

        #region Calculate (Public)

        public override void Calculate(BravodexResult result)
        {
            List<Tuple<BravodexPoint, BravodexPoint>> wallAndTime;
            // Flat results are handed wholly to the SJS tool, which does its own rotations and
            // closing; the return skips everything below.
            if (result.IsFlat)
            {
                new BravodexSJSTool(null, this).Calculate(result);
                return;
            }
            wallAndTime = BravodexPath.GetSegments(result.Paths);
            bool flag = false;
            if (wallAndTime != null && wallAndTime.Count > 0)
            {
                // flag is true only when the wall path was already closed before rotation, and it
                // gates the final SquareUpPoints step.
                flag = ApplyRotations(result, wallAndTime);
            }

            // Close the last leg onto the start point.
            BravodexPath lastPath = result.Paths.Last();
            if (lastPath.PathType == BravodexPath.BravodexPathType.LastLeg)
            {
                BravodexPoint lastPoint = lastPath.m_Points.Last<BravodexPoint>();
                BravodexPoint startPoint = result.StartPoint;
                _ = result.FinishPoint;
                // Prefer the instance in Points with the start ID, so the coordinates copied are
                // the ones after rotation and shifting.
                BravodexPoint matchingPoint = result.Points.Find(point => point.ID == startPoint.ID);
                if (matchingPoint != null)
                {
                    startPoint = matchingPoint;
                }
                else
                {
                    // The loop does not break, so the last wall whose first wall point has the
                    // start ID wins.
                    foreach (BravodexPath path in result.Paths)
                    {
                        if (path.PathType == BravodexPath.BravodexPathType.Wall)
                        {
                            BravodexPoint firstWallPoint = path.WallPoints.First<BravodexPoint>();
                            if (firstWallPoint.ID == startPoint.ID)
                            {
                                startPoint = path.WallPoints.First<BravodexPoint>();
                            }
                        }
                    }
                }
                // Components are copied rather than the array assigned, so lastPoint keeps its own
                // array and later edits to the start point do not move it.
                for (int k = 0; k < 3; k++)
                {
                    lastPoint.XYZ[k] = startPoint.XYZ[k];
                }
            }
            if (flag)
            {
                // This runs after the last leg has been closed, so the closing step sees the
                // snapped end point.
                SquareUpPoints(result, wallAndTime);
            }
        }
        #endregion /* Calculate (Public) */

        #region SquareUp

        /// <summary>
        /// HasEnoughAlignment counts the walls whose turn from the longest wall falls within one of the acceptable corners
        /// and returns true when that count exceeds the given percentage of the default points.
        /// </summary>
        internal static bool HasEnoughAlignment(BravodexResult results, double squareUpRange, double squareUpPositioning)
        {
            int alignedCount = 0;
            try
            {
                List<Tuple<double, double, double>> list = new List<Tuple<double, double, double>>();
                BuildSectors(list, squareUpRange);
                List<Tuple<BravodexPoint, BravodexPoint>> wallTimeTuples = BravodexPath.GetSegments(results.Paths);
                // At least two walls are needed; the longest wall is the reference, and only the
                // others are counted.
                if (wallTimeTuples.Count > 1)
                {
                    // Every angle is measured against the longest wall, with its height dropped so
                    // only the plan heading counts.
                    var vectorNormal = FindLongestSegment(wallTimeTuples, out int index);
                    double[] principalVector = new double[] { vectorNormal[0], 
                        vectorNormal[1], 0.0 };
                    for (int i = index - 1; i >= 0; i--)
                    {
                        var tail = wallTimeTuples[i].Item2.XYZ;
                        var head = wallTimeTuples[i].Item1.XYZ;
                        var wallVector = QuaternionMath.SubtractVectors(tail, head);
                        // Z is zeroed so a sloping wall is compared by its plan direction alone.
                        wallVector[2] = 0.0;
                        // Converted to degrees because the sectors are built in degrees.
                        double angle = QuaternionMath.WrappedAngleDifference(principalVector, wallVector) * 180.0 / Math.PI;
                        if (!double.IsNaN(FindSectorAngle(list, angle)))
                        {
                            alignedCount++;
                        }
                    }
                    for (int i = index + 1; i < wallTimeTuples.Count; i++)
                    {
                        double[] tail = wallTimeTuples[i].Item2.XYZ;
                        var head = wallTimeTuples[i].Item1.XYZ;
                        var wallVector = QuaternionMath.SubtractVectors(tail, head);
                        wallVector[2] = 0.0;
                        double angle = QuaternionMath.WrappedAngleDifference(principalVector, wallVector) * 180.0 / Math.PI;
                        if (!double.IsNaN(FindSectorAngle(list, angle)))
                        {
                            alignedCount++;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // The threshold is a percentage of the Default points, not of the walls. With 20
            // default points and 50, more than 10 aligned walls are needed; the test is strictly
            // greater. Any exception above leaves the count reached so far.
            double threshold = results.Points.Count<BravodexPoint>(point => point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default) * squareUpPositioning / 100.0;
            return (alignedCount > threshold);
        }
        
        /// <summary>
        /// ApplyRotations takes the pathway of walls and rotates the walls before and after the longest wall so that
        /// each turn snaps to the closest acceptable corner.  The points are then shifted so that the first point at the
        /// origin stays there.  Returns true when the path of walls is closed.
        /// </summary>
        internal bool ApplyRotations(BravodexResult results, List<Tuple<BravodexPoint, BravodexPoint>> wallTimeTuples)
        {
            bool result = false;
            try
            {
                // Start by picking the first good point that sits at the origin
                int correctZIndex = 0;
                // Falls back to index 0 when no Default or IgnorePoint point sits exactly at the
                // origin; the test is an exact zero norm.
                for (int i = 0; i < results.Points.Count; i++)
                {
                    if (results.Points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint || results.Points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
                    {
                        if (QuaternionMath.Norm(results.Points[i].XYZ) == 0.0)
                        {
                            correctZIndex = i;
                            break;
                        }
                    }
                }
                // The gap between the first wall's start and the last wall's end is taken before
                // any rotation. Under 0.001 the path counts as closed.
                var sumOfWalls = QuaternionMath.SubtractVectors(wallTimeTuples.First().Item1.XYZ, wallTimeTuples.Last().Item2.XYZ);
                if (QuaternionMath.Norm(sumOfWalls) < 0.001)
                {
                    result = true;
                }

                // Find the wall in the path with the greatest horizontal length.  This is our principal leg for squaring up
                var prinicpalWallResults = FindLongestSegment(wallTimeTuples, out int principalWallIndex);
                // The principal wall is flattened to the plan, and it is never rotated itself.
                double[] principalWallVector = new double[] { prinicpalWallResults[0], prinicpalWallResults[1], 0.0 };

                // Rotate the walls before the principal wall so that each turn snaps to an acceptable corner
                for (int i = principalWallIndex - 1; i >= 0; i--)
                {
                    double[] tailDownstream = wallTimeTuples[i].Item2.XYZ;
                    double[] headDownstream = wallTimeTuples[i].Item1.XYZ;
                    double[] vectorDownstream = QuaternionMath.SubtractVectors(tailDownstream, headDownstream);
                    vectorDownstream[2] = 0.0;
                    double angle = QuaternionMath.WrappedAngleDifference(principalWallVector, vectorDownstream) * 180.0 / Math.PI;
                    // Uses this tool's Sectors, built from Range, rather than a range passed in.
                    var squareUpDownstream = FindSectorAngle(Sectors, angle);

                    if (!double.IsNaN(squareUpDownstream))
                    {
                        var index = results.Points.IndexOf(wallTimeTuples[i].Item2);
                        // The wall is turned by the difference from the snapped corner. For an
                        // angle of 93 and a snap of 90 it turns 3 degrees; the quaternion (cos h,
                        // 0, 0, sin h) with h as half the angle turns about Z.
                        double radians = ((angle - squareUpDownstream) * Math.PI / 180.0);
                        var vectorQ = new double[4]
                        {
                        Math.Cos(radians / 2.0), 0.0,0.0,Math.Sin(radians / 2.0)
                        };
                        // Walking outward from the principal wall and turning about each wall's
                        // tail carries all earlier points with it. Index - 1 leaves the tail point
                        // fixed; if IndexOf returns -1 the index is negative and nothing moves.
                        RotatePrecedingPoints(tailDownstream, vectorQ, index - 1, results.Points);
                    }
                }

                // Then rotate the walls after the principal wall in the same way
                for (int i = principalWallIndex+1; i < wallTimeTuples.Count; i++)
                {
                    double[] tailDownstream = wallTimeTuples[i].Item2.XYZ;
                    double[] headDownstream = wallTimeTuples[i].Item1.XYZ;
                    double[] vectorDownstream = QuaternionMath.SubtractVectors(tailDownstream, headDownstream);
                    vectorDownstream[2] = 0.0;
                    double angle = QuaternionMath.WrappedAngleDifference(principalWallVector, vectorDownstream) * 180.0 / Math.PI;
                    var squareUpDownstream = FindSectorAngle(Sectors, angle);

                    if (!double.IsNaN(squareUpDownstream))
                    {
                        // After the principal wall the pivot is the wall's head, and points from
                        // the one after the head onward are turned.
                        var index = results.Points.IndexOf(wallTimeTuples[i].Item1);
                        double radians = ((angle - squareUpDownstream) * Math.PI / 180.0);
                        var vectorQ = new double[4]
                        {
                        Math.Cos(radians / 2.0), 0.0,0.0,Math.Sin(radians / 2.0)
                        };
                        // Later walls read the XYZ arrays already moved by earlier turns, so each
                        // angle is measured on the updated path.
                        RotateFollowingPoints(headDownstream, vectorQ, index + 1, results.Points);
                    }
                }

                // Then move the reference point to the start and shift the other points so the chosen point is at the origin
                BravodexPoint referencePoint = null;
                // Hidden points are shifted so the chosen point becomes the origin. Visible points
                // are not shifted, and the last visible one becomes the reference point.
                for (int i = 0; i < results.Points.Count; i++)
                {
                    if (i != correctZIndex)
                    {
                        if (results.Points[i].IsVisible)
                        {
                            referencePoint = results.Points[i];
                        }
                        else
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                results.Points[i].XYZ[j] -= results.Points[correctZIndex].XYZ[j];
                            }
                        }
                    }
                }
                // A fresh zero array puts the chosen point exactly at the origin after the others
                // have been shifted by its old value.
                results.Points[correctZIndex].XYZ = new double[3];

                if (referencePoint != null)
                {
                    // Copied by component so the reference point does not share the start point's
                    // array. An exception anywhere above returns whatever closed flag was set.
                    referencePoint.XYZ[0] = results.StartPoint.XYZ[0];
                    referencePoint.XYZ[1] = results.StartPoint.XYZ[1];
                    referencePoint.XYZ[2] = results.StartPoint.XYZ[2];
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

       /// <summary>
       /// SquareUpPoints makes sure that the path will line up as one closed loop of measured walls.
       /// </summary>
        internal  void SquareUpPoints(BravodexResult results, List<Tuple<BravodexPoint, BravodexPoint>> wallTimeTuples)
        {
            // The choice is made on EffectiveType, so a path counts as a wall by its effective
            // type, not by PathType.
            if (results.Paths.Find(node => node.EffectiveType == BravodexPath.BravodexPathType.Wall) != null)
            {
                SquareUpToWall(results, wallTimeTuples);
            }
            else
            {
                SquareUpSegment(results, wallTimeTuples);
            }
        }

        /// <summary>
        /// SquareUpSegment closes a path without walls.  Working back from the last default point it looks for a leg that
        /// crosses the closing direction at a usable angle (between 12 and 168 degrees), projects the crossing point and spreads
        /// the offset over the points of that leg.  The remaining gap between the finish and the start is then spread over the
        /// points up to the finish and the points after the finish are moved by the whole amount.
        /// </summary>
        internal void SquareUpSegment(BravodexResult results, List<Tuple<BravodexPoint, BravodexPoint>> wallTimeTuples)
        {
            try
            {
                var startPoint = wallTimeTuples.First().Item1;
                var finishPoint = wallTimeTuples.Last().Item2;
                double[] startXYZ = startPoint.XYZ;
                double[] finishXYZ = finishPoint.XYZ;
                // Only Default points strictly between the start and finish times are used. If
                // there are none, Last() throws and the catch leaves the points as they are.
                var insidePoints = results.Points.FindAll(pnt => pnt.Timestamp > startPoint.Timestamp && pnt.Timestamp < finishPoint.Timestamp && pnt.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                double[] lastXYZ = insidePoints.Last().XYZ;
                double[] currentXYZ = lastXYZ;
                double[] previousXYZ = null;
                double previousTime = 0.0;
                double cutoffTime = insidePoints.Last().Timestamp;
                double[] crossingPoint = null;
                // The search starts with the leg that ends at the last inside point and walks
                // backwards.
                int index = insidePoints.Count - 2;

                // Walk back through the points until a leg crosses the closing direction at a usable angle
                while (crossingPoint == null && index >= 0)
                {
                    previousXYZ = insidePoints[index].XYZ;
                    previousTime = insidePoints[index].Timestamp;
                    var legVector = QuaternionMath.Normalize(DeviceGeometryExtensions.ToPlanarXY(QuaternionMath.SubtractVectors(currentXYZ, previousXYZ)));
                    // The closing direction runs from the finish to the last inside point and
                    // stays the same for every leg tried.
                    var closingVector = QuaternionMath.Normalize(DeviceGeometryExtensions.ToPlanarXY(QuaternionMath.SubtractVectors(lastXYZ, finishXYZ)));
                    legVector[2] = 0.0;
                    closingVector[2] = 0.0;
                    var legOrigin = new double[] { previousXYZ[0], previousXYZ[1], 0.0 };
                    var startOrigin = new double[] { startXYZ[0], startXYZ[1], 0.0 };
                    // The dot product of the two unit vectors gives the angle between them. Legs
                    // within 12 degrees of parallel are skipped because the crossing would be
                    // unstable. A dot product rounding past 1 makes Acos return NaN, which fails
                    // the test.
                    var diff = Math.Abs(Math.Acos(legVector[0] * closingVector[0] + legVector[1] * closingVector[1]) * 180.0 / Math.PI);
                    if (diff > 12.0 && diff < 168.0)
                    {
                        crossingPoint = Geometry.ProjectAlongDirection(legOrigin, legVector, startOrigin, closingVector);
                    }
                    else
                    {
                        crossingPoint = null;
                    }
                    if (crossingPoint == null)
                    {
                        // Step back one leg; cutoffTime always marks the end time of the leg now
                        // being tried.
                        currentXYZ = previousXYZ;
                        cutoffTime = previousTime;
                        index--;
                    }
                }

                if (crossingPoint == null)
                {
                    return;
                }

                // The crossing keeps the height of the leg end, so only the plan position is
                // corrected.
                crossingPoint[2] = currentXYZ[2];
                var offset = QuaternionMath.SubtractVectors(currentXYZ, crossingPoint);
                var partialSums = new List<double>();

                // Spread the offset over the leg in proportion to the distance travelled
                var legPoints = results.Points.FindAll(pnt => pnt.Timestamp > previousTime && pnt.Timestamp <= cutoffTime);
                double totalLength = 0.0;
                double[] lastPosition = previousXYZ;
                foreach (var point in legPoints)
                {
                    totalLength += QuaternionMath.Norm(QuaternionMath.SubtractVectors(point.XYZ, lastPosition));
                    partialSums.Add(totalLength);
                    lastPosition = point.XYZ;
                }
                int sumIndex = 0;
                foreach (var point in legPoints)
                {
                    // Each point moves by its share of the distance along the leg. For pieces of
                    // 1, 1 and 2 the ratios are 0.25, 0.5 and 1, so the last point moves the full
                    // amount and joins the points moved below. A zero-length leg gives NaN ratios.
                    var ratio = partialSums[sumIndex++] / totalLength;
                    for (int j = 0; j < 3; j++)
                    {
                        point.XYZ[j] -= offset[j] * ratio;
                    }
                }
                foreach (var point in results.Points.FindAll(pnt => pnt.Timestamp > cutoffTime && pnt.Timestamp <= finishPoint.Timestamp))
                {
                    for (int j = 0; j < 3; j++)
                    {
                        point.XYZ[j] -= offset[j];
                    }
                }

                // Now spread the gap between the finish and the start over the points after the cutoff
                offset = QuaternionMath.SubtractVectors(finishXYZ, startXYZ);
                partialSums.Clear();
                var closingPoints = results.Points.FindAll(pnt => pnt.Timestamp > cutoffTime && pnt.Timestamp <= finishPoint.Timestamp);
                double closingLength = 0.0;
                // Measuring starts from currentXYZ, the leg end that has already been moved.
                lastPosition = currentXYZ;
                foreach (var point in closingPoints)
                {
                    closingLength += QuaternionMath.Norm(QuaternionMath.SubtractVectors(point.XYZ, lastPosition));
                    partialSums.Add(closingLength);
                    lastPosition = point.XYZ;
                }
                sumIndex = 0;
                foreach (var point in closingPoints)
                {
                    var ratio = partialSums[sumIndex++] / closingLength;
                    for (int j = 0; j < 3; j++)
                    {
                        point.XYZ[j] -= offset[j] * ratio;
                    }
                }
                // Points after the finish keep their shape and move by the whole remaining gap.
                foreach (var point in results.Points.FindAll(pnt => pnt.Timestamp > finishPoint.Timestamp))
                {
                    for (int j = 0; j < 3; j++)
                    {
                        point.XYZ[j] -= offset[j];
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// SquareUpToWall works back from the last wall to find a pair of walls that meet at a usable angle (between 12 and 168
        /// degrees), projects where the earlier wall meets the direction from the start and spreads the resulting offset over the
        /// points between that wall and the end of the path.  The points after the end are moved by the datum vector.
        /// </summary>
        internal void SquareUpToWall(BravodexResult results, List<Tuple<BravodexPoint, BravodexPoint>> wallTimeTuples)
        {
            var firstWall = wallTimeTuples.First().Item1;
            var lastWall = wallTimeTuples.Last().Item2;
            // The datum vector runs from the last wall's end back to the first wall's start, in
            // plan only.
            var datumWallVectorXYZ = DeviceGeometryExtensions.ToPlanarXY(QuaternionMath.SubtractVectors(firstWall.XYZ, lastWall.XYZ));
            Tuple<BravodexPoint, BravodexPoint> firstTail = null;
            Tuple<BravodexPoint, BravodexPoint> firstHead = null;
            double[] firstVector = null;
            double[] secondVector = null;
            double[] maximumprobablePoint = null;

            // The loop stops at i > 0 so that i - 1 is always valid. firstTail and firstHead keep
            // the pair that was found.
            for (int i = wallTimeTuples.Count - 1; i > 0; i--)
            {
                firstTail = wallTimeTuples[i - 1];
                firstVector = QuaternionMath.Normalize(DeviceGeometryExtensions.ToPlanarXY(QuaternionMath.SubtractVectors(firstTail.Item2.XYZ, firstTail.Item1.XYZ)));
                firstHead = wallTimeTuples[i];
                secondVector = QuaternionMath.Normalize(DeviceGeometryExtensions.ToPlanarXY(QuaternionMath.SubtractVectors(firstHead.Item2.XYZ, firstHead.Item1.XYZ)));
                var diff = Math.Abs(Math.Acos(firstVector[0] * secondVector[0] + firstVector[1] * secondVector[1]) * 180.0 / Math.PI);
                // Walls within 12 degrees of parallel or opposite are skipped because their
                // crossing would be unstable.
                if (diff > 12.0 && diff < 168.0)
                {
                    maximumprobablePoint = Geometry.ProjectAlongDirection(
                        DeviceGeometryExtensions.ToPlanarXY(firstTail.Item1.XYZ), firstVector, DeviceGeometryExtensions.ToPlanarXY(firstWall.XYZ), secondVector);
                    if (maximumprobablePoint != null)
                    {
                        break;
                    }
                }
            }

            if (maximumprobablePoint == null)
            {
                return;
            }

            // This becomes the offset from the projected crossing to the end of the earlier wall.
            maximumprobablePoint = DeviceGeometryExtensions.ToPlanarXY(QuaternionMath.SubtractVectors(firstTail.Item2.XYZ, maximumprobablePoint));
            var pointsToMove = results.Points.FindAll(pnt => pnt.Timestamp >= firstTail.Item2.Timestamp && pnt.Timestamp < lastWall.Timestamp);
            var pointsToIgnore = results.Points.FindAll(point => point.Timestamp >= lastWall.Timestamp);
            foreach (var point in pointsToMove)
            {
                var distX = QuaternionMath.Norm(DeviceGeometryExtensions.ToPlanarXY(QuaternionMath.SubtractVectors(point.XYZ, firstTail.Item2.XYZ)));
                var distF = QuaternionMath.Norm(DeviceGeometryExtensions.ToPlanarXY(QuaternionMath.SubtractVectors(point.XYZ, firstWall.XYZ)));
                // The weights are blended by distance. Near the earlier wall's end scaleF is close
                // to 1 and the point takes the crossing offset; near the first wall scaleX is
                // close to 1 and it takes the datum. With distX 1 and distF 3 the weights are 0.75
                // and 0.25.
                var scaleF = distF / (distX + distF);
                var scaleX = distX / (distX + distF);
                var adjust = QuaternionMath.AddVectors(QuaternionMath.ScaleVector(maximumprobablePoint, -scaleF), QuaternionMath.ScaleVector(datumWallVectorXYZ, scaleX));
                point.XYZ = QuaternionMath.AddVectors(point.XYZ, adjust);
            }

            // Points from the last wall's end onward move by the whole datum vector.
            foreach (var point in pointsToIgnore)
            {
                point.XYZ = QuaternionMath.AddVectors(point.XYZ, datumWallVectorXYZ);
            }
        }

        /// <summary>
        /// RotateFollowingPoints applies the rotation transform to the measured points from the given index onwards (we rotate
        /// around the head of the wall), stopping at the first visible point.
        /// </summary>
        internal static void RotateFollowingPoints(double[] origin, double[] rotationQuaternion, int Index, List<BravodexPoint> points)
        {
            if (Index >= 0)
            {
                int index = Index;
                while (index < points.Count)
                {
                    // The walk stops at the first visible point, so only the hidden points up to
                    // the next visible one are turned.
                    if (points[index].IsVisible)
                    {
                        break;
                    }
                    // The rotation is about origin: subtract it, rotate, then add it back.
                    double[] workingQuaternion = QuaternionMath.RotateVector(QuaternionMath.SubtractVectors(points[index].XYZ, origin), rotationQuaternion, true);
                    if (points[index].Quat != null)
                    {
                        // The point's orientation is turned by the same quaternion so it stays
                        // consistent with its new position.
                        points[index].Quat = QuaternionMath.Multiply(rotationQuaternion, points[index].Quat);
                    }
                    var result = QuaternionMath.AddVectors(workingQuaternion, origin);
                    for (int i = 0; i < 3; i++)
                    {
                        points[index].XYZ[i] = result[i];
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// RotatePrecedingPoints applies the rotation transform to the measured points up to and including the given index
        /// (we rotate around the tail of the wall).
        /// </summary>
        internal static  void RotatePrecedingPoints(double[] origin, double[] rotationQuaternion, int Index, List<BravodexPoint> points)
        {
            if (Index >= 0)
            {
                int index = 0;
                // Every point from index 0 through Index is turned, with no stop at visible
                // points.
                while (index <= Index)
                {
                    double[] workingQuaternion = QuaternionMath.RotateVector(QuaternionMath.SubtractVectors(points[index].XYZ, origin), rotationQuaternion, true);
                    if (points[index].Quat != null)
                    {
                        points[index].Quat = QuaternionMath.Multiply(rotationQuaternion, points[index].Quat);
                    }
                    var result = QuaternionMath.AddVectors(workingQuaternion, origin);
                    for (int i = 0; i < 3; i++)
                    {
                        points[index].XYZ[i] = result[i];
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// FindLongestSegment returns the vector of the longest horizontal wall and its index in the list of walls
        /// </summary>
        internal static  double[] FindLongestSegment(List<Tuple<BravodexPoint, BravodexPoint>> wallAndTime, out int index)
        {
            // Starting at MinValue means the first wall is always taken. Ties keep the earliest
            // wall, and an empty list returns null with index -1.
            double maxLength = double.MinValue;
            double[] result = null;
            double length;
            int position = 0;
            index = -1;
            foreach (Tuple<BravodexPoint, BravodexPoint> listItem in wallAndTime)
            {
                double[] v = QuaternionMath.SubtractVectors(listItem.Item2.XYZ, listItem.Item1.XYZ);
                // Length counts only X and Y, so the longest wall is longest in plan.
                length = Math.Sqrt((v[0] * v[0]) + (v[1] * v[1]));
                if (length > maxLength)
                {
                    maxLength = length;
                    index = position;
                    result = v;
                }
                position++;
            }
            return result;
        }
        #endregion
    }
}
