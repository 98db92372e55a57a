/*
 * Models 2D line segments with normalised endpoints and tests pairs for proper crossings,
 * alongside sweep event points and two comparers for a sweep-line pass. Each Segment keeps its
 * lower-x (then lower-y) end first, so SweepEventComparer's X-then-Y order and
 * SegmentOrderComparer's endpoint order both read the ends the same way. IntersectWith drops pairs
 * with equal or consecutive Ids before handing the geometry to the static IntersectSegments, which
 * returns the crossing point or null.
 */
using System;
using System.Collections.Generic;

namespace BravaFen.BentleyOttmann
{
    /// <summary>
    /// based on https://codereview.stackexchange.com/questions/101153/naive-bentley-ottmann-implementation
    /// </summary>
    class Segment
    {
        public int Id;
        /// <summary>
        /// starts with a lower x... then with a lesser y 
        /// </summary>
        public double[][] Endpoints;

        public override string ToString() => $"{Id:0} [{Endpoints[0][0]:00.0},{Endpoints[0][1]:00.0}]–[{Endpoints[1][0]:00.0},{Endpoints[1][1]:00.0}]";


        /// <summary>
        /// Orders the ends by x, then by y on a tie; identical points fall to the else branch. The
        /// arrays are stored by reference.
        /// </summary>
        public Segment(double[] p0, double[] p1, int index)
        {
            this.Endpoints = new double[2][];

            if (p0[0] < p1[0])
            {
                Endpoints[0] = p0;
                Endpoints[1] = p1;
            }
            else if (p0[0] == p1[0] && p0[1] < p1[1])
            {
                Endpoints[0] = p0;
                Endpoints[1] = p1;
            }
            else
            {
                Endpoints[1] = p0;
                Endpoints[0] = p1;
            }

            this.Id = index;
        }

        public double[] IntersectWith(Segment other)
        {
            // Ids 4 and 5 (difference 1), or a segment with itself, give null without any
            // geometry; Ids 4 and 6 go on to the crossing test.
            if (Math.Abs(this.Id - other.Id) < 2) return null;
            return
              IntersectSegments(Endpoints[0], Endpoints[1], other.Endpoints[0], other.Endpoints[1]);
        }

        public static double[] IntersectSegments(double[] a, double[] b, double[] c, double[] p)
        {
            double[] result = null;
            // d is the cross product of the two direction vectors; below 1e-06 the segments count
            // as parallel or collinear and null is returned.
            var d = ((b[0] - a[0]) * (c[1] - p[1])) - ((b[1] - a[1]) * (c[0] - p[0]));
            if (Math.Abs(d) >= 1e-06)
            {
                var dab = ((c[0] - p[0]) * (a[1] - c[1]) - (c[1] - p[1]) * (a[0] - c[0])) / d;
                var dbc = ((a[0] - c[0]) * (b[1] - a[1]) - (a[1] - c[1]) * (b[0] - a[0])) / d;
                // dab and dbc are the positions along a→b and c→p, and the strict bounds reject
                // touching at an endpoint. For a=(0,0), b=(2,2), c=(0,2), p=(2,0): d=8 and
                // dab=dbc=0.5, giving (1,1).
                if (dab > 0 && dab < 1 &&
                    dbc > 0 && dbc < 1)
                {
                    result = new double[] {
            c[0] + (p[0] - c[0]) * dbc,
            c[1] + (p[1] - c[1]) * dbc
          };
                }
            }
            return result;
        }
    }

    class SweepEvent
    {
        public double X, Y;

        public bool MatchesPoint(double[] p) => X == p[0] && Y == p[1];

        /// <summary>
        /// statuses
        /// </summary>
        public List<Segment> StartingSegments = new List<Segment>();
        public List<Segment> EndingSegments = new List<Segment>();
        public List<Segment> IntersectingSegments = new List<Segment>();
    }

    class SweepEventComparer : IComparer<SweepEvent>
    {
        public int Compare(SweepEvent a, SweepEvent b)
        {
            if (a.X == b.X)
            {
                if (a.Y == b.Y)
                    return 0;
                return a.Y < b.Y ? -1 : 1;
            }
            return a.X < b.X ? -1 : 1;
        }

    }

    class SegmentOrderComparer : IComparer<Segment>
    {
        public int Compare(Segment a, Segment b)
        {
            if (a.Endpoints[0][1] < b.Endpoints[0][1]) return -1;
            if (a.Endpoints[0][1] > b.Endpoints[0][1]) return 1;
            if (a.Endpoints[1][1] < b.Endpoints[1][1]) return -1;
            if (a.Endpoints[1][1] > b.Endpoints[1][1]) return 1;
            if (a.Endpoints[0][0] < b.Endpoints[0][0]) return -1;
            if (a.Endpoints[0][0] > b.Endpoints[0][0]) return 1;
            if (a.Endpoints[1][0] < b.Endpoints[1][0]) return -1;
            if (a.Endpoints[1][0] > b.Endpoints[1][0]) return 1;
            // The Id tiebreak makes distinct segments with identical endpoints compare unequal, so
            // 0 comes back only when the Ids also match.
            if (a.Id > b.Id) return 1;
            if (a.Id < b.Id) return -1;
            return 0;
        }

    }
}
