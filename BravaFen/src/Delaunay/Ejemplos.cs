using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace BravaFen.Delaunay
{
    /// <summary>
    /// Contains various utility methods for 3D point calculations and analysis
    /// </summary>
    internal static class ContourCalculator
    {
        /// <summary>
        /// Final Result Normal for this list of vertexes
        /// </summary>
        /// <param name="allPointsFromDataSetThisPlane"></param>
        /// <returns></returns>
        internal static Vector3 ComputePlaneNormal(List<Vertex> allPointsFromDataSetThisPlane)
        {
            // These are second-moment sums of each vertex's Offset. The result is a least-squares
            // plane normal for those offsets. Its length is not 1, because one component is pinned
            // to 1.0.
            double sumXX = 0.0, sumYY = 0.0, sumZZ = 0.0, sumXY = 0.0, sumYZ = 0.0, sumXZ = 0.0;

            foreach (var v in allPointsFromDataSetThisPlane)
            {
                //if not padding to nrs use
                if (v.IsLocked == false)
                {
                    sumXX += v.Offset.X * v.Offset.X;
                    sumYY += v.Offset.Y * v.Offset.Y;
                    sumZZ += v.Offset.Z * v.Offset.Z;
                    sumXY += v.Offset.X * v.Offset.Y;
                    sumYZ += v.Offset.Y * v.Offset.Z;
                    sumXZ += v.Offset.X * v.Offset.Z;
                }
            }

            double detX = (sumYY * sumZZ) - (sumYZ * sumYZ);
            // The three values are the 2x2 minors of the sums matrix, one per axis. The fit
            // divides by the largest minor, so the axis whose normal component is fixed at 1 is
            // the best-conditioned one.
            double detY = (sumXX * sumZZ) - (sumXZ * sumXZ);
            double detZ = (sumXX * sumYY) - (sumXY * sumXY);
            Vector3 normal;
            if (detX >= detY && detX >= detZ && detX >= DeterminantEpsilon)
            {
                normal = new Vector3(1.0f, (float)(-(sumXY * sumZZ - sumXZ * sumYZ) / detX), (float)(-(sumXZ * sumYY - sumXY * sumYZ) / detX));
            }
            else if (detY >= detZ && detY >= detX && detY >= DeterminantEpsilon)
            {
                normal = new Vector3((float)(-(sumXY * sumZZ - sumYZ * sumXZ) / detY), 1.0f, (float)(-(sumXX * sumYZ - sumXZ * sumXY) / detY));
            }
            else if (detZ >= detX && detZ >= detY && detZ >= DeterminantEpsilon)
            {
                normal = new Vector3((float)((sumYZ * sumXY - sumXZ * sumYY) / detZ), (float)((sumXY * sumXZ - sumXX * sumYZ) / detZ), 1.0f);
            }
            else
            {
                // This branch runs when every minor is below DeterminantEpsilon: an empty list,
                // all vertices locked, or points in a line. The zero vector it returns makes
                // AlignVerticesToNormal and ProjectVertexToPlane leave vertices untouched.
                normal = new Vector3();
            }

            return normal;
        }

        /// <summary>
        /// Rotates a list of points so that the given vector points along Z
        /// and sets their flat 2D positions
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="normal"></param>
        /// <returns></returns>
        internal static Quaternion AlignVerticesToNormal(List<Vertex> vertices, Vector3 normal)
        {
            // A zero or NaN normal gives no rotation, so vertices keep their current Anchor and
            // Flat.
            if (!(normal.LengthSquared() > 0.0f))
            {
                return Quaternion.Identity;
            }

            Quaternion rotation = RotationHelpers.FromToRotation(normal, new Vector3(0, 0, 1));
            Vector3 rotated;
            foreach (var v in vertices)
            {
                // Anchor keeps the full rotated point and Flat drops the Z. Points on the fitted
                // plane then share roughly one Z.
                rotated = RotationHelpers.RotateVector(v.XYZ, rotation, false);
                v.Anchor = rotated;
                v.Flat = new Vector2(rotated.X, rotated.Y);
            }

            return rotation;
        }
        internal static void ProjectVertexToPlane(Vertex vertex, Vector3 normal)
        {
            // A zero normal leaves Flat unchanged.
            if (normal.LengthSquared() > 0)
            {
                Quaternion rotation = RotationHelpers.FromToRotation(normal, new Vector3(0, 0, 1));
                Vector3 rotated = RotationHelpers.RotateVector(vertex.XYZ, rotation, false);
                vertex.Flat = new Vector2(rotated.X, rotated.Y);
            }
        }

        /// <summary>
        /// Checks whether two vectors (represented as FACES NORMES)
        /// are less than 5 degrees apart
        /// </summary>
        /// <param name="vA"></param>
        /// <param name="vB"></param>
        /// <returns></returns>
        internal static bool AreNearlyParallel(Vector3 vA, Vector3 vB)
        {
            // Zero vectors have no direction and count as not parallel.
            if (vA.LengthSquared() == 0 || vB.LengthSquared() == 0)
            {
                return false;
            }

            // Calculate angle in degrees
            double dot = Math.Min(1.0, Math.Max(-1.0, Vector3.Dot(vA, vB)));
            if (Math.Abs(Math.Acos(dot) * 180.0 / Math.PI) < 5)
            {
                return true;
            }

            return false;
        }
        internal static void TransformVertexToContourPlane(Vertex vertex, Vector3 origin, float viewDistance, float cosYaw, float sinYaw, float cosPitch, float sinPitch, bool applyPerspective = true)
        {
            Vector3 relative = vertex.XYZ - origin;
            // Yaw rotates about Z first, then pitch about the new Y axis. Swapping the order gives
            // a different view.
            Vector3 yawed = new Vector3((relative.X * cosYaw) - (relative.Y * sinYaw), (relative.X * sinYaw) + (relative.Y * cosYaw), relative.Z);
            vertex.Shift = new Vector3((yawed.X * cosPitch) + (yawed.Z * sinPitch), yawed.Y, -(yawed.X * sinPitch) + (yawed.Z * cosPitch));
            Vector2 projected = new Vector2(vertex.Shift.Y, vertex.Shift.Z);
            if (applyPerspective)
            {
                // Perspective divides by depth from the eye at viewDistance along X. A point at
                // exactly that depth divides by zero.
                projected /= (viewDistance - vertex.Shift.X);
            }

            vertex.XY = projected;
        }
        internal static Vector2 TransformPoint(Vector3 point, Vector3 origin, float viewDistance, float cosYaw, float sinYaw, float cosPitch, float sinPitch, bool applyPerspective = true)
        {
            Vector3 relative = point - origin;
            Vector3 yawed = new Vector3((relative.X * cosYaw) - (relative.Y * sinYaw), (relative.X * sinYaw) + (relative.Y * cosYaw), relative.Z);
            Vector3 pitched = new Vector3((yawed.X * cosPitch) + (yawed.Z * sinPitch), yawed.Y, -(yawed.X * sinPitch) + (yawed.Z * cosPitch));
            Vector2 projected = new Vector2(pitched.Y, pitched.Z);
            if (applyPerspective)
            {
                projected /= (viewDistance - pitched.X);
            }

            return projected;
        }
        internal static Vector3[] GetTrianglePositions(List<Triangle> triangles)
        {
            // This assumes every triangle yields exactly three vertices, or the array index
            // overruns.
            Vector3[] positions = new Vector3[triangles.Count * 3];
            int index = 0;
            foreach (var t1 in triangles)
            {
                foreach (var p1 in t1.Vertices)
                {
                    positions[index++] = p1.XYZ;
                }
            }

            return positions;
        }
        internal static bool BothAtOrigin(Vertex first, Vertex second)
        {
            bool xZero = first.XYZ.X == 0 && second.XYZ.X == 0;
            bool yZero = first.XYZ.Y == 0 && second.XYZ.Y == 0;
            bool zZero = first.XYZ.Z == 0 && second.XYZ.Z == 0;
            // The non-short-circuit & still gives true only when every coordinate of both vertices
            // is zero.
            return xZero & yZero & zZero;
        }
        internal static float ComputeVolumeBetweenLevels(Vertex[] vertices, float level)
        {
            if (vertices == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(15864));
            }

            if (vertices.Length != 3)
            {
                throw new ArgumentException(StringTable.Lookup(15788));
            }

            //sort  vertices in increasing Z order
            List<Vertex> sorted = vertices.ToList();
            sorted.Sort((first, second) => first.XYZ.Z.CompareTo(second.XYZ.Z));
            float minZ = sorted[0].XYZ.Z;
            // At or below the lowest vertex no space lies between the surface and the level, so
            // the volume is zero.
            if (level <= minZ)
            {
                return 0f;
            }

            float baseLevel = minZ;
            float volumeAboveBase = ComputeVolumeAboveLevel(vertices, baseLevel);
            float volumeAboveLevel = ComputeVolumeAboveLevel(vertices, level);
            // The prism term is projected area times (level - minZ). Subtracting the part of the
            // surface lying between minZ and level leaves the volume under the level and over the
            // surface. Example: a flat triangle at z=0 with area 2 and level 3 gives 2*3 - (0 - 0)
            // = 6.
            float result = ComputeProjectedArea(sorted) * (level - baseLevel) - (volumeAboveBase - volumeAboveLevel);

            return result;
        }

        internal static float ComputeVolumeAboveLevel(Vertex[] vertices, float level)
        {
            if (vertices == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(15753));
            }

            if (vertices.Length != 3)
            {
                throw new ArgumentException(StringTable.Lookup(15713));
            }

            List<Vertex> sorted = vertices.ToList();
            sorted.Sort((first, second) => first.XYZ.Z.CompareTo(second.XYZ.Z));
            float minZ = sorted[0].XYZ.Z;
            float maxZ = sorted[2].XYZ.Z;
            // At or above the highest vertex nothing of the surface lies above the level.
            if (level >= maxZ)
            {
                return 0;
            }

            if (level <= minZ)
            {
                // With the level under the whole triangle, the volume is a flat prism up to minZ
                // plus the volume of the surface above its own lowest point.
                float tv1 = ComputeProjectedArea(sorted) * (minZ - level);
                float tv2 = ComputeTriangleVolume(sorted);
                return tv1 + tv2;
            }
            else
            {
                List<List<Vertex>> subTriangles = SplitTriangleAtLevel(sorted, level);
                float total = 0.0f;
                foreach (var subTriangle in subTriangles)
                {
                    // A sub-triangle counts only when its first vertex is at or above the level.
                    // This relies on SplitTriangleAtLevel listing a lower vertex first in every
                    // piece that lies below the level.
                    if (level <= subTriangle[0].XYZ.Z)
                    {
                        total += ComputeTriangleVolume(subTriangle);
                    }
                }

                return total;
            }
        }

        internal static List<List<Vertex>> SplitTriangleAtLevel(List<Vertex> sortedVertices, float level)
        {
            List<List<Vertex>> subTriangles = new List<List<Vertex>>();

            //we may get back more than 2 triangles as the result from splitting a
            //single row triangle in two
            if (sortedVertices[1].XYZ.Z > level)
            {
                //first point is by itself on its own row
                Vertex first = new Vertex(InterpolateToZ(sortedVertices[0].XYZ, sortedVertices[1].XYZ, level));
                Vertex second = new Vertex(InterpolateToZ(sortedVertices[0].XYZ, sortedVertices[2].XYZ, level));

                List<Vertex> firstTri = new List<Vertex>()
                {
                    sortedVertices[0],
                    first,
                    second
                };
                subTriangles.Add(firstTri);

                List<Vertex> secondTri = new List<Vertex>()
                {
                    first,
                    sortedVertices[1],
                    sortedVertices[2]
                };
                subTriangles.Add(secondTri);

                List<Vertex> thirdTri = new List<Vertex>()
                {
                    second,
                    first,
                    sortedVertices[2]
                };
                subTriangles.Add(thirdTri);
            }
            else
            {
                //first two points are in a single row
                Vertex first = new Vertex(InterpolateToZ(sortedVertices[0].XYZ, sortedVertices[2].XYZ, level));
                Vertex second = new Vertex(InterpolateToZ(sortedVertices[1].XYZ, sortedVertices[2].XYZ, level));

                List<Vertex> firstTri = new List<Vertex>()
                {
                    sortedVertices[0],
                    second,
                    first
                };
                subTriangles.Add(firstTri);

                List<Vertex> secondTri = new List<Vertex>()
                {
                    sortedVertices[0],
                    sortedVertices[1],
                    second
                };
                subTriangles.Add(secondTri);

                List<Vertex> thirdTri = new List<Vertex>()
                {
                    first,
                    second,
                    sortedVertices[2]
                };
                subTriangles.Add(thirdTri);
            }

            return subTriangles;
        }

        /// <summary>
        /// Evaulate the linear function + its intercept 
        /// to find the X and Y given a Z
        /// </summary>
        /// <param name="mP1"></param>
        /// <param name="mP2"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static Vector3 InterpolateToZ(Vector3 mP1, Vector3 mP2, float value)
        {
            Vector3 delta = mP2 - mP1;
            // Edges flatter than 0.0001 in Z have no single crossing point at a given Z, so they
            // throw instead of dividing by near zero.
            if (Math.Abs(delta.Z) < 0.0001f)
            {
                throw new InvalidOperationException(StringTable.Lookup(15671));
            }

            //calculate percentage between two points
            float fraction = (value - mP1.Z) / delta.Z;
            // The fraction is clamped to 0..1, so a value outside the edge's Z range snaps X and Y
            // to the nearer endpoint. The returned Z is still the requested value.
            if (fraction < 0)
            {
                fraction = 0f;
            }

            if (fraction > 1)
            {
                fraction = 1f;
            }

            float x = mP1.X + (fraction * delta.X);
            float y = mP1.Y + (fraction * delta.Y);

            Vector3 intercept = new Vector3(x,
                                            y,
                                            value);
            return intercept;
        }

        /// <summary>
        /// Calculate the area of the 2D polygon which is the resulting shape
        /// after being cut to be only a plane wide
        /// </summary>
        /// <param name="cutTriangle"></param>
        /// <returns></returns>
        internal static float ComputeProjectedArea(List<Vertex> cutTriangle)
        {
            Vector3 side1 = cutTriangle[1].XYZ - cutTriangle[0].XYZ;
            Vector3 side2 = cutTriangle[2].XYZ - cutTriangle[0].XYZ;
            // This uses only X and Y, so the result is the triangle's footprint area. Example:
            // (0,0), (2,0), (0,2) give |0*0 - 2*2| / 2 = 2.
            float area = Math.Abs((side1.Y * side2.X) - (side1.X * side2.Y)) / 2f;
            return area;
        }

        /// <summary>
        /// Calculate the volume contained in a triangle above a Z
        /// assuming the proportions of triangle remain constant,
        /// we only update the height afterwards
        /// Z surface below the triangle would be the minimum of the vertexes
        /// </summary>
        /// <param name="cutTriangle"></param>
        /// <returns></returns>
        internal static float ComputeTriangleVolume(List<Vertex> cutTriangle)
        {
            // The input must be sorted by ascending Z with index 0 the lowest. If the top two
            // vertices share a height, the solid is a single wedge from the low vertex.
            if (cutTriangle[1].XYZ.Z == cutTriangle[2].XYZ.Z)
            {
                //assuming vectors are sorted
                return ComputeWedgeVolume(cutTriangle[1].XYZ, cutTriangle[2].XYZ, cutTriangle[0].XYZ);
            }
            else
            {
                //assuming vectors are sorted
                Vector3 extra = new Vector3(cutTriangle[2].XYZ.X, cutTriangle[2].XYZ.Y, cutTriangle[1].XYZ.Z);
                float vol1 = ComputeWedgeVolume(cutTriangle[1].XYZ, extra, cutTriangle[0].XYZ);
                float vol2 = ComputeTetrahedronVolume(cutTriangle[0].XYZ, cutTriangle[1].XYZ, cutTriangle[2].XYZ, extra);
                float result = vol1 + vol2;
                return result;
            }
        }

        internal static float ComputeWedgeVolume(Vector3 levelPoint1, Vector3 levelPoint2, Vector3 apex)
        {
            //distance between the same height points
            float ac = (levelPoint1 - levelPoint2).Length();
            //distance of single point from a and b. equivalent of height going up
            float bc = ac > 0f ? Math.Abs(new Vector2(levelPoint2.X - levelPoint1.X, levelPoint2.Y - levelPoint1.Y).Cross2D(new Vector2(apex.X - levelPoint1.X, apex.Y - levelPoint1.Y))) / ac : 0f;
            float height = levelPoint1.Z - apex.Z;

            // The volume between the sloped triangle and the horizontal plane through the apex
            // equals footprint area times mean height, (0+h+h)/3. With footprint area ac*bc/2,
            // that gives ac*bc*h/3. Example: ac=2, bc=3, h=3 gives 6. The apex must be the lowest
            // point or the height goes negative.
            float volume = (ac * height * bc) / 3f;

            return volume;
        }

        /// <summary>
        /// For rotated triangles (don't exist in edge case?)
        /// Idea is to split by a plane paralell to axis line b/w
        /// the two points at the same height, which is the same as the plane at that height
        ///        a
        ///       /|
        ///      / |
        ///     a2 c1
        ///    / | |
        ///   b---b2-c2
        /// Split into a "2d" triangle, whereby Z for all the points is the same
        /// Calculate the volume of the pyramid on triangle a, b, c with its tip at b2
        /// </summary>
        /// <param name="pointA"></param>
        /// <param name="pointB"></param>
        /// <param name="pointC"></param>
        /// <param name="pointB2"></param>
        /// <returns></returns>
        internal static float ComputeTetrahedronVolume(Vector3 pointA, Vector3 pointB, Vector3 pointC, Vector3 pointB2)
        {
            //find plane equation Ax + By +Cz + D = 0
            //using a x,y,z

            Vector3 ab = pointB - pointA;
            Vector3 bc = pointC - pointB;
            Vector3 abc = Vector3.Cross(ab, bc);
            // Collinear A, B and C span no plane, so there is no distance to measure and the
            // method throws.
            if (abc.LengthSquared() == 0)
            {
                throw new InvalidOperationException(StringTable.Lookup(15081));
            }

            float ea = abc.X;
            float eb = abc.Y;
            float ec = abc.Z;
            // (ea, eb, ec) is the unnormalised plane normal. The distance below divides by its
            // length, so the normal's scale cancels out.
            float ed = -(ea * pointA.X + eb * pointA.Y + ec * pointA.Z);

            //calculate distance from b2 to plane
            float dist = (float)Math.Abs(
                (ea * pointB2.X + eb * pointB2.Y + ec * pointB2.Z + ed) / Math.Sqrt(ea * ea + eb * eb + ec * ec));

            //base area * height /3 is the formula for volume of a pyramid

            float result = Triangle.Area(pointA, pointB, pointC) * dist / 3f;
            return result;
        }

        /// <summary>
        /// Find distance of point 1 from the line segment determined by two points (point 2 and point 3)
        /// Points are in 2d
        /// </summary>
        /// <param name="point"></param>
        /// <param name="segmentStart"></param>
        /// <param name="segmentEnd"></param>
        /// <returns></returns>
        internal static float DistanceToSegmentXY(Vector3 point, Vector3 segmentStart, Vector3 segmentEnd)
        {
            //ignore z for caluculating distance
            Vector3 i2D = point;
            Vector3 j2D = segmentStart;
            Vector3 k2D = segmentEnd;
            i2D.Z = 0;
            j2D.Z = 0;
            k2D.Z = 0;

            float lenSquared = (j2D - k2D).LengthSquared();
            // A zero-length segment reduces to the plain distance to its single point. It also
            // avoids dividing by zero in t.
            if (lenSquared == 0)
            {
                return (j2D - i2D).Length();
            }

            // t is clamped to 0..1, so points beyond either end measure to that endpoint, not to
            // the infinite line.
            float t = Math.Max(0, Math.Min(1, Vector3.Dot(i2D - j2D, k2D - j2D) / lenSquared));
            //projection falls on segment
            var projection = j2D + t * (k2D - j2D);

            return (i2D - projection).Length();
        }

        /// <summary>
        /// Are two 3d points identical within a given distance?
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static bool IsWithinDistance(Vector3 p1, Vector3 p2, float tolerance)
        {
            float dist = (p1 - p2).Length();
            return dist <= tolerance;
        }

        /// <summary>
        /// Are two 2d points identical within a given distance?
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static bool IsWithinDistance(Vector2 p1, Vector2 p2, float tolerance)
        {
            float dist = (p1 - p2).Length();
            return dist <= tolerance;
        }

        /// <summary>
        /// Check if a point in within an irregular polygon
        /// Point in polygon
        /// </summary>
        /// <param name="polygon"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool IsVertexInPolygon(List<Vertex> polygon, Vertex point)
        {
            return IsPointInPolygon(polygon, point.Flat);
        }

        /// <summary>
        /// Check if a point in within an irregular polygon
        /// Point in polygon
        /// </summary>
        /// <param name="polygon"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool IsPointInPolygon(List<Vertex> polygon, Vector2 point)
        {
            int count = polygon.Count;
            int index = 0;
            int crossings = 0;
            // Edges run only between consecutive list entries. The closing edge from the last
            // vertex back to the first is tested only if the list repeats the first vertex at the
            // end.
            while (index < count - 1)
            {
                index++;
                Vector2 start = polygon[index - 1].Flat;
                Vector2 end = polygon[index].Flat;
                float y = point.Y;
                // A ray through a vertex's exact Y would count both edges meeting there. Nudging Y
                // upward makes each vertex belong to just one edge.
                if (y == start.Y || y == end.Y)
                {
                    y += Math.Max(0.0000001f, Math.Abs(y) * 0.0000001f); // must not use same y axis for point and intception
                }

                if (y > Math.Max(start.Y, end.Y)) { continue; }
                if (y < Math.Min(start.Y, end.Y)) { continue; }
                if (point.X > Math.Max(start.X, end.X)) { continue; }
                // The whole edge lies to the right of the point within its Y range, so the
                // rightward ray crosses it without computing the intersection.
                if (point.X < Math.Min(start.X, end.X))
                {
                    crossings++;
                    continue;
                }
                //we will assume there is no rounding
                Vector2 direction = end - start;
                float fraction = (point.Y - start.Y) / direction.Y;
                Vector2 intersection = start + (fraction * direction);
                if (intersection == point)
                {
                    return true;
                }

                // Points within 1e-5 of an edge count as inside, so boundary points return true.
                if (IsWithinDistance(intersection, point, 0.00001f))
                {
                    return true;
                }

                if (point.X <= intersection.X)
                {
                    crossings++;
                    continue;
                }
            }

            // An odd number of crossings to the right means the point is inside.
            return crossings % 2 == 1;
        }

        /// <summary>
        /// Return a point on the line intercept from start to end, which is distance away from start
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static Vector2 StepTowards(Vector2 start, Vector2 end, float distance)
        {
            Vector2 direction = end - start;
            float length = direction.Length();
            // Segments shorter than four times the step are stepped a quarter of their length
            // instead. Example: length 2 and distance 1 gives a step of 0.5. When start equals end
            // the length is 0 and the result is NaN.
            if (length < distance * 4f)
            {
                //if the line is too short cut it down to a quarter of its length
                distance = length / 4f;
            }

            direction = distance * direction / length;
            Vector2 result = start + direction;
            return result;
        }

        public enum PointLocation
        {
            Outside = 0,
            Inside = 1,
            OnBoundary = 2
        }

        /// <summary>
        /// Checks if point lies on the segment from start to end, within a tolerance
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="point"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static bool IsPointOnSegment(Vector2 start, Vector2 end, Vector2 point, float tolerance = 1e-05f)
        {
            Vector2 toPoint = point - start;
            Vector2 segment = end - start;
            // The 2D cross product is the parallelogram area, so this tolerance is absolute area.
            // A longer segment allows a smaller perpendicular offset.
            if (Math.Abs(Cross2D(toPoint, segment)) > tolerance)
            {
                return false;
            }

            // The range check uses the segment's dominant axis so that nearly vertical or
            // horizontal segments still give a meaningful interval. A zero-length segment falls to
            // the X branch and matches only points with start.X.
            if (Math.Abs(segment.X) >= Math.Abs(segment.Y))
            {
                if (segment.X > 0f)
                {
                    return start.X <= point.X && point.X <= end.X;
                }

                return end.X <= point.X && point.X <= start.X;
            }

            if (segment.Y > 0f)
            {
                return start.Y <= point.Y && point.Y <= end.Y;
            }

            return end.Y <= point.Y && point.Y <= start.Y;
        }

        /// <summary>
        /// "Outside" = 0
        /// "Inside" = 1
        /// "On the edges" = 2
        /// Search for point inside a polygon
        /// </summary>
        /// <param name="polygon"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static PointLocation LocatePointInPolygon(List<Vertex> polygon, Vector2 point)
        {
            int count = polygon.Count;
            int index = 0;
            int crossings = 0;
            while (index < count - 1)
            {
                index++;
                Vector2 start = polygon[index - 1].Flat;
                Vector2 end = polygon[index].Flat;

                // The boundary test comes before the crossing count, so vertices and edge points
                // report OnBoundary instead of an even/odd guess.
                if (point == start || point == end || IsPointOnSegment(start, end, point, 1e-06f))
                {
                    //on the boundary
                    return PointLocation.OnBoundary;
                }

                float y = point.Y;
                if (y == start.Y || y == end.Y)
                {
                    // must not use same y axis for point and intception
                    y += 0.00001f;
                }

                if (y == start.Y || y == end.Y)
                {
                    // must not use same y axis for point and intception
                    y += 0.00001f;
                }

                if (y > Math.Max(start.Y, end.Y)) { continue; }
                if (y < Math.Min(start.Y, end.Y)) { continue; }
                if (point.X > Math.Max(start.X, end.X)) { continue; }
                if (point.X < Math.Min(start.X, end.X))
                {
                    crossings++;
                    continue;
                }
                //we will assume there is no rounding
                Vector2 direction = end - start;
                float fraction = (point.Y - start.Y) / direction.Y;
                Vector2 intersection = start + (fraction * direction);
                if (intersection == point)
                {
                    //on the boundary
                    return PointLocation.OnBoundary;
                }

                if (IsWithinDistance(intersection, point, 0.00001f))
                {
                    //on the boundary
                    return PointLocation.OnBoundary;
                }

                if (point.X <= intersection.X)
                {
                    crossings++;
                    continue;
                }
            }

            if (crossings % 2 == 1)
            {
                //inside
                return PointLocation.Inside;
            }
            else
            {
                //outside
                return PointLocation.Outside;
            }
        }

        /// <summary>
        /// check all lines in points and see what intercepts the
        /// extended 2 lines based on line A12  and B12
        /// this the closest line segment to lineB that 
        /// aline intercepts
        /// </summary>
        /// <param name="points"></param>
        /// <param name="lineA1"></param>
        /// <param name="lineA2"></param>
        /// <param name="lineB1"></param>
        /// <param name="lineB2"></param>
        /// <returns></returns>
        public static (Vertex p1, Vertex p2) FindNearestCrossingEdge(List<Vertex> points, Vector2 lineA1, Vector2 lineA2, Vector2 lineB1,
                                                                      Vector2 lineB2)
        {
            int count = points.Count;
            List<(Vertex p1, Vertex p2, float dist)> candidates = new List<(Vertex, Vertex, float)>();
            // Only edges between consecutive points are tested. An edge must cross both line A and
            // line B to be a candidate.
            for (int i = 1; i < count; i++)
            {
                if (TwoDLineSegments.DoIntersect(points[i].Flat, points[i - 1].Flat, lineA1, lineA2))
                {
                    if (TwoDLineSegments.DoIntersect(points[i].Flat, points[i - 1].Flat, lineB1, lineB2))
                    {
                        (float a1Pos, float a2Pos, Vector2 result, bool endPt) a1 =
                            TwoDLineSegments.CalculateInterceptPoint(points[i].Flat, points[i - 1].Flat, lineA1, lineA2);
                        (float a1Pos, float a2Pos, Vector2 result, bool endPt) a2 =
                            TwoDLineSegments.CalculateInterceptPoint(points[i].Flat, points[i - 1].Flat, lineB1, lineB2);
                        // NaN positions mean the exact intercept found nothing, such as parallel
                        // or touching-only segments, so that edge is skipped.
                        if (!float.IsNaN(a1.a1Pos) && !float.IsNaN(a2.a1Pos))
                        {
                            // The score is the mean distance from lineA1 and lineB1 to the
                            // crossing points. The lowest score wins, and on a tie the earlier
                            // edge is kept.
                            float dist = (a1.result - lineA1).Length() + (a2.result - lineB1).Length();
                            dist /= 2f;
                            candidates.Add((points[i - 1], points[i], dist));
                        }
                    }
                }
            }

            if (candidates.Count > 0)
            {
                int bestIndex = -1;
                float bestDistance = float.MaxValue;
                for (int id = 0; id < candidates.Count; id++)
                {
                    if (candidates[id].dist < bestDistance)
                    {
                        bestIndex = id;
                        bestDistance = candidates[id].dist;
                    }
                }

                if (bestIndex >= 0)
                {
                    return (candidates[bestIndex].p1, candidates[bestIndex].p2);
                }
            }

            // (null, null) means no edge crossed both lines.
            return (null, null);
        }

        /// <summary>
        /// The result is positive when second lies counterclockwise of first, negative when
        /// clockwise, and zero when they are parallel.
        /// </summary>
        public static float Cross2D(this Vector2 first, Vector2 second)
        {
            return first.X * second.Y - first.Y * second.X;
        }

        public static int DefaultWeight = 1;

        //Compute Coordinates of center point between A and B
        public static Vector2 Midpoint(Vector2 pointA, Vector2 pointB)
        {
            return pointB + 0.5f * (pointA - pointB);
        }

        /// <summary>
        /// This is an absolute threshold on products of squared coordinates, so whether it is
        /// reached depends on the units and spread of the Offset values.
        /// </summary>
        private static readonly double DeterminantEpsilon = 1e-08;
    }

    public static class TwoDLineSegments
    {
        /// <summary>
        /// Checks if q lies on line seqment pr
        /// </summary>
        /// <param name="p"></param>
        /// <param name="q"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public static bool OnSegment(Vector2 p, Vector2 q, Vector2 r)
        {
            // This checks only the bounding box of p and r. Callers must already know the three
            // points are collinear.
            if (q.X <= Math.Max(p.X, r.X))
                if (q.X >= Math.Min(p.X, r.X))
                    if (q.Y <= Math.Max(p.Y, r.Y))
                        if (q.Y >= Math.Min(p.Y, r.Y))
                            return true;

            return false;
        }

        /// <summary>
        /// Orientation of ordered triplet
        /// returns 0 if p,q amad r are colinear, 1 for clockwise, 2 anticlockwise
        /// </summary>
        /// <param name="p"></param>
        /// <param name="q"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        public static int CalcOrientation(Vector2 p, Vector2 q, Vector2 r)
        {
            // With Y pointing up, a positive value means p, q, r turn clockwise. Values under 1e-6
            // in magnitude count as collinear.
            float val = (q.Y - p.Y) * (r.X - q.X) - (q.X - p.X) * (r.Y - q.Y);

            if (Math.Abs(val) < 0.000001f)
                return 0;
            return (val > 0) ? 1 : 2;
        }

        /// <summary>
        /// Line segmenet p1 - q1
        /// segment p2 - q2
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="q1"></param>
        /// <param name="p2"></param>
        /// <param name="q2"></param>
        /// <returns></returns>
        public static bool DoIntersect(Vector2 p1, Vector2 q1, Vector2 p2, Vector2 q2)
        {
            int o1 = CalcOrientation(p1, q1, p2);
            int o2 = CalcOrientation(p1, q1, q2);
            int o3 = CalcOrientation(p2, q2, p1);
            int o4 = CalcOrientation(p2, q2, q1);
            // In the general case each segment's endpoints lie on opposite sides of the other
            // segment.
            if (o1 != o2 && o3 != o4)
                return true;
            // In the collinear cases, a point lying in the other segment's bounding box means the
            // segments touch or overlap. A shared endpoint counts as intersecting.
            if (o1 == 0 && OnSegment(p1, p2, q1)) return true;
            if (o2 == 0 && OnSegment(p1, q2, q1)) return true;
            if (o3 == 0 && OnSegment(p2, p1, q2)) return true;
            if (o4 == 0 && OnSegment(p2, q1, q2)) return true;
            return false;
        }

        /// <summary>
        /// Find the intercept point of two line segments, where p1 and p2 specify
        /// the first one and q1 q2 the second
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="q1"></param>
        /// <param name="q2"></param>
        /// <returns></returns>
        public static (float a1Pos, float a2Pos, Vector2 result, bool endPt) CalculateInterceptPoint(Vector2 p1,
                                                                                                     Vector2 p2,
                                                                                                     Vector2 q1,
                                                                                                     Vector2 q2)
        {
            (float a1Pos, float a2Pos, Vector2 result, bool endPt) result =
                (float.NaN, float.NaN, Vector2.Zero, false); //may be no intercept

            //check if either point is equal
            if (p1 == q1)
            {
                return (0, 0, p1, true);
            }

            if (p1 == q2)
            {
                return (0, 1, p1, true);
            }

            if (p2 == q1)
            {
                return (1, 0, p2, true);
            }
            if (p2 == q2)
            {
                return (1, 1, p2, true);
            }

            //Find gradients
            Vector2 directionP = p2 - p1;
            Vector2 directionQ = q2 - q1;

            float denominator = directionP.Cross2D(directionQ);

            // A zero denominator means parallel or collinear segments. These keep the NaN result.
            if (denominator != 0)
            {
                // am is the position along p1-p2 and bm the position along q1-q2, both from 0 to
                // 1. Only a crossing inside both segments fills the result.
                float am = (q1 - p1).Cross2D(directionQ) / denominator;
                float bm = (q1 - p1).Cross2D(directionP) / denominator;

                if (am >= 0 && am <= 1 && bm >= 0 && bm <= 1)
                {
                    Vector2 lns = p1 + (am * directionP);
                    result.a1Pos = am;
                    result.a2Pos = bm;
                    result.result = lns;
                }
            }

            return result;
        }
    }

    public class Edge
    {
        private readonly Vertex firstVertex;
        private readonly Vertex secondVertex;
        private int triangleId;

        internal Vertex FirstVertex
        {
            get { return firstVertex; }
        }

        internal Vertex SecondVertex
        {
            get { return secondVertex; }
        }

        public Vector3 Vector1 => FirstVertex.XYZ;

        public Vector3 Vector2 => SecondVertex.XYZ;

        internal int TriangleId { get { return triangleId; } set { triangleId = value; } }

        public Edge(Vertex point1, Vertex point2, int triangleID = -1)
        {
            firstVertex = point1;
            secondVertex = point2;
            TriangleId = triangleID;
        }

        public bool SameAs(Edge other)
        {
            // Edges are the same when they are the same object or join the same two vertices in
            // either order. Vertices are compared with ==.
            if (other != this)
            {
                if (FirstVertex != other.FirstVertex || SecondVertex != other.SecondVertex)
                {
                    return FirstVertex == other.SecondVertex && SecondVertex == other.FirstVertex;
                }
            }

            return true;
        }

        public float Length()
        {
            return (SecondVertex.XYZ - FirstVertex.XYZ).Length();
        }

        public bool ContainsPoint(Vertex point)
        {
            if (FirstVertex == point)
            {
                return true;
            }

            if (SecondVertex == point)
            {
                return true;
            }

            // A 1e-5 match by position is allowed only when point is not flat. Flat vertices must
            // be the very endpoint objects.
            if (point.IsFlat == false
                && (ContourCalculator.IsWithinDistance(FirstVertex.XYZ, point.XYZ, 1e-05f) || ContourCalculator.IsWithinDistance(SecondVertex.XYZ, point.XYZ, 1e-05f)))
            {
                return true;
            }

            return false;
        }

        public Vertex GetOtherPoint(Vertex point)
        {
            if (FirstVertex == point)
            {
                return SecondVertex;
            }

            if (SecondVertex == point)
            {
                return FirstVertex;
            }

            //the nearest vertex is taken as the given point
            float v1Dist = FirstVertex.DistanceTo(point);
            float v2Dist = SecondVertex.DistanceTo(point);
            if (v1Dist < v2Dist)
            {
                return SecondVertex;
            }

            return FirstVertex;
        }

        internal Vector2 Direction2D()
        {
            return SecondVertex.Flat - FirstVertex.Flat;
        }

        internal Vector2 Midpoint2D()
        {
            return (FirstVertex.Flat + SecondVertex.Flat) / 2f;
        }

        internal bool HasVertexAt(Vector3 position)
        {
            return FirstVertex.XYZ == position || SecondVertex.XYZ == position;
        }

        internal (Vector3? intercept, bool flags) IntersectContourLevel(float contourLevel)
        {
            if (FirstVertex.XYZ.Z > contourLevel && SecondVertex.XYZ.Z > contourLevel)
            {
                //both end above the plane, no intercept
                return (null, false);
            }
            if (FirstVertex.XYZ.Z < contourLevel && SecondVertex.XYZ.Z < contourLevel)
            {
                //both end below.
                return (null, false);
            }
            else
            {
                Vector3 dist = SecondVertex.XYZ - FirstVertex.XYZ;
                float distPerc = (contourLevel - FirstVertex.XYZ.Z) / dist.Z;
                // The boolean is true only when the level falls exactly on an endpoint, which is
                // returned as is. Interpolated crossings report false.
                if (distPerc == 1.0f)
                {
                    return (SecondVertex.XYZ, true);
                }
                else if (distPerc == 0f)
                {
                    return (FirstVertex.XYZ, true);
                }
                else
                {
                    // Example: Z from 0 to 10 with level 4 gives distPerc 0.4, so the crossing is
                    // 40% of the way from the first vertex.
                    dist *= distPerc;
                    Vector3 result = FirstVertex.XYZ + dist;

                    return (result, false);
                }
            }
        }

        /// <summary>
        /// Is this edge entirely inside a particular Z plane?
        /// </summary>
        /// <param name="contourLevel"></param>
        /// <returns></returns>
        public bool IsEdgeInContourPlane(float contourLevel)
        {
            return Math.Abs(FirstVertex.XYZ.Z - contourLevel) < 0.0001f
                   && Math.Abs(SecondVertex.XYZ.Z - contourLevel) < 0.0001f;
        }

        internal HashSet<Triangle> GetAdjacentTriangles(Triangle triangle, bool excludeInvalid = true)
        {
            if (triangle == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(15341));
            }

            // This collects every triangle touching either endpoint, not only those sharing the
            // whole edge.
            HashSet<Triangle> neighbours = new HashSet<Triangle>(FirstVertex.Triangles);
            neighbours.UnionWith(SecondVertex.Triangles);
            neighbours.Remove(triangle);
            if (excludeInvalid)
            {
                // Super-geometry and deleted triangles are dropped unless the caller asks to keep
                // them.
                neighbours.RemoveWhere(candidate => candidate.SuperGeometry || candidate.state == Triangle.TriangleState.Empty);
            }

            return neighbours;
        }

        internal Triangle GetSharedTriangle(Triangle triangle, bool excludeInvalid = true)
        {
            if (triangle == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(15274));
            }

            // The intersection keeps triangles that hold both endpoints, that is, the ones sharing
            // this edge. With more than one left, the first in set order is returned.
            HashSet<Triangle> shared = new HashSet<Triangle>(FirstVertex.Triangles);
            shared.IntersectWith(SecondVertex.Triangles);
            shared.Remove(triangle);

            if (excludeInvalid)
            {
                shared.RemoveWhere(candidate => candidate.SuperGeometry || candidate.state == Triangle.TriangleState.Empty);
            }

            if (shared.Count == 0)
            {
                //didn't find it
                return null;
            }

            return shared.First();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }

            Edge e2 = obj as Edge;
            // Equality ignores direction, so A-B equals B-A, matching SameAs.
            return
                FirstVertex == e2?.FirstVertex
                    && SecondVertex == e2?.SecondVertex
                   || FirstVertex == e2?.SecondVertex
                    && SecondVertex == e2?.FirstVertex
                ;
            //because we'd really like Vertex equality to be similar based on
            //the point only, not the relationship...
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so reversed edges hash the same, which keeps hashing consistent
            // with Equals. Only XY is used, cut to whole numbers, so edges close together collide.
            return (((int)FirstVertex.XY.X) ^
                    ((int)FirstVertex.XY.Y) ^
                    ((int)SecondVertex.XY.X) ^
                    ((int)SecondVertex.XY.Y)).GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(StringTable.Lookup(15251), FirstVertex, SecondVertex);
        }

        internal static Edge TakeFirstEdge(List<Edge> edges)
        {
            if (edges == null)
            {
                return null;
            }

            // A null list gives null, but an empty list makes First() throw.
            Edge first = edges.First();
            edges.RemoveAt(0);
            return first;
        }

        internal static Edge TakeMatchingEdge(List<Edge> edges, Predicate<Edge> match)
        {
            if (edges == null)
            {
                return null;
            }

            // Only the first matching edge is removed. With no match the list is left unchanged.
            int index = edges.FindIndex(match);
            if (index < 0)
            {
                return null;
            }

            Edge first = edges[index];
            edges.RemoveAt(index);
            return first;
        }
    }

    /// <summary>
    /// Support use in hashsets for Edge
    /// </summary>
    internal class EdgeComparer : IEqualityComparer<Edge>
    {
        public bool Equals(Edge first, Edge second)
        {
            if (first == null && second == null)
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            // Null equals null here, and a single null never equals an edge.
            return first.SameAs(second);
        }

        public int GetHashCode(Edge edge)
        {
            return edge.GetHashCode();
        }
    }
}
