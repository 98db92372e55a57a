using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
namespace BravaFen.Delaunay {
    public class ContourLine {

        public float Z { get; internal set; }
        public List<Vector3> Points { get; internal set; }
        public List<Vector2> Points2D { get; internal set; }
        /// <summary>
        /// Pieces of the same level that are not connected to Points; BuildContours returns them as
        /// separate lines.
        /// </summary>
        internal List<ContourLine> Children { get; set; } = new List<ContourLine>();
        internal HashSet<Edge> Edges { get; set; } = new HashSet<Edge>();

        /// <summary>
        /// Counts points of this line and of its direct children only, not of grandchildren.
        /// </summary>
        internal int TotalPointCount {
            get {
                int i = Points.Count;
                foreach (ContourLine item in Children) {
                    i += item.Points.Count;
                }

                return i;
            }
        }

        internal bool HasChildren {
            get {
                return Children.Count > 0;
            }
        }


        public Vector3? Start {
            get {
                if (Points.Count == 0) return null;
                return Points[0];
            }
        }
        public Vector3? End {
            get {
                if (Points.Count == 0) return null;
                return Points[Points.Count - 1];
            }
        }


        public ContourLine(float z) {
            Z = z;
            Points = new List<Vector3>();
        }



        /// <summary>
        /// Creates a contour line holding a single segment.
        /// </summary>
        public ContourLine(float z, Vector3 v0, Vector3 v1) {
            Z = z;
            Points = new List<Vector3>() { v0, v1 };
        }


        /// <summary>
        /// Removes all points of this contour line.
        /// </summary>
        internal void ClearPoints() {
            Points.Clear();
        }


        /// <summary>
        /// Adds the edge to the edge set. When cache is true and the
        /// edge is already present, it is removed instead.
        /// </summary>
        /// <param name="edge"></param>
        /// <param name="cache"></param>
        internal void AddOrRemoveEdge(Edge edge, bool cache = false) {
            if (cache) {
                if (Edges.Contains(edge)) {
                    Edges.Remove(edge);
                }
                else {
                    Edges.Add(edge);
                }
            }
            else {
                Edges.Add(edge);
            }
        }


        /// <summary>
        /// Chains the collected edges into an ordered list of points.
        /// Edges that are not reachable from the main line are chained
        /// into child contour lines.
        /// </summary>
        internal void BuildPolyline() {
            // Nothing collected leaves Points as it was.
            if (Edges.Count == 0) {
                return;
            }
            Points.Clear();
            HashSet<Vertex> visited = new HashSet<Vertex>();
            List<Edge> cache = new List<Edge>(Edges);
            Edge seed = Edge.TakeFirstEdge(cache);
            Vertex next = seed.FirstVertex;
            visited.Add(next);
            Points.Add(next.XYZ);
            Edge nextEdge;
            // Walks forward from the seed's first vertex, consuming edges, until the chain reaches
            // an end or closes.
            while ((nextEdge = Edge.TakeMatchingEdge(cache, (a) => { return a.ContainsPoint(next); })) != null) {
                next = nextEdge.GetOtherPoint(next);
                visited.Add(next);
                Points.Add(next.XYZ);
            }
            // Edges left over may continue from the seed's other end, so the chain is extended
            // backwards by inserting at the front.
            if (cache.Count > 0) {
                next = seed.SecondVertex;
                visited.Add(next);
                Points.Insert(0, next.XYZ);
                while ((nextEdge = Edge.TakeMatchingEdge(cache, (a) => { return a.ContainsPoint(next); })) != null) {
                    next = nextEdge.GetOtherPoint(next);
                    visited.Add(next);
                    Points.Insert(0, next.XYZ);
                }
            }
            else {
                // Everything was reached going forward, but the seed's second vertex still has to
                // be placed so that both ends of the seed edge are in Points.
                visited.Add(seed.SecondVertex);
                Points.Insert(0, seed.SecondVertex.XYZ);
            }
            // Remaining edges that touch any point already reached become child lines. Edges
            // touching none of them start a new child line.
            while (cache.Count > 0) {
                bool found = false;
                Edge cacheEdge = null;
                Vertex firstVertex = null;
                foreach (Vertex item in visited) {
                    Edge result = Edge.TakeMatchingEdge(cache, (a) => { return a.ContainsPoint(item); });
                    if (result != null) {
                        cacheEdge = result;
                        firstVertex = item;
                        found = true;
                        break;
                    }
                }
                // No remaining edge connects to a reached vertex, so a disjoint piece starts here.
                if (!found) {
                    cacheEdge = Edge.TakeFirstEdge(cache);
                    firstVertex = cacheEdge.FirstVertex;
                    visited.Add(firstVertex);
                }
                ContourLine geomSegment = new ContourLine(Z);
                geomSegment.Points.Add(firstVertex.XYZ);
                next = cacheEdge.GetOtherPoint(firstVertex);
                visited.Add(next);
                geomSegment.Points.Add(next.XYZ);
                while ((nextEdge = Edge.TakeMatchingEdge(cache, (a) => { return a.ContainsPoint(next); })) != null) {
                    next = nextEdge.GetOtherPoint(next);
                    visited.Add(next);
                    geomSegment.Points.Add(next.XYZ);
                }
                Children.Add(geomSegment);
            }
        }
    }
}
