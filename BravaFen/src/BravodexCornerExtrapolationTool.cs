/*
 * Cuts a corner between two recorded points A and B. The line from A2 into A and the line from B
 * out to B2 are extended, a new point goes midway between their closest points, and A and B become
 * ignored points. The tool holds the four points only as references, and Calculate looks each one
 * up again by ID in the result's current Points, so constructors may pass points that carry just
 * an ID. Calculate also updates the paths that held A or B and marks them with TraceNotAllowed.
 * RemoveIgnoresForSquareingUp later clears the ignored flags it set on the internal points.
 */
using BravaFen.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    /// <summary>
    /// Replaces the two points either side of a corner with a single extrapolated point,
    /// where the lines leading into the corner meet.
    /// </summary>
    public class BravodexCornerExtrapolationTool : BravodexTool
    {
        private const int MaxLimit = 100;

        /// <summary>
        /// A and B are the two points being replaced; A2 and B2 are the neighbours that fix the
        /// direction of the incoming and outgoing lines.
        /// </summary>
        internal BravodexPoint PointA;
        internal BravodexPoint PointB;
        internal BravodexPoint PointA2;
        internal BravodexPoint PointB2;

        internal override int Limit()
        {
            return MaxLimit;
        }

        internal BravodexCornerExtrapolationTool()
        { }

        public BravodexCornerExtrapolationTool(BravodexPoint pointA, BravodexPoint pointB, BravodexPoint pointA2, BravodexPoint pointB2)
        {
            this.PointA = pointA;
            this.PointB = pointB;

            this.PointA2 = pointA2;
            this.PointB2 = pointB2;
        }

        /// <summary>
        /// When flight points are flagged, a FlightPoint A or B is first moved to the nearest
        /// Default point before or after it in time. A2 is then the last Default point earlier than
        /// A, and B2 the first Default point later than B. FindLast and Find give null when none
        /// exists, while First throws when no Default point follows a flight-point B.
        /// </summary>
        public BravodexCornerExtrapolationTool(BravodexPoint pointA, BravodexPoint pointB, BravodexResult result)
        {
            this.PointA = pointA;
            this.PointB = pointB;

            List<BravodexPoint> points = result.Points;

            // try to increment A and B if they are flight points, to find the default points around them
            if (result.FlagFlightPoints)
            {
                if (this.PointA.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint)
                {
                    PointA = points.FindLast(a => a.Timestamp < this.PointA.Timestamp && a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default);
                }
                if (this.PointB.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint)
                {
                    PointB = points.First(a => (a.Timestamp > this.PointB.Timestamp && a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default));
                }
            }

            PointA2 = this.PointA == null ? null : points.FindLast(a => (a.Timestamp < this.PointA.Timestamp && a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default));
            PointB2 = points.Find(a => (a.Timestamp > this.PointB.Timestamp && a.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default));
        }

        /// <summary>
        /// A null point is written as 0. The four IDs appear in the order A, B, A2, B2, the same
        /// order in which the five-entry form of CreateCornerToolFromArgs reads them after its
        /// first entry.
        /// </summary>
        internal override string Describe()
        {
            int pAID = PointA != null ? PointA.ID : 0;
            int pBID = PointB != null ? PointB.ID : 0;
            int p2AID = PointA2 != null ? PointA2.ID : 0;
            int p2BID = PointB2 != null ? PointB2.ID : 0;

            return string.Format("CornerExTool{0},{1},{2},{3}", pAID, pBID, p2AID, p2BID);
        }

        /// <summary>
        /// Three entries give the IDs of A and B, which must match internal points; the neighbours
        /// are then found by the result-based constructor. Five entries give all four IDs directly
        /// and create points that carry only an ID, which is enough because Calculate resolves
        /// every point by ID. Any other shape, an unparsable ID or an unknown internal point
        /// returns null.
        /// </summary>
        internal static BravodexCornerExtrapolationTool CreateCornerToolFromArgs(string[] variables, BravodexResult r)
        {
            if (variables.Length == 3
                && int.TryParse(variables[1], out int pointAID)
                && int.TryParse(variables[2], out int pointBID))
            {
                BravodexInternalPoint mA = r.InternalPoints.Find(a => (a.ID == pointAID));
                BravodexInternalPoint mB = r.InternalPoints.Find(a => (a.ID == pointBID));
                if (mA != null && mB != null)
                {
                    return new BravodexCornerExtrapolationTool(new BravodexPoint(mA), new BravodexPoint(mB), r);
                }
            }
            if (variables.Length == 5
                && int.TryParse(variables[1], out int pointAID2)
                && int.TryParse(variables[2], out int pointBID2)
                && int.TryParse(variables[3], out int pointA2ID2)
                && int.TryParse(variables[4], out int pointB2ID2))
            {
                BravodexPoint pA = new BravodexPoint();
                pA.ID = pointAID2;
                BravodexPoint pA2 = new BravodexPoint()
                {
                    ID = pointA2ID2
                };
                BravodexPoint pB = new BravodexPoint()
                {
                    ID = pointBID2
                };
                BravodexPoint pB2 = new BravodexPoint()
                {
                    ID = pointB2ID2
                };
                return new BravodexCornerExtrapolationTool(pA, pB, pA2, pB2);
            }

            return null;
        }

        /// <summary>
        /// A and B must both be found in Points at an index above 0. Otherwise IsActive is set and
        /// the method returns, having changed nothing but the TraceNotAllowed marks. A2 and B2 must
        /// also be found by ID, or no point is added.
        /// </summary>
        public override void Calculate(BravodexResult result)
        {
            BravodexPath pathWithPointA = null;
            BravodexPath pathWithPointB = null;

            if (result.Paths.Count > 0)
            {
                // Only the first path containing each point is kept for the updates below, but
                // every path that contains either point gets TraceNotAllowed.
                foreach (BravodexPath path in result.Paths)
                {
                    bool a = path.ContainsPoint(PointA);
                    bool b = path.ContainsPoint(PointB);

                    if (a && pathWithPointA == null)
                    {
                        pathWithPointA = path;
                    }
                    if (b && pathWithPointB == null)
                    {
                        pathWithPointB = path;
                    }
                    if (a || b)
                    {
                        path.TraceNotAllowed();
                    }
                }
            }

            // Any exception inside is swallowed, so Calculate returns normally, and whatever it
            // had already changed, such as an inserted point, stays in place.
            try
            {
                List<BravodexPoint> points = result.Points;

                // find the index so we can iterate accordingly
                int indexPointA = points.FindIndex(a => a.ID == PointA.ID);
                int indexPointB = points.FindIndex(a => a.ID == PointB.ID);
                if (indexPointA < 1 || indexPointB < 1)
                {
                    IsActive = true;
                    return;
                }

                // A is always the earlier of the two in Points, and the new point goes directly
                // after it.
                int firstIndex = Math.Min(indexPointA, indexPointB);
                int secondIndex = Math.Max(indexPointA, indexPointB);

                BravodexPoint A = points[firstIndex];
                BravodexPoint B = points[secondIndex];

                // find points that we are going to have to extrapolate from
                BravodexPoint A2 = null;
                BravodexPoint B2 = null;
                if (PointA2 != null)
                {
                    A2 = points.Find(a => a.ID == this.PointA2.ID);
                }
                if (PointB2 != null)
                {
                    B2 = points.Find(a => a.ID == this.PointB2.ID);
                }

                // A2Norm is the unit direction of the line arriving at A, and B2Norm that of the
                // line leaving B. With cross normal to both, d and e are the closest-point
                // parameters of two lines in 3D. The midpoint of the two closest points is used
                // because skew lines need not meet. For example, A2 (0,0,0), A (1,0,0), B (2,1,0)
                // and B2 (2,2,0) give d = 1 and e = -1, both contact points at (2,0,0), and a
                // corner at (2,0,0).
                if (A2 != null && B2 != null)
                {
                    // take normals
                    double[] A2Norm = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(A.XYZ, A2.XYZ));
                    double[] B2Norm = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(B2.XYZ, B.XYZ));

                    // get cross products
                    double[] cross = QuaternionMath.Cross(A2Norm, B2Norm);
                    double[] cross2 = QuaternionMath.Cross(A2Norm, cross);
                    double[] cross4 = QuaternionMath.Cross(B2Norm, cross);

                    // use both to come up with contact point 
                    double d = QuaternionMath.Dot(QuaternionMath.SubtractVectors(B.XYZ, A.XYZ), cross4) / QuaternionMath.Dot(A2Norm, cross4);
                    // When the two lines are parallel, cross is zero and both denominators are
                    // zero, so d and e come out as NaN or infinity rather than throwing.
                    double e = QuaternionMath.Dot(QuaternionMath.SubtractVectors(A.XYZ, B.XYZ), cross2) / QuaternionMath.Dot(B2Norm, cross2);

                    // contact points
                    double[] contact1 = QuaternionMath.AddVectors(A.XYZ, QuaternionMath.ScaleVector(A2Norm, d));

                    double[] contact2 = QuaternionMath.AddVectors(B.XYZ, QuaternionMath.ScaleVector(B2Norm, e));

                    double[] newXYZ = new double[3];
                    // find point in between contact points
                    for (int i = 0; i < 3; i++)
                    {
                        newXYZ[i] = (contact1[i] + contact2[i]) / 2;
                    }
                    // The timestamp is the midpoint of A and B, so the new point falls between
                    // them in time.
                    double newTimestamp = (A.Timestamp + B.Timestamp) / 2;

                    // The ID is one above the current maximum in Points. GroundXYZ is the same
                    // position with z set to 0, and the orientation is taken from A.
                    BravodexPoint extrapolatedFlightPoint = new BravodexPoint()
                    {
                        BravodexPointType = BravodexPoint.BravodexPointTypeEnum.Default,
                        XYZ = newXYZ,
                        GroundXYZ = new double[] { newXYZ[0], newXYZ[1], 0 },
                        Timestamp = newTimestamp,
                        ID = result.Points.Max(a => a.ID) + 1,
                        Quat = A.Quat,
                        IsExtrapolated = true,
                        ToolID = InstanceId
                    };

                    if (A.HasWarnings || B.HasWarnings) extrapolatedFlightPoint.HasWarnings = true;

                    int indexToSet = firstIndex + 1;

                    // Inserted straight after A, so Points holds the new point between A and B.
                    result.Points.Insert(indexToSet, extrapolatedFlightPoint);

                    // A and B stay in Points but are marked IgnorePoint, and their internal points
                    // are flagged as ignored; RemoveIgnoresForSquareingUp undoes only the internal
                    // flags.
                    A.BravodexPointType = BravodexPoint.BravodexPointTypeEnum.IgnorePoint;
                    B.BravodexPointType = BravodexPoint.BravodexPointTypeEnum.IgnorePoint;

                    BravodexInternalPoint internalA = result.InternalPoints.Find(a => a.ID == A.ID);
                    if (internalA != null)
                    {
                        internalA.IsIgnored = true;
                    }

                    BravodexInternalPoint internalB = result.InternalPoints.Find(a => a.ID == B.ID);
                    if (internalB != null)
                    {
                        internalB.IsIgnored = true;
                    }

                    // Either path may be null when no path held the point; only the
                    // paths that were found are updated.
                    pathWithPointA?.m_PointsPause.Remove(A);
                    pathWithPointB?.m_PointsPause.Remove(B);
                    // When A and B lie on the same path, the point is inserted only once, so that
                    // path does not receive it twice.
                    if (pathWithPointA == pathWithPointB)
                    {
                        pathWithPointA?.InsertPointByTimestamp(extrapolatedFlightPoint);
                    }
                    else
                    {
                        pathWithPointA?.InsertPointByTimestamp(extrapolatedFlightPoint);
                        pathWithPointB?.InsertPointByTimestamp(extrapolatedFlightPoint);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds the internal points by the IDs of A and B and clears IsIgnored on them; the
        /// IgnorePoint type set on the entries in Points is left as it is.
        /// </summary>
        internal void RemoveIgnoresForSquareingUp(BravodexResult result)
        {
            int IDA = PointA != null ? PointA.ID : 0;
            int IDB = PointB != null ? PointB.ID : 0;

            BravodexInternalPoint internalA = result.InternalPoints.Find(a => a.ID == IDA);
            BravodexInternalPoint internalB = result.InternalPoints.Find(a => a.ID == IDB);
            if (internalA != null) internalA.IsIgnored = false;
            if (internalB != null) internalB.IsIgnored = false;
        }
    }
}
