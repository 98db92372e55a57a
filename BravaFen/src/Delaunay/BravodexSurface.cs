/*
 * Builds a triangulated surface from survey points and derives from it the surface area, perimeter
 * length, contours, cut/fill volumes and a 3D view. A constructor drops consecutive near-duplicate
 * points, splits off a closed perimeter loop and calls Initialize. Initialize centres the
 * vertices, aligns them to a computed plane vector, locks vertices outside the perimeter, sizes a
 * DelaunayMesh from the 2D bounds and inserts the vertices into it. The triangles it returns back
 * all later queries: the volume methods sum per-triangle volumes from ContourCalculator, and
 * Update3DProjection transforms vertices, triangle centre and normal points and axis markers for
 * drawing. The vertices list, the centroid and the bounds are shared state; UpdateCentroid runs
 * before UpdateBounds because the bounds copy the centroid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace BravaFen.Delaunay
{
    /// <summary>
    /// Creates a triangulated surface (Delaunay) from a list of BravodexPoints, calculates the surface area, contour lines and the cut/fill volume relative to a cut level.
    /// </summary>
    public class BravodexSurface
    {
        /// <summary>
        /// Cap on the point count derived from path length alone in GetTracePerimeterNumPoints,
        /// applied before the straightness scaling.
        /// </summary>
        private const int MaxBasePerimeterPoints = 15;
        /// <summary>
        /// Final cap on the value returned by GetTracePerimeterNumPoints after straightness
        /// scaling; for example, 15 scaled by 1.5 gives 23, which is cut to 20.
        /// </summary>
        private const int MaxPerimeterPoints = 20;

        /// <summary>
        /// Every vertex of the surface: kept perimeter vertices first, then elevation vertices,
        /// then any extra vertices the triangulator returns from InsertVertices.
        /// </summary>
        internal List<Vertex> vertices;
        /// <summary>
        /// Kept perimeter vertices in input order, closed by repeating the first vertex object at
        /// the end when the ends differ; empty when no perimeter was supplied.
        /// </summary>
        internal List<Vertex> perimeterVertices;
        internal DelaunayMesh triangulator;
        /// <summary>
        /// The three unit-axis vertices and the origin, held in one list so Update3DProjection can
        /// transform them with the same view as the surface.
        /// </summary>
        internal List<Vertex> axesAndOrigin;

        /// <summary>
        /// Mean XYZ of the unlocked vertices, written by UpdateCentroid and copied into
        /// SurfaceBounds by UpdateBounds.
        /// </summary>
        internal Vector3 Centroid
        {
            get => _boundsCentroid;
            set => _boundsCentroid = value;
        }

        /// <summary>
        /// Min2D, Max2D and Range2D describe the box around the Flat coordinates of unlocked
        /// vertices, as set by UpdateBounds; Initialize and AddPoint use this box to place and size
        /// the triangulator.
        /// </summary>
        internal Vector2 Min2D
        {
            get => _min;
            set => _min = value;
        }

        internal Vector2 Max2D
        {
            get => _max;
            set => _max = value;
        }

        internal Vector2 Range2D
        {
            get => _ranges;
            set => _ranges = value;
        }

        /// <summary>
        /// Holds the vector returned by ContourCalculator.ComputePlaneNormal, which is then passed
        /// to the alignment and projection calls as their plane reference.
        /// </summary>
        internal Vector3 Pivot
        {
            get => _meanPoint;
            set => _meanPoint = value;
        }

        /// <summary>
        /// A list of Triangles that comprise the triangulated surface.
        /// </summary>
        public List<Triangle> Triangulation
        {
            get => _triangulation;
            internal set => _triangulation = value;
        }
        /// <summary>
        /// A list of Vector3 that represent every Vertex of a Triangle.
        /// </summary>
        public Vector3[] TrianglePoints
        {
            get => _trianglePoints;
            internal set => _trianglePoints = value;
        }
        /// <summary>
        /// The Bounds object for the surface.
        /// </summary>
        public Bounds SurfaceBounds { get; internal set; } = new Bounds();
        /// <summary>
        /// The Vertex that represents the X axis in 3d.
        /// </summary>
        public Vertex AxisX { get; internal set; }
        /// <summary>
        /// The Vertex that represents the Y axis in 3d.
        /// </summary>
        public Vertex AxisY { get; internal set; }
        /// <summary>
        /// The Vertex that represents the Z axis in 3d.
        /// </summary>
        public Vertex AxisZ { get; internal set; }
        /// <summary>
        /// The Vertex that represents the Axis origin.
        /// </summary>
        public Vertex Origin { get; internal set; }
        /// <summary>
        /// A Vector3 representing the lighting direction for the surface. Used for shading.
        /// </summary>
        public Vector3 LightVector { get; set; }
        /// <summary>
        /// The Surface area for the surface.
        /// </summary>
        public float SurfaceArea { get; internal set; } = 0.0f;
        /// <summary>
        /// The length of the outer perimeter of the surface, the combined length of the polyline.
        /// </summary>
        public float OuterPerimeterLength { get; internal set; } = 0.0f;

        private Vector3 _boundsCentroid;
        private Vector2 _min;
        private Vector2 _max;
        private Vector2 _ranges;
        private Vector3 _meanPoint;
        private List<Triangle> _triangulation;
        private Vector3[] _trianglePoints;
        /// <summary>
        /// Passed to Triangle.Area for every triangle; a change takes effect only at the next
        /// UpdateSurfaceMetrics, which runs in Initialize and AddPoint.
        /// </summary>
        public bool ExcludeVerticalFaceFromSurfaceArea { get; set; } = true;

        /// <summary>
        /// Writes one comma-separated X, Y, Z line per input point to a CSV file named from the
        /// current tick count, so successive calls produce separate files.
        /// </summary>
        internal void ExportPointsToFile(List<BravodexPoint> inputData)
        {
          StringBuilder data = new StringBuilder();
          foreach (BravodexPoint point in inputData)
          {
            data.AppendLine(point.XYZ[0] + ", " + point.XYZ[1] + ", " + point.XYZ[2]);
          }
          File.WriteAllText($"C:\\Temp\\SurfaceData_{DateTime.Now.Ticks}.csv", data.ToString());
        }

    /// <summary>
    /// Constructs a triangulated surface from a list of perimeter points and a list of elevation points.
    /// </summary>
    /// <param name="perimeterPoints"></param>
    /// <param name="elevationPoints"></param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    public BravodexSurface(List<BravodexPoint> perimeterPoints, List<BravodexPoint> elevationPoints)
    {
      if (perimeterPoints == null)
      {
        throw new ArgumentNullException(nameof(perimeterPoints));
      }

      if (elevationPoints == null)
      {
        throw new ArgumentNullException(nameof(elevationPoints));
      }

      // The three-point rule is checked on the raw input counts, before near-duplicate points are
      // dropped below.
      if (perimeterPoints.Count + elevationPoints.Count < 3)
        throw new ArgumentException("There has to be at least three points to create a valid surface.");

      vertices = new List<Vertex>();
      perimeterVertices = new List<Vertex>();


      // lastPoint carries across both loops, so the first elevation point is also compared against
      // the last kept perimeter point.
      Vertex lastPoint = null;

      foreach (var mpc in perimeterPoints)
      {
        Vertex v = new Vertex(mpc);

        if (lastPoint != null)
        {
          // A point whose squared distance to the previously kept point is under 0.001 (about
          // 0.0316 units apart) is skipped; only consecutive points are compared, so a repeat
          // further back in the list is kept.
          if ((v.XYZ - lastPoint.XYZ).LengthSquared() < 0.001f)
          {
            continue;
          }
        }

        perimeterVertices.Add(v);
        vertices.Add(v);
        lastPoint = v;
      }

      // Elevation points go into vertices only and never join the perimeter loop.
      foreach (var mpc in elevationPoints)
      {
        Vertex v = new Vertex(mpc);

        if (lastPoint != null)
        {
          if ((v.XYZ - lastPoint.XYZ).LengthSquared() < 0.001f)
          {
            continue;
          }
        }

        vertices.Add(v);
        lastPoint = v;
      }

      // Close the loop: if the first and last perimeter vertices are more than 0.00001 apart, the
      // first vertex object is appended again; it is not added to vertices a second time.
      if (perimeterVertices.Count != 0)
      {
        if ((perimeterVertices.First().XYZ - perimeterVertices.Last().XYZ).Length() > 0.00001f)
        {
          perimeterVertices.Add(perimeterVertices.First());
        }
      }

      Initialize();
    }

        /// <summary>
        /// Constructs a triangulated surface from a list of points.
        /// </summary>
        /// <param name="points"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public BravodexSurface(List<BravodexPoint> points)
        {
            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }

            int limit = points.Count;
            if (limit < 3)
                throw new ArgumentException("There has to be at least three points to create a valid surface.");

            vertices = new List<Vertex>();
            perimeterVertices = new List<Vertex>();

            // perimeter stays true only while the leading points are flagged Perimeter; the first
            // kept point with any other function ends the run, and any later Perimeter-flagged
            // point is treated as an ordinary elevation vertex.
            bool perimeter = true;
            Vertex lastPoint = null;

            for (int i = 0; i < limit; i++)
            {
                var mpc = points[i];
                Vertex v = new Vertex(mpc);

                if (lastPoint != null)
                {
                    // Skipped near-duplicates reach continue before the perimeter test, so they
                    // neither join the loop nor end the leading perimeter run.
                    if ((v.XYZ - lastPoint.XYZ).LengthSquared() < 0.001f)
                    {
                        continue;
                    }
                }

                if (perimeter && mpc.SurfaceFunction == BravodexPoint.SurfaceFunctionEnum.Perimeter)
                    perimeterVertices.Add(v);
                else
                    perimeter = false;

                vertices.Add(v);
                lastPoint = v;
            }

            if (perimeterVertices.Count != 0)
            {
                if ((perimeterVertices.First().XYZ - perimeterVertices.Last().XYZ).Length() > 0.00001f)
                {
                    perimeterVertices.Add(perimeterVertices.First());
                }
            }

            Initialize();
        }

    internal void Initialize()
        {
            // First pass: centre and align all vertices so that the inside-polygon test below
            // works in the aligned frame.
            UpdateCentroid(false);
            _meanPoint = ContourCalculator.ComputePlaneNormal(vertices);
            ContourCalculator.AlignVerticesToNormal(vertices, _meanPoint);
            Quaternion q;

            // A non-perimeter vertex outside the perimeter polygon is locked; UpdateCentroid and
            // UpdateBounds skip locked vertices, so they neither move the centre nor enlarge the
            // box used to size the triangulator.
            if (perimeterVertices.Count > 0)
            {
                foreach (var i in vertices)
                {
                    if (!perimeterVertices.Contains(i))
                    {
                        if (!ContourCalculator.IsVertexInPolygon(perimeterVertices, i))
                        {
                            i.IsLocked = true;
                        }
                    }
                }
            }

            // Second pass repeats the centroid, plane vector and alignment without the locked
            // vertices; the quaternion from this alignment becomes the triangulator's Rotation.
            UpdateCentroid(false);
            _meanPoint = ContourCalculator.ComputePlaneNormal(vertices);
            q = ContourCalculator.AlignVerticesToNormal(vertices, _meanPoint);
            UpdateBounds();
            // The triangulator is centred on the middle of the 2D box, with a width of 1.6 times
            // the box's larger side; a 40 by 25 box gives 64.
            float roughWidth = Math.Max(Range2D.X, Range2D.Y);
            roughWidth *= 1.6f;
            triangulator = new DelaunayMesh(Min2D + (Range2D / 2.0f), roughWidth, perimeterVertices);
            triangulator.Rotation = q;

            // InsertVertices returns the triangles and any vertices it created; the new vertices
            // are appended so that later bounds, volume and projection work include them.
            var result = triangulator.InsertVertices(vertices);
            Triangulation = result.Item1;
            vertices.AddRange(result.Item2);

            // TrianglePoints and the metrics are derived from Triangulation, so they can only be
            // computed after it is set.
            TrianglePoints = ContourCalculator.GetTrianglePositions(Triangulation);

            UpdateSurfaceMetrics();

            // Axis markers are unit vectors plus the origin; they are created after triangulation
            // and take no part in it.
            AxisX = new Vertex(new Vector3(1f, 0f, 0f));
            AxisY = new Vertex(new Vector3(0f, 1f, 0f));
            AxisZ = new Vertex(new Vector3(0f, 0f, 1f));
            Origin = new Vertex(Vector3.Zero);
            axesAndOrigin = new List<Vertex> { AxisX, AxisY, AxisZ, Origin };

            // Fixed default light direction, normalized so that its dot product with a unit face
            // direction is a cosine; callers can replace LightVector before projecting.
            LightVector = Vector3.Normalize(new Vector3(0.4699f, 0.1710f, 0.8660f));

        }

        /// <summary>
        /// Returns the perimeter of the surface as a list of Edges, which has the start and end point of every line segment.
        /// </summary>
        /// <returns></returns>
        public List<Edge> GetPerimeter()
        {
            // Returns the triangulator's Edges, or null when there is no triangulator.
            return triangulator?.Edges;
        }

        internal void UpdateSurfaceMetrics()
        {
            // Requires both Triangulation and triangulator to be set; the area is summed per
            // triangle and the perimeter length is read from the triangulator.
            SurfaceArea = ComputeSurfaceArea(Triangulation, ExcludeVerticalFaceFromSurfaceArea);
            OuterPerimeterLength = triangulator.TotalEdgeLength;
        }

        /// <summary>
        /// Return the calculated contour lines for the triangulated surface.
        /// </summary>
        /// <param name="contourStepSize"></param>
        /// <returns></returns>
        public List<ContourLine> CalculateContourLines(float contourStepSize)
        {
            // The contours are built from the current Triangulation at the given step and are not
            // stored; pass them to the contour overload of Update3DProjection to get screen
            // points.
            return ContourGenerator.BuildContours(Triangulation, contourStepSize);
        }

        /// <summary>
        /// Plain sum of per-triangle areas, so an empty list gives 0.
        /// </summary>
        internal static float ComputeSurfaceArea(List<Triangle> tris, bool excludeVertical)
        {
            float surfaceArea = 0.0f;

            foreach (var tri in tris)
            {
                surfaceArea += tri.Area(excludeVertical);
            }

            return surfaceArea;
        }

        /// <summary>
        /// Returns a Volume object that contains the cut/fill volume of the triangulated surface relative to the cut level.
        /// </summary>
        /// <param name="cutLevel"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public Volume CalculateVolume(float cutLevel, CancellationToken? ct)
        {
            // All totals start at zero, so with no triangulation the result is all zeros at the
            // given cut level.
            Volume volumeData = new Volume() { CutLevel = cutLevel, CutVolume = 0, FillVolume = 0, NettVolume = 0 };

            if (Triangulation != null)
            {
                foreach (var t in Triangulation)
                {
                    // For each triangle, the volume above the level adds to cut, and the value
                    // from ComputeVolumeBetweenLevels adds to fill.
                    float c = ContourCalculator.ComputeVolumeAboveLevel(t.Vertices, cutLevel);
                    float f = ContourCalculator.ComputeVolumeBetweenLevels(t.Vertices, cutLevel);

                    volumeData.CutVolume += c;
                    volumeData.FillVolume += f;

                    // Cancellation is checked once per triangle and raises
                    // OperationCanceledException, so no partial result is returned.
                    ct?.ThrowIfCancellationRequested();
                }
            }

            // A positive nett value means fill exceeds cut; for example, cut 12 and fill 15 give
            // 3.
            volumeData.NettVolume = volumeData.FillVolume - volumeData.CutVolume;
            return volumeData;
        }

        /// <summary>
        /// Calculates the combined cut volume for a triangulated surface, Pass NaN as the cut level to use the minimum surface height as cut level.
        /// </summary>
        /// <param name="cutLevel">The cutLevel</param>
        /// <returns></returns>
        internal float CalculateCutVolume(float cutLevel = float.NaN)
        {
            // With NaN, the level becomes the lowest Z over all vertices, locked and
            // triangulator-added ones included, so every triangle is measured from that lowest
            // point.
            if (float.IsNaN(cutLevel))
            {
                cutLevel = float.MaxValue;
                foreach (var xyz in vertices)
                {
                    if (xyz.XYZ.Z < cutLevel)
                    {
                        cutLevel = xyz.XYZ.Z;
                    }
                }
            }

            float volume = 0.0f;

            if (Triangulation != null)
            {
                foreach (var t in Triangulation)
                {
                    // Only the cut side is summed here; fill is not computed.
                    volume += ContourCalculator.ComputeVolumeAboveLevel(t.Vertices, cutLevel);
                }
            }

            return volume;
        }

        /// <summary>
        /// Calculate the surface cut level where total cut volume equals total fill volume (neutral cut level)
        /// </summary>
        /// <param name="ct">CancellationToken</param>
        /// <param name="minStepSize">This is the minimum step size that the search will reach, so the upward or downward search will continue until the search step is no larger than this value</param>
        /// <param name="maxAbsVolumeError">This will allow the search to finish when the Nett Volume is below this value in either a negative or positive direction. Setting this value to 0.001 means that the final neutral volume will be within -0.001m3 and 0.001m3. Must be larger than 0.0.</param>
        /// <returns></returns>
        public Volume FindNettZeroCutLevel(CancellationToken? ct, float minStepSize, float maxAbsVolumeError)
        {
            // The height range is taken over all vertices, including locked and triangulator-added
            // ones.
            float minV = float.MaxValue;
            float maxV = float.MinValue;

            foreach (var xyz in vertices)
            {
                if (xyz.XYZ.Z < minV)
                {
                    minV = xyz.XYZ.Z;
                }
                if (xyz.XYZ.Z > maxV)
                {
                    maxV = xyz.XYZ.Z;
                }
            }

            var volumeData = new Volume() { CutLevel = 0.0f, CutVolume = 0, FillVolume = 0, NettVolume = 0 };
            int iterations = 0;

            if (Triangulation != null)
            {
                // Bisection on the fraction of the height range: start at the middle, move by a
                // quarter, and halve the move on each pass.
                float iterPercent = 0.5f;
                float stepPercent = 0.25f;
               
                float range = maxV - minV;
                do
                {
                    iterations++;
                    // For minV 10 and maxV 20 the first level is 15. If nett is positive the next
                    // level is 12.5, otherwise 17.5, and the moves then shrink to 1.25, 0.625 and
                    // so on.
                    float dVal = (range * iterPercent) + minV;
                    volumeData.CutLevel = dVal;
                    volumeData.CutVolume = 0;
                    volumeData.FillVolume = 0;

                    foreach (var t in Triangulation)
                    {
                        float c = ContourCalculator.ComputeVolumeAboveLevel(t.Vertices, dVal);
                        float f = ContourCalculator.ComputeVolumeBetweenLevels(t.Vertices, dVal);

                        volumeData.CutVolume += c;
                        volumeData.FillVolume += f;
                    }

                    volumeData.NettVolume = volumeData.FillVolume - volumeData.CutVolume;

                    // The step check runs after the level is evaluated and before it moves, so the
                    // returned volumes always belong to the returned CutLevel. With range 10 and
                    // minStepSize 0.1, the moves are 2.5, 1.25, 0.625, 0.3125, 0.156 and 0.078, so
                    // at most six passes run.
                    if (range * stepPercent <= minStepSize)
                    {
                        //accurate enough to stop
                        break;
                    }

                    // Positive nett (fill above cut) lowers the level; otherwise the level is
                    // raised. A nett of exactly zero also raises iterPercent, but the loop
                    // condition then ends the search with the zero-nett level still stored.
                    if (volumeData.NettVolume > 0.0)
                    {
                        iterPercent -= stepPercent;
                    }
                    else
                    {
                        iterPercent += stepPercent;
                    }

                    stepPercent /= 2.0f;

                    // Cancellation is checked once per pass. The loop ends once the nett volume is
                    // within maxAbsVolumeError either way, and because moving iterPercent does not
                    // touch volumeData, the level and volumes still match.
                    ct?.ThrowIfCancellationRequested();
                } while (Math.Abs(volumeData.NettVolume) > maxAbsVolumeError);
            }

            // Iterations stays 0 and CutLevel stays 0 when there is no triangulation.
            volumeData.Iterations = iterations;
            return volumeData;
        }

        /// <summary>
        /// Experimental - This adds a point to the triangulated surface and Delaunay Triangulation.
        /// </summary>
        /// <param name="point"></param>
        [Obsolete]
        public void AddPoint(BravodexPoint point)
        {
            Vertex vert = new Vertex(point);

            // A point that ContourCalculator.BothAtOrigin matches against the first vertex is
            // ignored, and nothing changes.
            if (ContourCalculator.BothAtOrigin(vertices[0], vert))
            {
                return;
            }

            vertices.Add(vert);


            // The forced path updates the centroid as a running mean over vertices.Count using the
            // just-added last vertex: an old value of 2 over three vertices plus a new point at 6
            // gives (2*3+6)/4 = 3 on that axis.
            UpdateCentroid(true);
            Vector3 tempMean = ContourCalculator.ComputePlaneNormal(vertices);

            // The new vertex is projected onto the current plane first; tempMean, the plane vector
            // recomputed with the vertex included, decides whether the current frame still fits.
            ContourCalculator.ProjectVertexToPlane(vert, _meanPoint);

            // Fast path: if the plane vector barely changed and the point lies inside the
            // triangulator's area, only this vertex is inserted.
            if (ContourCalculator.AreNearlyParallel(tempMean, _meanPoint) && triangulator.IsWithinBounds(vert))
            {
                Triangulation = triangulator.InsertVertex(vert);
            }
            else
            {
                // Otherwise everything is rebuilt: adopt the new plane vector, realign, recompute
                // the 2D box, and reset the triangulator at 1.2 times the larger side before
                // reinserting all vertices.
                _meanPoint = tempMean;
                ContourCalculator.AlignVerticesToNormal(vertices, _meanPoint);

                UpdateBounds();

                float roughWidth = Math.Max(Range2D.X, Range2D.Y);
                roughWidth *= 1.2f;

                triangulator.Reset(Min2D + (Range2D / 2.0f), roughWidth);
                var result = triangulator.InsertVertices(vertices);

                Triangulation = result.Item1;
                vertices.AddRange(result.Item2);
            }

            TrianglePoints = ContourCalculator.GetTrianglePositions(Triangulation);

            UpdateSurfaceMetrics();
        }

        /// <summary>
        /// Calculates the projection of the triangulated surface.
        /// </summary>
        /// <param name="orbit"></param>
        /// <param name="elevation"></param>
        /// <param name="useOrtho"></param>
        /// <param name="depthSort"></param>
        /// <param name="calcShading"></param>
        public void Update3DProjection(float orbit, float elevation, bool useOrtho = false, bool depthSort = true, bool calcShading = true)
        {
            // Sines and cosines of the two view angles are computed once and passed to every
            // transform call.
            float hElev = (float)Math.Cos((double)elevation);
            float vElev = (float)Math.Sin((double)elevation);
            float hOrbit = (float)Math.Cos((double)orbit);
            float vOrbit = (float)Math.Sin((double)orbit);
            float width;

            // The scale width is the largest of the three 3D ranges, with X then Y preferred on
            // ties, times 1.4; ranges 10, 4 and 2 give 14.
            if (SurfaceBounds.Range.X >= SurfaceBounds.Range.Y && SurfaceBounds.Range.X >= SurfaceBounds.Range.Z)
            {
                width = SurfaceBounds.Range.X;
            }
            else if (SurfaceBounds.Range.Y >= SurfaceBounds.Range.X && SurfaceBounds.Range.Y >= SurfaceBounds.Range.Z)
            {
                width = SurfaceBounds.Range.Y;
            }
            else
            {
                width = SurfaceBounds.Range.Z;
            }

            width *= 1.4f;

            foreach (var p in vertices)
            {
                // Every vertex, locked ones included, is transformed with the same centre, scale
                // and angles; the last argument is the inverse of useOrtho.
                ContourCalculator.TransformVertexToContourPlane(p, _boundsCentroid, width, hOrbit, vOrbit, hElev, vElev, !useOrtho);
            }

            Vector3 dir = new Vector3(1.0f, 0.0f, 0.0f);

            if (Triangulation != null)
            {
                foreach (var t in Triangulation)
                {
                    ContourCalculator.TransformVertexToContourPlane(t.CentrePoint, _boundsCentroid, width, hOrbit, vOrbit, hElev, vElev, !useOrtho);
                    ContourCalculator.TransformVertexToContourPlane(t.NormalPoint, _boundsCentroid, width, hOrbit, vOrbit, hElev, vElev, !useOrtho);

                    // The face direction comes from the transformed centre and normal points, so
                    // it is measured in view space.
                    Vector3 faceDir = Vector3.Normalize(t.NormalPoint.Shift - t.CentrePoint.Shift);

                    // A face is marked as a back face when its view-space direction has a zero or
                    // negative component along the +X reference in dir.
                    float dot = Vector3.Dot(faceDir, dir);
                    double surfaceAngle = Math.Acos(dot);

                    if (dot > 0.0f)
                        t.BackFace = false;
                    else
                        t.BackFace = true;

                    if (calcShading)
                    {
                        // Shade is the ratio of the face's angle to +X over its angle to
                        // LightVector. Ratios above 1 are inverted so the result stays within
                        // 0..1; angles of 1.0 and 0.5 give 2, which is stored as 0.5.
                        double currAng = Math.Acos(Vector3.Dot(faceDir, LightVector));
                        double shade = surfaceAngle / currAng;

                        if (shade > 1.0)
                        {
                            shade = 1.0 / shade;
                        }

                        if (shade < 0.0)
                        {
                            shade = 0.0;
                        }

                        t.Shading = (float)shade;

                    }
                }

                //so we draw sides of choice behind
                if (depthSort)
                {
                    // Sorts the public Triangulation list in place by centre-point Z, largest
                    // first, so the list's order follows the most recent projection.
                    Triangulation.Sort((a, b) => b.CentrePoint.Shift.Z.CompareTo(a.CentrePoint.Shift.Z));
                }
            }

            // Axes and origin are transformed last, with the same parameters, so they line up with
            // the surface.
            foreach (var p in axesAndOrigin)
            {
                ContourCalculator.TransformVertexToContourPlane(p, _boundsCentroid, width, hOrbit, vOrbit, hElev, vElev, !useOrtho);
            }

        }

        /// <summary>
        /// Calculates the projection of the triangulated surface with contours
        /// </summary>
        /// <param name="orbit"></param>
        /// <param name="elevation"></param>
        /// <param name="contourLines"></param>
        /// <param name="useOrtho"></param>
        /// <param name="depthSort"></param>
        /// <param name="calcShading"></param>
        public void Update3DProjection(float orbit, float elevation, List<ContourLine> contourLines, bool useOrtho = false, bool depthSort = true, bool calcShading = true)
        {
            // Apart from the contour projection, this overload runs the same steps as the overload
            // without contours, so the two give matching surface output only while they stay
            // identical.
            float hElev = (float)Math.Cos((double)elevation);
            float vElev = (float)Math.Sin((double)elevation);
            float hOrbit = (float)Math.Cos((double)orbit);
            float vOrbit = (float)Math.Sin((double)orbit);
            float width;

            if (SurfaceBounds.Range.X >= SurfaceBounds.Range.Y && SurfaceBounds.Range.X >= SurfaceBounds.Range.Z)
            {
                width = SurfaceBounds.Range.X;
            }
            else if (SurfaceBounds.Range.Y >= SurfaceBounds.Range.X && SurfaceBounds.Range.Y >= SurfaceBounds.Range.Z)
            {
                width = SurfaceBounds.Range.Y;
            }
            else
            {
                width = SurfaceBounds.Range.Z;
            }

            width *= 1.4f;

            foreach (var p in vertices)
            {
                ContourCalculator.TransformVertexToContourPlane(p, _boundsCentroid, width, hOrbit, vOrbit, hElev, vElev, !useOrtho);
            }

            // Each contour's Points2D is replaced with a new list on every call, holding one
            // projected 2D point per contour point and using the same transform as the surface.
            if (contourLines != null)
            {
                foreach (var c in contourLines)
                {
                    c.Points2D = new List<Vector2>();
                    foreach (var p in c.Points)
                    {
                        c.Points2D.Add(ContourCalculator.TransformPoint(p, _boundsCentroid, width, hOrbit, vOrbit, hElev, vElev, !useOrtho));
                    }
                }
            }

            Vector3 dir = new Vector3(1.0f, 0.0f, 0.0f);

            if (Triangulation != null)
            {
                foreach (var t in Triangulation)
                {
                    ContourCalculator.TransformVertexToContourPlane(t.CentrePoint, _boundsCentroid, width, hOrbit, vOrbit, hElev, vElev, !useOrtho);
                    ContourCalculator.TransformVertexToContourPlane(t.NormalPoint, _boundsCentroid, width, hOrbit, vOrbit, hElev, vElev, !useOrtho);

                    Vector3 faceDir = Vector3.Normalize(t.NormalPoint.Shift - t.CentrePoint.Shift);

                    float dot = Vector3.Dot(faceDir, dir);
                    double surfaceAngle = Math.Acos(dot);

                    if (dot > 0.0f)
                        t.BackFace = false;
                    else
                        t.BackFace = true;

                    if (calcShading)
                    {
                        double currAng = Math.Acos(Vector3.Dot(faceDir, LightVector));
                        double shade = surfaceAngle / currAng;

                        if (shade > 1.0)
                        {
                            shade = 1.0 / shade;
                        }

                        if (shade < 0.0)
                        {
                            shade = 0.0;
                        }

                        t.Shading = (float)shade;

                    }
                }

                //so we draw sides of choice behind
                if (depthSort)
                {
                    Triangulation.Sort((a, b) => b.CentrePoint.Shift.Z.CompareTo(a.CentrePoint.Shift.Z));
                }
            }

            foreach (var p in axesAndOrigin)
            {
                ContourCalculator.TransformVertexToContourPlane(p, _boundsCentroid, width, hOrbit, vOrbit, hElev, vElev, !useOrtho);
            }
        }

        internal void UpdateCentroid(bool forceRecalc = false)
        {
          // A full recompute averages the XYZ of unlocked vertices only.
          if (!forceRecalc)
          {
            int i = 0;
            Vector3 m = Vector3.Zero;
            foreach (var v in vertices)
            {
              if (!v.IsLocked)
              {
                m += v.XYZ;
                i++;
              }
            }
            m /= i;
            _boundsCentroid = m;
          }
          else
          {
            // The running-mean path assumes the stored centroid covers every vertex but the last,
            // and that exactly one vertex was appended since it was computed.
            Vector3 m = _boundsCentroid;
            m *= vertices.Count - 1;
            m += vertices.Last().XYZ;
            m /= vertices.Count;
            _boundsCentroid = m;
          }

          // Offset is refreshed for every vertex, locked ones too, relative to the new centroid.
          foreach (var v in vertices)
              v.Offset = v.XYZ - _boundsCentroid;
        }

        internal void UpdateBounds()
        {
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            Vector3 minV = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 maxV = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            // Locked vertices are skipped; the 2D limits come from Flat and the 3D limits from
            // XYZ, so both boxes cover the same set of vertices.
            foreach (var v in vertices)
            {
                if (!v.IsLocked)
                {
                    if (v.Flat.X < min.X)
                    {
                        min.X = v.Flat.X;
                    }
                    if (v.Flat.Y < min.Y)
                    {
                        min.Y = v.Flat.Y;
                    }
                    if (v.Flat.X > max.X)
                    {
                        max.X = v.Flat.X;
                    }
                    if (v.Flat.Y > max.Y)
                    {
                        max.Y = v.Flat.Y;
                    }
                    if (v.XYZ.X < minV.X)
                    {
                        minV.X = v.XYZ.X;
                    }
                    if (v.XYZ.Y < minV.Y)
                    {
                        minV.Y = v.XYZ.Y;
                    }
                    if (v.XYZ.Z < minV.Z)
                    {
                        minV.Z = v.XYZ.Z;
                    }
                    if (v.XYZ.X > maxV.X)
                    {
                        maxV.X = v.XYZ.X;
                    }
                    if (v.XYZ.Y > maxV.Y)
                    {
                        maxV.Y = v.XYZ.Y;
                    }
                    if (v.XYZ.Z > maxV.Z)
                    {
                        maxV.Z = v.XYZ.Z;
                    }
                }
            }
            Min2D = min;
            Max2D = max;
            Range2D = Max2D - Min2D;
            SurfaceBounds.Maximums = maxV;
            SurfaceBounds.Minimums = minV;
            SurfaceBounds.Range = maxV - minV;
            // Center is the box midpoint, while Centroid is the vertex mean from UpdateCentroid,
            // which therefore has to run first for this copy to be current.
            SurfaceBounds.Center = SurfaceBounds.Minimums + (SurfaceBounds.Range / 2.0f);
            SurfaceBounds.Centroid = Centroid;
        }


        /// <summary>
        /// Calculate the number of points across the perimeter when using the trace method.
        /// </summary>
        /// <param name="pathDistance"></param>
        /// <param name="directDistance"></param>
        /// <returns></returns>
        public static int GetTracePerimeterNumPoints(float pathDistance, float directDistance)
        {
            float widthFactor;

            if (pathDistance <= 2.0f)
            {
                widthFactor = 1.5f;
            }
            else if (pathDistance <= 5.0f)
            {
                widthFactor = 1.0f;
            }
            else if (pathDistance <= 10.0f)
            {
                widthFactor = 0.667f;
            }
            else
            {
                widthFactor = 0.5f;
            }

            // The base count is one point per widthFactor of path length, rounded up and capped at
            // MaxBasePerimeterPoints; a path of 8 uses factor 0.667 and gives ceil(11.99) = 12.
            float count = (float)Math.Ceiling(pathDistance / widthFactor);

            if (count > MaxBasePerimeterPoints)
            {
                count = MaxBasePerimeterPoints;
            }

            // Straightness is path length over direct distance: below 1.2 the count shrinks by a
            // quarter, from 2.0 it grows by a third, and from 3.5 it grows by half. Path 8 and
            // direct 4 give 2.0, so 12*1.333 = 15.996, which rounds up to 16. A directDistance of
            // 0 with a positive path gives infinity and takes the 1.5 branch.
            float straightness = pathDistance / directDistance;

            if (straightness < 1.2f)
            {
                count *= 0.75f;
            }
            else if (straightness >= 3.5f)
            {
                count *= 1.5f;
            }
            else if (straightness >= 2.0f)
            {
                count *= 1.333f;
            }

            int ret = (int)Math.Ceiling(count);

            if (ret > MaxPerimeterPoints)
            {
                ret = MaxPerimeterPoints;
            }

            return ret;
        }
  }
}
