/*
 * Support types for the Delaunay code: EdgeLoop keeps an ordered list of edges treated as a loop,
 * and RotationHelpers does the quaternion arithmetic used to align vectors. An EdgeLoop can be
 * filled from a triangle's three edges. It can report the mean of its vertices and whether all its
 * edges share one direction. It can also split into two closed loops at two vertices, or replace
 * one edge with the other two sides of a triangle. RotationHelpers builds the shortest rotation
 * between two vectors and applies a rotation, or its inverse, to a vector.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace BravaFen.Delaunay
{

    //Helper class to store a loop of perimeter edges
    internal class EdgeLoop
    {
        public List<Edge> edges;

        public EdgeLoop()
        {
            edges = new List<Edge>();
        }

        /// <summary>
        /// Mean Flat position of each edge's SecondVertex; in a closed loop every vertex ends
        /// exactly one edge, so each vertex is counted once.
        /// </summary>
        public Vector2 Centre
        {
            get
            {
                Vector2 cv = Vector2.Zero;

                foreach (Edge e in edges)
                {
                    cv += e.SecondVertex.Flat;
                }

                return cv / edges.Count;
            }
        }

        public bool AreAllEdgesParallel()
        {
            if (edges.Count == 0)
            {
                return true;
            }

            // Both slope ratios are compared exactly, with no tolerance. Infinite slopes of either
            // sign count as equal, so opposite directions such as (1,0) and (-1,0) are treated as
            // parallel. A zero-length direction yields NaN, which makes any comparison involving
            // it fail. Zero or one edge returns true.
            Vector2 dir1 = edges[0].Direction2D();
            float slope1 = dir1.X / dir1.Y;
            float slope2 = dir1.Y / dir1.X;

            for (int i = 1; i < edges.Count; i++)
            {
                Vector2 dir2 = edges[i].Direction2D();

                float slopeA = dir2.X / dir2.Y;
                float slopeB = dir2.Y / dir2.X;

                if ((slopeA != slope1 && !(float.IsInfinity(slopeA) && float.IsInfinity(slope1)))
                    || (slopeB != slope2 && !(float.IsInfinity(slopeB) && float.IsInfinity(slope2))))
                {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Replaces the contents with the triangle's three edges, creating those edges first if
        /// needed.
        /// </summary>
        public void LoadFromTriangle(Triangle t)
        {
            t.CreateEdgesAsRequired();
            edges.Clear();

            foreach (var e in t.Edges)
            {
                edges.Add(e);
            }
        }

        public EdgeLoop(Triangle t)
        {
            t.CreateEdgesAsRequired();
            edges = new List<Edge>();

            foreach (var e in t.Edges)
            {
                edges.Add(e);
            }
        }

        public (EdgeLoop, EdgeLoop) SplitAtVertices(Vertex p1, Vertex p2)
        {
            //split list at P1 and P2 so we can add new points as required
            EdgeLoop list1 = new EdgeLoop();
            EdgeLoop list2 = new EdgeLoop();

            // Walks the loop cyclically: after the edge ending at p1, edges go to list1 up to and
            // including the one ending at p2, then to list2 up to and including the one ending at
            // p1. For A→B, B→C, C→D, D→A with p1 = B and p2 = D, list1 gets B→C and C→D, and list2
            // gets D→A and A→B.
            int k = 0;
            int edgeCount = edges.Count;
            bool r1 = false;
            bool r2 = false;
            int errCount = 0;

            while (!r1 || !r2)
            {
                if (r1 && !r2)
                {
                    list1.edges.Add(edges[k]); //after we start assigning to list1
                }
                else if (r2 && !r1)
                {
                    list2.edges.Add(edges[k]); //after we start assigning to list2
                }

                if (!r1 && edges[k].SecondVertex == p1)
                {
                    r1 = true;
                    errCount = 0;
                }
                else if (r1 && !r2 && edges[k].SecondVertex == p2)
                {
                    r2 = true;
                    r1 = false;
                    errCount = 0;
                }
                else if (r2 && !r1 && edges[k].SecondVertex == p1)
                {
                    r1 = true;
                    break;
                }

                k++;
                if (k >= edgeCount)
                {
                    k = 0;
                    // errCount counts wraps of k since the last vertex was found; a second wrap
                    // without progress means p1 or p2 was not found, and the loop itself is
                    // returned with null.
                    errCount++;

                    //un fix able, walked the whole list without finding both points
                    if (errCount == 2)
                    {
                        return (this, null);
                    }
                }
            }

            //close the loops: add the P2P1 edge to the end of list1 and the P1P2 edge to the end of list2

            list1.edges.Add(new Edge(p2, p1, -1));
            // Each part is closed with a new edge between the split vertices, built with -1 as its
            // third argument: p2 to p1 for list1 and p1 to p2 for list2.
            list2.edges.Add(new Edge(p1, p2, -1));

            //we return 2 split lists here
            return (list1, list2);
        }

        public void ReplaceEdge(Triangle t, Edge e)
        {
            t.CreateEdgesAsRequired();

            // Replaces the loop edge that matches e with the triangle's other two edges in loop
            // order; nothing changes when e is not in the loop.
            int index = edges.FindIndex(x => x.SameAs(e));

            if (index < 0)
            {
                return;
            }


            edges.RemoveAt(index);

            Vertex neighborP1 = null;
            Vertex neighborP2 = null;

            // The neighbours are the end of the edge before the gap and the start of the edge
            // after it; either is null when the removed edge was first or last in the list.
            if (index > 0)
            {
                neighborP1 = edges[index - 1].SecondVertex;
            }
            if (index < edges.Count)
            {
                neighborP2 = edges[index].FirstVertex;
            }

            int n1 = -1;
            int n2 = -1;
            int rm = -1;

            for (int i = 0; i < 3; i++)
            {
                var edge = t.Edges[i];
                if (!edge.SameAs(e))
                {
                    if (edge.FirstVertex == neighborP1)
                    {
                        n1 = i;
                    }
                    else if (edge.SecondVertex == neighborP2)
                    {
                        n2 = i;
                    }
                }
                else
                {
                    rm = i;
                }
            }

            // Triangle edge indices total 0+1+2 = 3, so a side not matched to a neighbour is found
            // from the other two: rm 1 and n2 2 give n1 0.
            if (n1 == -1)
            {
                n1 = 3 - (rm + n2);
            }
            else if (n2 == -1)
            {
                n2 = 3 - (rm + n1);
            }


            // n1 goes first so that the inserted pair runs from the previous edge's end toward the
            // next edge's start.
            edges.Insert(index, t.Edges[n1]);
            edges.Insert(index + 1, t.Edges[n2]);
        }
    }

    internal static class RotationHelpers
    {
        /// <summary>
        /// Negates the vector part; for a unit quaternion this is the inverse, which RotateVector
        /// relies on.
        /// </summary>
        public static Quaternion Conjugate(this Quaternion q)
        {
            return new Quaternion(-q.X, -q.Y, -q.Z, q.W);
        }

        internal static Quaternion FromToRotation(Vector3 v, Vector3 end)
        {
            // Zero-length inputs have no direction, so no rotation is returned.
            if (v.LengthSquared() == 0.0f || end.LengthSquared() == 0.0f)
            {

                return Quaternion.Identity;
            }

            Vector3 from = v / v.Length();
            Vector3 to = end / end.Length();

            float d = Vector3.Dot(from, to);

            if (d > 0.999999)
            {
                // vectors are parallel
                return Quaternion.Identity;
            }
            else if (d < -0.999999)
            {
                // For opposite vectors, a half turn about the part of Z perpendicular to them is
                // returned, or about X when they lie along Z.
                Vector3 axis = Vector3.UnitZ - from * from.Z;
                if (axis.LengthSquared() < 1e-6f) axis = Vector3.UnitX;
                return new Quaternion(Vector3.Normalize(axis), 0.0f);
            }


            // Shortest-arc rotation: (from×to, 1+d), normalized, encodes the angle between the
            // vectors; from X to Y gives (0,0,1,1)/√2, a quarter turn about Z.
            Vector3 n = Vector3.Cross(from, to);
            Quaternion result = new Quaternion(n, 1.0f + d);

            if (result.LengthSquared() == 0.0f)
            {

                return Quaternion.Identity;
            }

            result = Quaternion.Normalize(result);

            return result;
        }

        /// <summary>
        /// Forward computes rotation·v·conjugate, and reverse computes conjugate·v·rotation, which
        /// undoes a unit rotation; v is carried as a quaternion with W = 0, and only the vector
        /// part is returned.
        /// </summary>
        internal static Vector3 RotateVector(Vector3 v, Quaternion rotation, bool reverse = false)
        {
            Quaternion i = Conjugate(rotation);
            Quaternion v1 = new Quaternion(v, 0.0f);
            Quaternion r;


            if (reverse == false)
            {
                Quaternion temp = v1 * i;
                r = rotation * temp;
            }
            else
            {
                Quaternion temp = v1 * rotation;
                r = i * temp;
            }

            return new Vector3(r.X, r.Y, r.Z);
        }

    }
}
