/*
 * Computes the area enclosed by a result's ordered points and flags places where the outline
 * crosses itself. The constructor checks whether the first and last segments cross. It passes the
 * area of the triangle between that crossing and the end points to Geometry.ComputePolygonArea. It
 * then turns each point returned by DetectPolygonCrossover into a ShapeCrossover warning.
 * DetectPolygonCrossover runs a Bentley-Ottmann sweep and discards crossings that only close the
 * shape or form a tiny loop.
 */
using BravaFen.BentleyOttmann;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaFen
{
    public class BravodexPolygonAreaResult : BravodexSpecificResult
    {
        /// <summary>
        /// Crossings whose segment Ids lie within this many indices of each other, either way
        /// round, are tested as possible small loops instead of being accepted at once.
        /// </summary>
        internal static int MaxIndexSpan = 5;
        /// <summary>
        /// Largest distance in projected coordinates that a small loop's points may lie from the
        /// crossing for the loop to be dropped.
        /// </summary>
        internal static double MaxDistanceTolerance = 0.004;
        public double Area; // m^2

        public BravodexPolygonAreaResult()
        {
            Area = 0;
        }

        internal BravodexPolygonAreaResult(BravodexResult inResult)
        {
            List<BravodexPoint> points = BravodexPath.GetOrderedPoints(inResult.Paths);

            // Fewer than 3 points enclose nothing; returning here also keeps
            // FindFirstLastPointIsDuplicate from indexing past the end of a shorter list.
            if (points.Count < 3)
            {
                Area = 0;
                return;
            }

            double[] duplicatePoint = FindFirstLastPointIsDuplicate(points);
            List<BravodexPoint> intersectPoints = DetectPolygonCrossover(points);

            double interpolateArea = 0;
            if (duplicatePoint != null)
            {
                double[] P1 = duplicatePoint;
                double[] P2 = points.First().ProjXYZ;
                double[] P3 = points.Last().ProjXYZ;
                // Shoelace formula for the triangle between the crossing and the first and last
                // points: crossing (0,0), first (2,0) and last (0,2) give |0 + 0 + 2 * (0 - 2)| /
                // 2 = 2.
                interpolateArea = Math.Abs(P1[0] * (P3[1] - P2[1]) + P3[0] * (P2[1] - P1[1]) + P2[0] * (P1[1] - P3[1])) / 2.0;
            }
            Area = Geometry.ComputePolygonArea(points, interpolateArea);

            // Every warning carries the timestamp and step index of the result's last internal
            // point.
            foreach (var pnt in intersectPoints)
            {
                if (pnt.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint)
                {
                    // A crossing on a flight point is reported on the next default point with a
                    // higher ID; if no such point exists it is reported on the flight point itself.
                    BravodexPoint flightPoint = points.Find(pnt1 => pnt1.ID > pnt.ID && pnt1.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default) ?? pnt;
                    Warnings.Add(new BravodexWarning()
                    {
                        PointID = flightPoint.ID,
                        WarningType = BravodexWarning.BravodexWarningType.ShapeCrossover,
                        LevelDetail = 4,
                        Level = BravodexWarning.WarningLevel.Warning,
                        Timestamp = inResult.InternalPoints.Last().Timestamp,
                        Step = inResult.InternalPoints.Count - 1,
                        FromSpecificResult = true
                    });
                    flightPoint.HasWarnings = true;
                }
                else
                {
                    Warnings.Add(new BravodexWarning()
                    {
                        PointID = pnt.ID,
                        WarningType = BravodexWarning.BravodexWarningType.ShapeCrossover,
                        LevelDetail = 4,
                        Level = BravodexWarning.WarningLevel.Warning,
                        Timestamp = inResult.InternalPoints.Last().Timestamp,
                        Step = inResult.InternalPoints.Count - 1,
                        FromSpecificResult = true
                    });
                    pnt.HasWarnings = true;
                }
            }
        }

        /// <summary>
        /// Appends a point at the first point's projected X and Y when the last point does not
        /// match it exactly, which closes the outline; only those two coordinates are set.
        /// </summary>
        private void AssureInterpolationOfLastAndFirstPoints(ref List<BravodexPoint> Points)
        {
            BravodexPoint p1 = Points.First();
            BravodexPoint p2 = Points.Last();

            // the shape projection can only be done if the first and last points are not co-incident
            if (p2.ProjXYZ[0] != p1.ProjXYZ[0] || p2.ProjXYZ[1] != p1.ProjXYZ[1])
            {
                BravodexPoint temp = new BravodexPoint();
                temp.ProjXYZ[0] = p1.ProjXYZ[0];
                temp.ProjXYZ[1] = p1.ProjXYZ[1];
                Points.Add(temp);
            }
        }

        /// <summary>
        /// Intersects the first segment (points 0 and 1) with the last segment (the last two
        /// points) in projected coordinates; the constructor treats a null return as no crossing.
        /// </summary>
        private double[] FindFirstLastPointIsDuplicate(List<BravodexPoint> path)
        {
            BravodexPoint P1 = path[0];
            BravodexPoint L1 = path[1];
            BravodexPoint P2 = path[path.Count - 2];
            BravodexPoint L2 = path[path.Count - 1];

            return Geometry.IntersectSegments(P1.ProjXYZ, L1.ProjXYZ, P2.ProjXYZ, L2.ProjXYZ);
        }

        private List<BravodexPoint> DetectPolygonCrossover(List<BravodexPoint> points)
        {
            List<BravodexPoint> intersectPoints = new List<BravodexPoint>();

            IntersectionFinder algor = new IntersectionFinder();
            IEnumerable<SweepEvent> intersectList = algor.
                FindIntersections(points);

            // Each sweep event with at least two segments is a crossing, and segment Ids are used
            // directly as indices into points.
            foreach (SweepEvent i in intersectList)
            {
                bool ignore = true;
                if (i.IntersectingSegments.Count >= 2)
                {
                    int min = i.IntersectingSegments.Min(seg => seg.Id);
                    int max = i.IntersectingSegments.Max(seg => seg.Id);

                    // Ids 1 and Count - 1 together mean the first and last segments meet, which
                    // the closing triangle already covers, so that crossing is never reported.
                    if (!(min == 1 && max == points.Count - 1))
                    {
                        // guard from min being first and max being last
                        int beforeMax = max - min;
                        // These count the indices between the two segments one way and the other
                        // way round the closed outline: with 20 points and Ids 3 and 6, they are 3
                        // and 17.
                        int afterMax = points.Count - max + min;

                        // If both ways are longer than MaxIndexSpan, the crossing counts.
                        // Otherwise the points of the shorter loop are checked.
                        if (beforeMax > MaxIndexSpan && afterMax > MaxIndexSpan)
                        {
                            ignore = false;
                        }
                        else
                        {
                            double[] middlePoint = new double[] { i.X, i.Y };
                            // The crossing is kept once any point of the shorter loop lies farther
                            // than MaxDistanceTolerance from it. In the example above, points 3, 4
                            // and 5 are checked.
                            if (beforeMax <= afterMax)
                            {
                                for (int ix = min; ix < max; ix++)
                                {
                                    if (QuaternionMath.Norm(QuaternionMath.SubtractVectors(middlePoint, new double[] { points[ix].ProjXYZ[0], points[ix].ProjXYZ[1] })) > MaxDistanceTolerance)
                                    {
                                        ignore = false;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // The other way round wraps past the end of the list, so it checks
                                // from max to the last point and then from the start up to min.
                                for (int ix = max; ix < points.Count; ix++)
                                {
                                    if (QuaternionMath.Norm(QuaternionMath.SubtractVectors(middlePoint, new double[] { points[ix].ProjXYZ[0], points[ix].ProjXYZ[1] })) > MaxDistanceTolerance)
                                    {
                                        ignore = false;
                                        break;
                                    }
                                }
                                for (int ix = 0; ix < min; ix++)
                                {
                                    if (QuaternionMath.Norm(QuaternionMath.SubtractVectors(middlePoint, new double[] { points[ix].ProjXYZ[0], points[ix].ProjXYZ[1] })) > MaxDistanceTolerance)
                                    {
                                        ignore = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (!ignore)
                    {
                        BravodexPoint startPoint = points[min];
                        BravodexPoint endPoint = points[max];

                        // Contains keeps a point listed once even when it takes part in several
                        // crossings.
                        if (!intersectPoints.Contains(startPoint))
                        {
                            intersectPoints.Add(startPoint);
                        }
                        if (!intersectPoints.Contains(endPoint))
                        {
                            intersectPoints.Add(endPoint);
                        }
                    }
                }
            }
            return intersectPoints;
        }
    }
}
