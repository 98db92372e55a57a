/*
 * Rewrites the Z value of points on Trace and SmoothTrace paths so that it changes linearly
 * between anchor points, leaving X and Y alone. Calculate passes the result to
 * InterpolateAllPaths, which splits each such path into spans and hands each span to
 * InterpolateZBetween, which edits the points in place.
 */
using System.Collections.Generic;

namespace BravaFen
{
    public class BravodexFlightPointZInterpTool : BravodexTool
    {
        internal const int MaxSpan = 1400;
        internal override int Limit()
        {
            return MaxSpan;
        }
        internal override bool ModifiesPoints()
        {
            return true;
        }

        public BravodexFlightPointZInterpTool() {}

        internal override string Describe()
        {
            return StringTable.Lookup(16064);
        }
        public override void Calculate(BravodexResult result)
        {
            InterpolateAllPaths(result);
        }
        internal void InterpolateAllPaths(BravodexResult result)
        {
            foreach (BravodexPath bravodexPath in result.Paths)
            {
                if (bravodexPath.PathType != BravodexPath.BravodexPathType.Trace
                    && bravodexPath.PathType != BravodexPath.BravodexPathType.SmoothTrace)
                {
                    continue;
                }
                List<BravodexPoint> points = bravodexPath.m_Points;
                // The first span starts at index 0 whatever that point's type, and points after
                // the last Default point keep their Z.
                int start = 0;
                for (int i = 1; i < points.Count; i++)
                {
                    // A Default point marks an anchor. Each anchor closes a span that starts at the
                    // previous anchor.
                    if (points[i].BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
                    {
                        int end = i;
                        this.InterpolateZBetween(points, start, end);
                        start = end;
                    }
                }
            }
        }
        internal void InterpolateZBetween(List<BravodexPoint> points, int startIndex, int endIndex)
        {
            double startZ = points[startIndex].XYZ[2];
            // The slope is per index step, not per distance: Z 10 at index 2 and Z 16 at index 5
            // give 2, so indices 3 and 4 get 12 and 14.
            double slope = (points[endIndex].XYZ[2] - startZ) / (endIndex - startIndex);
            for (int i = startIndex + 1; i < endIndex; i++)
            {
                double value = startZ + slope * (i - startIndex);
                points[i].XYZ[2] = value;
            }
        }
    }
}
