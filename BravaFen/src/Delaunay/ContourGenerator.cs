using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace BravaFen.Delaunay {
    static class ContourGenerator {

        /// <summary>
        /// How a horizontal level cuts a triangle; the order of the checks in ClassifyTriangle
        /// decides which case wins.
        /// </summary>
        internal enum SliceCase {
            Flat = 0,
            TwoOnLevel = 1,
            PeakOnLevel = 2,
            BottomOnLevel = 3,
            SingleOnLevel = 4,
            Crossing = 5,
            Outside = 6,
        }


        /// <summary>
        /// Builds the contour lines of the given triangles at every
        /// multiple of the given step that lies within their height range.
        /// </summary>
        /// <param name="triangles"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static List<ContourLine> BuildContours(List<Triangle> triangles, float z) {
            // An empty triangle list leaves minZ above maxZ, so BuildLevels gets no levels and
            // no contours are built.
            float minZ = float.MaxValue;
            float maxZ = float.MinValue;
            foreach (Triangle item in triangles) {
                minZ = Math.Min(minZ, item.MinZ);
                maxZ = Math.Max(maxZ, item.MaxZ);
            }

            List<float> contourZsSubdiv = BuildLevels(minZ, maxZ, z);
            List<ContourLine> result = new List<ContourLine>();
            foreach (Triangle item in triangles) {
                // CachedArea is used as a "done at level" marker here; NaN never compares equal,
                // so every triangle counts as unvisited at the start.
                item.CachedArea = float.NaN;
            }
            foreach (float item in contourZsSubdiv) {
                foreach (Triangle t in triangles) {

                    //triangle lies entirely above this level
                    if (t.MinZ > item) {
                        continue;
                    }

                    //triangle lies entirely below this level,
                    //stop checking the remaining triangles
                    if (t.MaxZ < item) {
                        // Stops the scan for this level at the first triangle fully below it, so
                        // triangles later in the list are skipped; the list is expected in
                        // descending height order.
                        break;
                    }

                    //already processed this triangle
                    if (t.CachedArea == item) {
                        continue;
                    }

                    ContourLine contour = null;
                    // Each unvisited triangle starts its own trace, and complete set means the
                    // collected edges are chained into points at the end.
                    contour = TraceContour(t, item, contour, null, true);
                    if (contour != null) {
                        result.Add(contour);
                        if (contour.HasChildren) {
                            // Child lines are also added to the flat result list next to their
                            // parent.
                            result.AddRange(contour.Children);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Starting from the seed triangle, collects the contour edges at
        /// level z and follows them into the neighbouring triangles. When
        /// complete is set, the collected edges are chained into points.
        /// The triangle mesh must be manifold and connected correctly.
        /// </summary>
        static internal ContourLine TraceContour(Triangle seed, float z, ContourLine contour, Edge shift_seed, bool complete) {
            if (seed == null) {
                throw new ArgumentNullException("seed");
            }
            if (seed.MaxZ < z || seed.MinZ > z) {
                throw new InvalidOperationException("cannot use a seed triangle that doesn't span the  geometry z");
            }

            //ignore super geometry
            if (seed.SuperGeometry) {
                return contour;
            }

            //ignore
            if (seed.state == Triangle.TriangleState.Open) {
                return contour;
            }

            //already processed this triangle
            if (seed.CachedArea == z) {
                return contour;
            }
            else {
                // Marks the triangle before recursing so neighbours coming back to it stop here,
                // which ends cycles around a vertex.
                seed.CachedArea = z;
            }

            seed.CreateEdgesAsRequired();
            if (contour == null) {
                contour = new ContourLine(z);
            }

            SliceCase pattern = ClassifyTriangle(seed, z);

            switch (pattern) {

                case SliceCase.Flat:
                // Points gathered so far are discarded and the mark is cleared again, because
                // CollectFlatContour returns at once on a triangle already marked for this level.
                contour.ClearPoints();
                seed.CachedArea = float.NaN;
                CollectFlatContour(seed, z, contour);
                break;

                case SliceCase.TwoOnLevel:
                Edge edge = seed.FindContourEdge(z);
                if (edge == null) {
                    throw new InvalidOperationException("no edge while creating new contour, this mean in this method");
                }

                contour.AddOrRemoveEdge(edge, false);
                // The contour lies on a mesh edge, so the trace continues into the triangles
                // sharing that edge.
                foreach (Triangle t in edge.GetAdjacentTriangles(seed, true)) {
                    contour = TraceContour(t, z, contour, edge, false);
                }
                break;

                case SliceCase.PeakOnLevel:
                case SliceCase.BottomOnLevel:
                //the triangle touches the level only at one vertex,
                //continue into the other triangles sharing that vertex
                Vertex vo = seed.FindVertexAtZ(z);
                if (vo == null) {
                    throw new InvalidOperationException("no vertex while creating new contour, this mean in this method");
                }
                foreach (Triangle t in vo.Triangles) {
                    if (t == seed) continue;

                    //don't process super triangles
                    if (t.SuperGeometry) {
                        continue;
                    }

                    //already done and cached
                    if (t.CachedArea == z) {
                        continue;
                    }
                    contour = TraceContour(t, z, contour, null, false);
                }

                //a lone point on the level
                if (complete && contour.Edges.Count == 0) {
                    Edge singlePointEdge = new Edge(vo, vo, -1);
                    contour.AddOrRemoveEdge(singlePointEdge, false);
                }
                break;


                case SliceCase.SingleOnLevel:
                //one vertex lies on the level and the opposite edge crosses it
                Vertex vtop = seed.FindVertexAtZ(z);
                if (vtop == null) {
                    throw new InvalidOperationException("no vertex while creating new contour, this mean in this method");
                }
                //get the crossing edge
                Edge projectiveEdge = seed.FindZCrossingEdge(z);
                if (projectiveEdge == null) {
                    throw new InvalidOperationException("no projective edge while creating new contour, this mean in this method");
                }
                (Vector3? ints, bool _) = projectiveEdge.IntersectContourLevel(z);
                if (!ints.HasValue) {
                    throw new InvalidOperationException("wtf?");
                }
                Vertex point = new Vertex(ints.Value);
                Edge contourEdge = new Edge(vtop, point, seed.Id);
                contour.AddOrRemoveEdge(contourEdge, false);
                // The line runs from the vertex on the level to the crossing point, so it
                // continues both around that vertex and across the crossing edge.
                foreach (Triangle t in vtop.Triangles) {
                    if (t.SuperGeometry) continue;

                    //already done and cached
                    if (t.CachedArea == z) continue;

                    if (t == seed) continue;

                    contour = TraceContour(t, z, contour, null, false);
                }
                Triangle next = projectiveEdge.GetSharedTriangle(seed, true);
                if (next != null) {
                    contour = TraceContour(next, z, contour, null, false);
                }
                break;

                case SliceCase.Crossing:
                (Edge e0, Edge e1) = seed.FindTwoZCrossingEdges(z);
                if (e0 == null || e1 == null) {
                    throw new InvalidOperationException("no edges while creating new contour, this mean in this method");
                }
                (Vector3? v, bool _) = e0.IntersectContourLevel(z);
                if (!v.HasValue) {
                    throw new InvalidOperationException("wtf?");
                }
                Vertex vc0 = new Vertex(v.Value);
                (Vector3? v1, bool _) = e1.IntersectContourLevel(z);
                if (!v1.HasValue) {
                    throw new InvalidOperationException("wtf?");
                }
                Vertex vc1 = new Vertex(v1.Value);
                Edge newEdge = new Edge(vc0, vc1, seed.Id);
                contour.AddOrRemoveEdge(newEdge, false);
                Triangle nextTriangle = e0.GetSharedTriangle(seed, true);
                if (nextTriangle != null) {
                    contour = TraceContour(nextTriangle, z, contour, null, false);
                }
                nextTriangle = e1.GetSharedTriangle(seed, true);
                if (nextTriangle != null) {
                    contour = TraceContour(nextTriangle, z, contour, null, false);
                }
                break;

            }
            if (complete) {
                contour.BuildPolyline();
            }

            return contour;
        }


        /// <summary>
        /// Collects the edges of a flat region lying on level z, toggling
        /// shared inner edges so that only the outline remains.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="z"></param>
        /// <param name="contour"></param>
        internal static void CollectFlatContour(Triangle current, float z, ContourLine contour) {
            // Collects the outline of a connected region lying exactly on level z. Triangles
            // touching the region that are not flat are marked done so the main loop does not
            // trace them again.
            if (current.CachedArea == z) return;
            if (current.SuperGeometry == true || current.state != Triangle.TriangleState.Processing) return;

            current.CachedArea = z;

            current.CreateEdgesAsRequired();
            foreach (Edge edge in current.Edges) {
                contour.AddOrRemoveEdge(edge, true);
            }
            foreach (Vertex item in current.Vertices) {
                foreach (Triangle t in item.Triangles) {
                    //follow flat neighbours, mark the others as done
                    if (t.MaxZ == z && t.MinZ == z) {
                        CollectFlatContour(t, z, contour);
                    }
                    else {
                        t.CachedArea = z;
                    }
                }
            }
        }


        /// <summary>
        /// Determines how level z cuts the triangle.
        /// </summary>
        /// <param name="triangle"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        internal static SliceCase ClassifyTriangle(Triangle triangle, float z) {
            // Vertex heights are compared with == and no tolerance, so a vertex a rounding step
            // off the level counts as above or below.
            if (z > triangle.MaxZ || z < triangle.MinZ) {
                return SliceCase.Outside;
            }

            //count the vertices on, above and below the level
            int onCount = 0;
            int aboveCount = 0;
            int belowCount = 0;
            foreach (Vertex item in triangle.Vertices) {
                if (item.XYZ.Z == z) {
                    onCount++;
                }
                else if (item.XYZ.Z > z) {
                    aboveCount++;
                }
                else {
                    belowCount++;
                }
            }

            if (onCount == 2) {
                return SliceCase.TwoOnLevel;
            }
            else if (onCount == 3) {
                return SliceCase.Flat;
            }

            // Checked only after onCount, so here a single vertex is on the level; if it is the
            // highest or lowest point the level only touches the triangle there.
            if (triangle.MaxZ == z) {
                return SliceCase.PeakOnLevel;
            }
            else if (triangle.MinZ == z) {
                return SliceCase.BottomOnLevel;
            }
            else if (onCount == 1) {
                return SliceCase.SingleOnLevel;
            }
            else {
                return SliceCase.Crossing;
            }
        }

        /// <summary>
        /// Levels are multiples of resolution above minZ, newest first, so the list is descending.
        /// For example minZ 0.3, maxZ 2.5 and resolution 1 give 3, 2, 1. A non-positive resolution
        /// never ends the loop.
        /// </summary>
        internal static List<float> BuildLevels(float minZ, float maxZ, float resolution) {
            List<float> result = new List<float>();
            float z = minZ;
            while (z < maxZ) {
                z = RoundUpLevel(z, resolution);
                result.Insert(0, z);
            }
            if (result.Count == 0) {
                return result;
            }
            float lastZ = result.Last();

            //add one more level below the lowest one when it is still within range
            if ((lastZ - resolution) >= minZ) {
                result.Add(lastZ - resolution);
            }
            return result;
        }

        internal static int CountLevels(float zMax, float resolution) {
            return (int)Math.Floor(zMax / resolution) + 1;
        }

        /// <summary>
        /// Returns the next multiple of resolution strictly above value. The small nudge pushes a
        /// value sitting exactly on a multiple past it, so 2 with resolution 1 gives 3, not 2.
        /// </summary>
        internal static float RoundUpLevel(float value, float resolution) {
            value = value + (resolution * 0.0001f);

            //casting to int rounds down
            int div = (int)Math.Floor(value / resolution);
            return resolution * (div + 1);
        }

    }
}
