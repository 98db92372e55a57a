using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace BravaFen
{
    internal class PlanarProjector
    {
        /**
         * Stores current state and metadata for handling projections
         * */
        private ProjectionModeEnum m_ProjectionMode;
        /// <summary>
        /// Angles are stored in radians; the *_Mod fields are temporary offsets added on top of the
        /// base angle.
        /// </summary>
        private double m_View_Azimuth;
        private double m_View_Azimuth_Mod;
        /// <summary>
        /// The initializer is overwritten by the constructor, which defaults the altitude to 0.
        /// </summary>
        private double m_View_Altitude = QuaternionMath.ThirtyDegreesRad;        // 30 degrees
        private double m_View_Altitude_Mod;
        private float m_FOV_Deg = 10f;
        private List<BravodexPoint> m_pointsToProject;
        internal BravodexResult Result;
        private Utils.BoundingData m_BoundingBox = new Utils.BoundingData();

        /// <summary>
        /// Zoom is the eye distance used in the perspective divide, not a field of view in degrees,
        /// despite the backing name. It is recomputed from the extents on each bounding-box call.
        /// </summary>
        public float Zoom {  get { return m_FOV_Deg; } set { m_FOV_Deg = value; } }

        /**
         * Derived azimuth
         * */
        public double EffectiveAzimuth
        {
            get
            {
                return m_View_Azimuth + m_View_Azimuth_Mod;
            }
        }

        /**
         * Derived altitude
         */
        public double EffectiveElevation
        {
            get
            {
                return m_View_Altitude + m_View_Altitude_Mod;
            }
        }

        /** 
         * Mutable projection mode
         * */
        public ProjectionModeEnum ProjectionMode
        {
            get
            {
                return m_ProjectionMode;
            }

            set
            {
                // Changing mode does not reproject; a later projection call is needed.
                if (m_ProjectionMode != value)
                {
                    m_ProjectionMode = value;
                }
            }
        }
      
        /**
         * Mutable Base Azimuth - will automatically update point projections if changed
         * */
        public double AzimuthDegrees
        {
            get
            {
                return m_View_Azimuth * 180.0 / Math.PI;
            }
            set
            {
                double newAzim = value * Math.PI / 180.0;
                if(m_View_Azimuth != newAzim)
                {
                    m_View_Azimuth = newAzim;
                    Reproject(m_pointsToProject);
                }
            }
        }

        /**
         * Mutable Base Altitude - will automatically update point projections if changed
         * */
        public double ElevationDegrees
        {
            get
            {
                return m_View_Altitude * 180.0 / Math.PI;
            }
            set
            {
                double newAlt = value * Math.PI / 180.0;
                if (m_View_Altitude != newAlt)
                {
                    m_View_Altitude = newAlt;
                    Reproject(m_pointsToProject);
                }
            }
        }

        /**
         * (Re)Initialise the state and modes
         * */
        public PlanarProjector(BravodexResult result, 
            ProjectionModeEnum projectionMode=ProjectionModeEnum.PlanView,
            double viewAz = 0.0, double viewAlt = 0.0)
        {
            Result = result;

            m_ProjectionMode = projectionMode;
            m_View_Azimuth = viewAz * Math.PI / 180.0;
            m_View_Altitude = viewAlt * Math.PI / 180.0;
        }

        /**
         * Change the Azimuth modifier 
         * and trigger update of point projections
         * */
        public void SetAzimuthDelta(double azim_deg, bool fixNewAltitude=false)
        {
            // Deltas are added directly to radian angles, so the value is taken in radians despite
            // the _deg name. fixNewAltitude folds the delta into the base angle.
            m_View_Azimuth_Mod = azim_deg;

            if(fixNewAltitude)
            {
                m_View_Azimuth = EffectiveAzimuth;
                m_View_Azimuth_Mod = 0.0;
            }

            Reproject(m_pointsToProject);
        }

        public void SetElevationDelta(double alt_deg, bool fixNewAltitude = false)
        {
            m_View_Altitude_Mod = alt_deg;

            if(fixNewAltitude)
            {
                m_View_Altitude = EffectiveElevation;
                m_View_Altitude_Mod = 0.0;
            }

            Reproject(m_pointsToProject);
        }

        /**
         * Change both base Altitude and Azimuth modifiers
         * and trigger update of point projections
         * */
        public void SetDeltas(double azim_deg, double alt_deg, 
            bool fixNewAttitude = false)
        {
            m_View_Azimuth_Mod = azim_deg;
            m_View_Altitude_Mod = alt_deg;

            if (fixNewAttitude)
            {
                m_View_Azimuth = EffectiveAzimuth;
                m_View_Altitude = EffectiveElevation;
                m_View_Azimuth_Mod = 0.0;
                m_View_Altitude_Mod = 0.0;
            }

            Reproject(m_pointsToProject);
        }

        /**
         * Change both base attitude AND modifier - hard set attitude
         * and trigger update of point projections
         * */
        public void SetAngles(double azim_deg, double alt_deg)
        {
            // Stored without degree conversion, unlike AzimuthDegrees, so these arguments are
            // radians.
            m_View_Azimuth = azim_deg;
            m_View_Azimuth_Mod = 0.0;
            m_View_Altitude = alt_deg;
            m_View_Altitude_Mod = 0.0;

            Reproject(m_pointsToProject);
        }

        /**
         * Calc bounding box values inc. ground plane - typically display purposes only
         * */
        private void CalcBoundingBoxValues(List<BravodexPoint> measurementPoints)
        {
            // Set an initial bounding box size
            double derivedBoundingBox = double.MinValue;
            double[] distance = new double[3];

            // The box is computed under the result lock because the points, including ground
            // positions, are shared with whatever updates the result.
            lock (Result.Lock_Pose)
            {
                // In Free3D mode ground positions count toward the box, since the ground grid is
                // drawn in that view.
                if (Result.ProjectionMode == ProjectionModeEnum.Free3D)
                {
                    m_BoundingBox = Geometry.ComputeBoundingBox(measurementPoints, x => x.XYZ, x => x.GroundXYZ, true);
                }
                else
                {
                    m_BoundingBox = Geometry.ComputeBoundingBox(measurementPoints, x => x.XYZ, null, false);
                }

                // Update bounding box size
                foreach (var point in measurementPoints)
                {
                    // Only these point types, plus targets below, widen the extent; ground grid
                    // points and other types are ignored, so a regenerated grid cannot feed back
                    // into its own size.
                    if (point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default
                        || point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.FlightPoint
                        || point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.ArcPoint)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            distance[i] = point.XYZ[i] - m_BoundingBox.Centroid[i];
                            derivedBoundingBox = Math.Max(derivedBoundingBox, Math.Abs(distance[i]));

                            distance[i] = point.GroundXYZ[i] - m_BoundingBox.Centroid[i];
                            derivedBoundingBox = Math.Max(derivedBoundingBox, Math.Abs(distance[i]));
                        }
                    }
                    else if(point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.TargetPoint)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            distance[i] = point.XYZ[i] - m_BoundingBox.Centroid[i];
                            // Targets are drawn with a radius, so the radius is added to each axis
                            // offset to keep the whole target inside the view.
                            derivedBoundingBox = Math.Max(derivedBoundingBox, Math.Abs(distance[i]) + point.TargetRadius);

                            distance[i] = point.GroundXYZ[i] - m_BoundingBox.Centroid[i];
                            derivedBoundingBox = Math.Max(derivedBoundingBox, Math.Abs(distance[i]) + point.TargetRadius);
                        }
                    }
                }
            }
            // The view distance is 3.6 times the largest single-axis offset from the centroid.
            // Example: a largest offset of 2 gives Zoom 7.2, which keeps every point well short of
            // the perspective divide by zero in OrientPointToView. With no qualifying points the
            // value stays at double.MinValue and Zoom becomes a huge negative number.
            Zoom = (float)(derivedBoundingBox * 3.6);
        }

        /**
         * Create a temporary ground (z=0) plane if projections require it
         * */
        public void AddGroundPlane(List<BravodexPoint> measurementPoints)
        {
            if(ProjectionMode == ProjectionModeEnum.Free3D)
            {
                if(Result.GroundPlane!= null)
                {
                    // A grid built with a different line count is discarded and rebuilt; otherwise
                    // the existing grid is only refitted to the new box.
                    if (Result.GroundPlane.NumGridLines != Result.GroundGridSize)
                    {
                        Result.GroundPlane = null;
                    }
                }
                if(Result.GroundPlane == null)
                {
                    Result.GroundPlane = new BravodexGroundPlane(Result.GroundGridSize, m_BoundingBox);
                }
                else
                {
                    Result.GroundPlane.BuildGrid(m_BoundingBox);
                }
                // Grid points are appended to the caller's list so they are projected and bounded
                // with the measurement. Call this after CalcBoundingBoxValues: the grid is built
                // from the box computed there.
                measurementPoints.AddRange(Result.GroundPlane.gridPoints);
            }
        }

        /**
         * Triggers the generation of projected points into 2D plane
         * for a specific result.
         * If result is null, assume we're doing a multi-result calc
         * and do all of them.
         * */
        public Utils.BoundingBox GetBoundingBox(int? resultInd = null, double? suggestedDrawingScale = null)
        {
            List<BravodexPoint> measurementPoints = new List<BravodexPoint>();

            lock(Result.Lock_Pose)
            {
                if(!resultInd.HasValue)
                {
                    // Get measurement points
                    measurementPoints.AddRange(Result.Points);

                    // Get measurements from other results
                    if (Result.Results != null)
                    {
                        foreach(BravodexResult res in Result.Results)
                        {
                            measurementPoints.AddRange(res.Points);
                        }
                    }
                }
                else if(resultInd == 0)
                {
                    // Get measurement points
                    measurementPoints.AddRange(Result.Points);
                }
                else if(Result.Results.Count > (resultInd - 1))
                {
                    // Get measurement points
                    measurementPoints.AddRange(Result.Results[resultInd.Value-1].Points);
                }
                else
                {
                    return null;
                }
            }

            // Get target points
            lock (Result.TargetPoints)
            {
                if (Result.TargetPoints.Count > 0)
                {
                   measurementPoints.AddRange(Result.TargetPoints);
                }
            }

            // Calculate our viewing area
            CalcBoundingBoxValues(measurementPoints);
            // Single-result 3D views pull the camera back by a further 45 percent on top of the
            // 3.6 factor. This must come after CalcBoundingBoxValues, which overwrites Zoom.
            if(resultInd.HasValue && ProjectionMode == ProjectionModeEnum.Free3D)
            {
                Zoom = (float)(Zoom * 1.45f);
            }
            // Construct ground plane for 3D perspective view
            AddGroundPlane(measurementPoints);

            // Do projection based on current orientation
            Reproject(measurementPoints, suggestedDrawingScale);

            if(resultInd.HasValue && ProjectionMode == ProjectionModeEnum.Free3D)
            {
                if(resultInd.Value > 0)
                {
                    // Subpoints use the ground plane of the parent result
                    Result.Results[resultInd.Value - 1].GroundPlane = Result.GroundPlane;
                }
            }

            Utils.BoundingData projectedBounds;
            lock (Result.Lock_Pose)
            {
                // The returned extents are taken from projected coordinates, so they reflect the
                // current view angles and perspective.
                if (Result.ProjectionMode == ProjectionModeEnum.Free3D)
                {
                    // Extents of the projected points
                    projectedBounds = Geometry.ComputeBoundingBox(measurementPoints, x => x.ProjXYZ,
                        x => x.ProjGroundXYZ, true);
                }
                else
                {
                    projectedBounds = Geometry.ComputeBoundingBox(measurementPoints, x => x.ProjXYZ, null, false);
                }
            }

            return Utils.BoundingBox.FromBoundingData(projectedBounds);
        }

        /**
         * Updates the specified result extents, using only the points
         * between each result's start and finish points
         * */
        public Utils.BoundingBox GetBoundingBoxWithEnds(int? resultInd = null, double? suggestedDrawingScale = null)
        {
            List<BravodexPoint> measurementPoints = new List<BravodexPoint>();

            lock (Result.Lock_Pose)
            {
                if (!resultInd.HasValue)
                {
                    // Get measurement points
                    AddPointsBetweenEnds(measurementPoints, Result.Points,
                        Result.StartPoint, Result.FinishPoint);

                    // Get measurements from other results
                    if (Result.Results != null)
                    {
                        foreach (BravodexResult res in Result.Results)
                        {
                            AddPointsBetweenEnds(measurementPoints, res.Points,
                                  res.StartPoint, res.FinishPoint);
                        }
                    }
                }
                else if (resultInd == 0)
                {
                    // Get measurement points
                    AddPointsBetweenEnds(measurementPoints, Result.Points,
                        Result.StartPoint, Result.FinishPoint);
                }
                else if (Result.Results.Count > (resultInd - 1))
                {
                    // Get measurement points
                    AddPointsBetweenEnds(measurementPoints, Result.Results[resultInd.Value - 1].Points,
                         Result.Results[resultInd.Value - 1].StartPoint, Result.Results[resultInd.Value - 1].FinishPoint);
                }
                else
                {
                    return null;
                }
            }

            // Get target points
            lock (Result.TargetPoints)
            {
                if (Result.TargetPoints.Count > 0)
                {
                    measurementPoints.AddRange(Result.TargetPoints);
                }
            }

            // Calculate our viewing area
            CalcBoundingBoxValues(measurementPoints);
            if (resultInd.HasValue && ProjectionMode == ProjectionModeEnum.Free3D)
            {
                Zoom = (float)(Zoom * 1.45f);
            }

            // Construct ground plane for 3D perspective view
            AddGroundPlane(measurementPoints);

            // Do projection based on current orientation
            Reproject(measurementPoints, suggestedDrawingScale);

            if (resultInd.HasValue && ProjectionMode == ProjectionModeEnum.Free3D)
            {
                if (resultInd.Value > 0)
                {
                    // Subpoints use the ground plane of the parent result
                    Result.Results[resultInd.Value - 1].GroundPlane = Result.GroundPlane;
                }
            }

            Utils.BoundingData projectedBounds;
            lock (Result.Lock_Pose)
            {
                if (Result.ProjectionMode == ProjectionModeEnum.Free3D)
                {
                    // Extents of the projected points
                    projectedBounds = Geometry.ComputeBoundingBox(measurementPoints, x => x.ProjXYZ,
                        x => x.ProjGroundXYZ, true);
                }
                else
                {
                    projectedBounds = Geometry.ComputeBoundingBox(measurementPoints, x => x.ProjXYZ, null, false);
                }
            }

            return Utils.BoundingBox.FromBoundingData(projectedBounds);
        }

        /**
         * Adds the points whose timestamps lie between the start and finish points
         * */
        internal void AddPointsBetweenEnds(List<BravodexPoint> measurementPoints, List<BravodexPoint> points,
            BravodexPoint start, BravodexPoint finish)
        {
            // Both ends are inclusive. A null start or finish throws.
            measurementPoints.AddRange(points.FindAll(x => x.Timestamp >= start.Timestamp && x.Timestamp <= finish.Timestamp));
        }

        /**
         * Create a set of points that exclude ground points and useless control flow points
         * */
        internal static void CollectPathPoints(BravodexResult result, List<BravodexPoint> measurementPoints)
        {
            foreach (BravodexPath path in result.Paths)
            {
                switch (path.PathType)
                {
                    case BravodexPath.BravodexPathType.Null:
                        break;
                    case BravodexPath.BravodexPathType.Dot2Dot:
                        // We have a different array for these point
                        measurementPoints.AddRange(path.m_PointsPause);
                        break;
                    case BravodexPath.BravodexPathType.StraightLine:
                        measurementPoints.Add(path.FirstPoint);
                        measurementPoints.Add(path.LastPoint);
                        break;
                    case BravodexPath.BravodexPathType.Trace:
                    case BravodexPath.BravodexPathType.SmoothTrace:
                        measurementPoints.AddRange(path.m_Points);
                        break;
                    case BravodexPath.BravodexPathType.Arc:
                    case BravodexPath.BravodexPathType.Circle:
                        measurementPoints.AddRange(path.ArcResult.ArcPoints);
                        measurementPoints.Add(path.ArcResult.CentrePoint);
                        // We have a different array for these points
                        measurementPoints.AddRange(path.m_PointsPause);
                        break;
                    case BravodexPath.BravodexPathType.Wall:
                        measurementPoints.AddRange(path.WallPoints);
                        measurementPoints.AddRange(path.m_PointsPause);
                        break;
                    default:
                        break;
                }
            }
        }

        /**
         * Does projections of the given points using the current azimuth/altitude
         * */
        internal void Reproject(List<BravodexPoint> pointsToProject, double? suggestedDrawingScale = null)
        {
            // An empty or null list falls back to the result's own points. The list used is
            // remembered so that later angle changes reproject the same set.
            if(pointsToProject == null || pointsToProject.Count == 0)
            {
                pointsToProject = Result.Points;
            }
            m_pointsToProject = pointsToProject;

            lock(Result.Lock_Pose)
            {
                switch (m_ProjectionMode)
                {
                    case ProjectionModeEnum.PlanView:
                        ProjectPlanView(pointsToProject, suggestedDrawingScale);
                        break;
                    case ProjectionModeEnum.BestFitPlane:
                        ProjectBestFitPlane(pointsToProject, suggestedDrawingScale);
                        break;
                    case ProjectionModeEnum.Free3D:
                        OrbitalProjection(pointsToProject, suggestedDrawingScale);
                        break;
                }
            }

            // Called outside the lock, after all projected coordinates are written.
            Result.ClearGroundPlane();
        }

        /**
         * Centre the display projection on the result's centre point
         * */
        internal void ScaleCircleDrawing()
        {
            BravodexPoint centrePoint = Result.CentrePoint;
            if (centrePoint == null)
            {
                return;
            }

            // Measure max distance between Centre pt and all other points
            double maxDist = 0.0;         // We need the largest distance to scale entire view
            foreach (BravodexPoint point in  Result.Points)
            {
                // Distance is the true 3D distance from the centre, so the scale does not change
                // as the view rotates.
                maxDist = Math.Max(QuaternionMath.Norm(QuaternionMath.SubtractVectors(point.XYZ, centrePoint.XYZ)), maxDist);

                // Update display projection, include projection centrepoint adjustment
                for (int i = 0; i < 3; i++)
                {
                    // Display coordinates are offset by the centre point's projection, which puts
                    // the centre at the display origin.
                    point.ProjXYZ_Display[i] = point.ProjXYZ[i] - centrePoint.ProjXYZ[i];
                    point.ProjGroundXYZ_Display[i] = point.ProjGroundXYZ[i] - centrePoint.ProjGroundXYZ[i];
                }
            }

            // The 2.4 factor leaves a margin. Example: the farthest point 5 away gives a drawing
            // scale of 12, so display coordinates span about plus or minus 0.42.
            Result.DrawingScale = maxDist * 2.4;
        }

        
        /**
         * Apply a centre of mass projection
         * */
        internal void UpdateDrawingScale(List<BravodexPoint> pointsToProject)
        {
            double[] centre;
            if (Result.CentrePoint != null)
            {
                // With a centre point, its projected XYZ is subtracted from projected
                // coordinates; otherwise the centre comes from the projected points themselves.
                centre = Result.CentrePoint.ProjXYZ;
            }
            else
            {
                centre = Geometry.ComputeFlightPointCenter(pointsToProject, x => x.ProjXYZ, x => x.ProjGroundXYZ, true);
            }
            double maxDistance = 0.0;         // We need the largest distance to scale entire view
            foreach (BravodexPoint point in pointsToProject)
            {
                for (int i = 0; i < 3; i++)
                {
                    point.ProjXYZ_Display[i] = point.ProjXYZ[i] - centre[i];
                    point.ProjGroundXYZ_Display[i] = point.ProjGroundXYZ[i] - centre[i];
                    // Centre points never widen the scale; targets widen it by their radius on
                    // each axis.
                    if (point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.TargetPoint)
                    {
                        // Targets should be scaled up to for proper desplay
                        double dist = Math.Abs(point.ProjXYZ_Display[i]) + point.TargetRadius;
                        dist = Math.Max(dist, Math.Abs(point.ProjGroundXYZ_Display[i]) + point.TargetRadius);
                        maxDistance = Math.Max(maxDistance, dist);
                    }
                    else if (point.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.CentrePoint)
                    {
                        maxDistance = Math.Max(maxDistance, Math.Abs(point.ProjXYZ_Display[i]));
                        maxDistance = Math.Max(maxDistance, Math.Abs(point.ProjGroundXYZ_Display[i]));
                    }
                }
            }

            // The same 2.4 margin as in ScaleCircleDrawing, here taken from the largest per-axis
            // offset rather than the radial distance.
            Result.DrawingScale = maxDistance * 2.4;
        }


        /**
         * Scales the projection based on a method specific to what we're using 
         * the data for
         * */
        internal void NormalizeDisplay(List<BravodexPoint> pointsToProject, double? suggestedDrawingScale = null)
        {
            // We need to center the measurement so we can update our display properties
            if(Result.Mode == BravodexModes.Circle && !Result.HasSubLayers())
            {
                // In Circle mode we center on the centre point
                ScaleCircleDrawing();
            }
            else
            {
                UpdateDrawingScale(pointsToProject);
            }
       
            // Without a suggested scale, only the non-3D views are divided by the drawing scale;
            // the perspective divide already scales the 3D view. A suggested scale is applied in
            // every mode, so several views can share one scale.
            if (!suggestedDrawingScale.HasValue)
            {
                // Standard Display Scaling - not applied to the 3D view
                if (m_ProjectionMode != ProjectionModeEnum.Free3D)
                {
                    foreach (BravodexPoint point in pointsToProject)
                    {
                        // Only X and Y are scaled; Z holds depth or zero and is left as it is.
                        for (int i = 0; i < 2; i++)
                        {
                            point.ProjXYZ_Display[i] /= Result.DrawingScale;
                            point.ProjGroundXYZ_Display[i] /= Result.DrawingScale;
                        }
                    }
                }
            }
            else
            {
                foreach (BravodexPoint point in pointsToProject)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        point.ProjXYZ_Display[i] /= suggestedDrawingScale.Value;
                        point.ProjGroundXYZ_Display[i] /= suggestedDrawingScale.Value;
                    }
                }
            }

        }

        /**
         * Project XYZ points into a simple 2D plan view projection
         * */
        internal void ProjectPlanView(List<BravodexPoint> pointsToProject = null, double? suggestedDrawingScale = null)
        {
            if (pointsToProject == null)
            {
                pointsToProject = Result.Points;
            }

            // Project points
            foreach (BravodexPoint point in pointsToProject)
            {
                point.ProjXYZ[0] = point.XYZ[0];
                point.ProjXYZ[1] = point.XYZ[1];
                // Plan view drops height entirely. Ground projections are flattened the same way.
                point.ProjXYZ[2] = 0.0;
                point.ProjGroundXYZ[0] = point.GroundXYZ[0];
                point.ProjGroundXYZ[1] = point.GroundXYZ[1];
                point.ProjGroundXYZ[2] = 0.0;
            }

            // Apply scaling
            NormalizeDisplay(pointsToProject, suggestedDrawingScale);
        }

        /**
         * Generates a normal to a best fit plane for the
         * given point projections
         * */
        internal static bool TryFitPlane(out double[] centrePoint, out double[] normal, List<BravodexPoint> pointsToProject = null, double? suggestedDrawingScale = null)
        {
            // Check that the points can be projected at all
            if (pointsToProject == null || pointsToProject.Count < 3)
            {
                centrePoint = new double[3];
                normal = new double[3];
                return false;
            }

            centrePoint = Geometry.ComputeCentroidAndOffsets(pointsToProject);

            // Find best fit plane for all 3D points
            // We may have a special ignore type so skip those points
            List<double[]> pointsXYZ = new List<double[]>();
            foreach (var point in pointsToProject)
            {
                // Ignore, centre and arc points are left out of the fit but are still projected,
                // so arc samples do not bias the plane.
                if (point.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.IgnorePoint
                    && point.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.CentrePoint && point.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.ArcPoint)
                {
                    pointsXYZ.Add(point.WorkXYZ);
                }
            }

            normal = Geometry.FitPlaneNormal(pointsXYZ, -1);
            return normal != null;
        }

        /**
         * Projects the points onto a best fit plane
         * */
        internal void ProjectBestFitPlane(List<BravodexPoint> pointsToProject = null, double? suggestedDrawingScale = null)
        {
            if (pointsToProject == null)
            {
                pointsToProject = Result.Points;
            }
            // Check that the points can be projected at all
            if(pointsToProject.Count < 3)
            {
                // With fewer than 3 points no plane exists, so plan view is used instead.
                ProjectPlanView(pointsToProject, suggestedDrawingScale);
                return;
            }
            // The return value is not used; WorkXYZ, read below, is presumably filled by this
            // call.
            Geometry.ComputeCentroidAndOffsets(pointsToProject);
            // Find best fit plane for all 3D points
            // We may have a special ignore type so skip those points
            List<double[]> pointsXYZ = new List<double[]>();
            foreach (var point in pointsToProject)
            {
                if (point.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.IgnorePoint
                    && point.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.CentrePoint && point.BravodexPointType != BravodexPoint.BravodexPointTypeEnum.ArcPoint)
                {
                    pointsXYZ.Add(point.WorkXYZ);
                }
            }
            double[] normal = Geometry.FitPlaneNormal(pointsXYZ, -1);

            if (normal != null)
            {
                // Rotation taking the plane normal to the vertical
                double[] projectionNormalPlane = QuaternionMath.RotationBetween(normal, new double[] { 0, 0, 1 }, true);

                // Rotate points into the plane
                foreach (var point in pointsToProject)
                {
                    // ProjXYZ is replaced with a new array here, whereas other modes write into
                    // the existing one.
                    point.ProjXYZ = QuaternionMath.RotateVector(point.XYZ, projectionNormalPlane, false);
                    point.ProjXYZ[2] = 0.0;
                }
            }

            // Apply scaling
            NormalizeDisplay(pointsToProject, suggestedDrawingScale);

        }

        /**
        *  Generate a simple set of vectors for a path
        */
        internal static List<double[]> ProjectPathPoints(BravodexPath path, List<BravodexPoint> pointsToProject, bool returnAsNormalForm = false)
        {
            List<double[]> projectionAxes = new List<double[]>();

            int numPoints = pointsToProject.Count;

            // With fewer than 3 points the raw X and Y are returned as 2-element arrays. The
            // normal form adds a placeholder identity-like entry (1,0,0,0) and a +Z normal.
            if (numPoints < 3)
            {
                // Need at least three tracked points to create a plane
                for (int i = 0; i < numPoints; i++)
                {
                    double[] ptXYZ = pointsToProject[i].XYZ;
                    projectionAxes.Add(new double[] { ptXYZ[0], ptXYZ[1] });
                }

                if (returnAsNormalForm)
                {
                    projectionAxes.Add(new double[] { 1, 0, 0, 0 });
                    projectionAxes.Add(new double[] {0,0,1 } );
                }
            }
            else
            {
                // Calculate an average "centre" point
                double[] centrePt = new double[] { 0, 0, 0 };
                // The first and last samples are skipped when averaging, so the centre uses
                // numPoints - 2 points. Example: 5 points average indices 1 to 3.
                for (int i = 1; i < numPoints - 1; i++)
                {
                    centrePt = QuaternionMath.AddVectors(centrePt, pointsToProject[i].XYZ);       // Skip first and last points as might have drag
                }
                for (int i = 0; i < 3; i++)
                {                                                               // Renormalise
                    centrePt[i] /= (numPoints - 2);
                }

                // Direction from CP to first point
                double[] nCP = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(centrePt, pointsToProject.First().XYZ));

                // Take the last measured point, calculate the component normal on this
                double[] projPlaneNormal = new double[3];
                int index = numPoints;

                // Walks back from the last point until one is not collinear with the first
                // direction, giving a non-zero plane normal. Fully collinear input leaves the
                // normal at zero.
                while (QuaternionMath.Norm(projPlaneNormal) == 0 && index > 0)
                {
                    index--;
                    double[] fpPt = pointsToProject[index].XYZ;

                    double[] nCurr = QuaternionMath.Normalize(QuaternionMath.SubtractVectors(centrePt, fpPt));

                    projPlaneNormal = QuaternionMath.Cross(nCP, nCurr);
                }

                QuaternionMath.Norm(projPlaneNormal);

                // Rotation taking the plane normal to the vertical
                double[] projNormalPlane = QuaternionMath.RotationBetween(projPlaneNormal, new double[] { 0, 0, 1 }, true);

                // Rotate all points into the projection plane
                foreach (var point in pointsToProject)
                {
                    double[] ptProjXYZ = QuaternionMath.RotateVector(point.XYZ, projNormalPlane, false);
                    projectionAxes.Add(ptProjXYZ);
                }

                // When requested, the rotation and then the normal are appended after the
                // projected points, so callers must strip the last two entries.
                if (returnAsNormalForm)
                {
                    projectionAxes.Add(projNormalPlane);
                    projectionAxes.Add(projPlaneNormal);
                }
            }

            return projectionAxes;
        }

        /**
         * Do a generation of projection axes for a traced path, excluding ground points
         * */
        internal static List<double[]> ProjectPauseSegments(BravodexPath path, bool returnAsNormalForm = false)
        {
            // Do a generation of projection axes for a traced path, excluding ground points
            List<double[]> projectionAxes = new List<double[]>();

            // Pause points are held in m_PointsPause, separate from m_Points.
            int numPoints = path.m_PointsPause.Count;        // We have a different array for these points - watch out

            if (numPoints < 3)
            {
                // Need at least three tracked points to create a plane
                for (int i = 0; i < numPoints; i++)
                {
                    double[] ptXYZ = path.m_PointsPause[i].XYZ;
                    projectionAxes.Add(new double[] { ptXYZ[0], ptXYZ[1] });
                }

                if (returnAsNormalForm)
                {
                    projectionAxes.Add(new double[] { 1, 0, 0, 0 });
                    projectionAxes.Add(new double[] { 0, 0, 1 });

                }
            }
            else
            {
                // Center the points
                List<BravodexPoint> tracedPointsCentered = Geometry.CenterPoints(path.m_PointsPause).Item1;

                // Create an XYZ array of the centered points
                List<double[]> pointsXYZ = new List<double[]>();
                foreach (BravodexPoint tracePoint in tracedPointsCentered)
                {
                    pointsXYZ.Add(tracePoint.XYZ);
                }

                // Get best fit normal
                double[] normal = Geometry.FitPlaneNormal(pointsXYZ, -1);

                // If the fit fails with 3 or more points, an empty list is returned, even in
                // normal form.
                if (normal != null)
                {
                    // Rotation taking the plane normal to the vertical
                    double[] projectionNormalPlane = QuaternionMath.RotationBetween(normal, new double[] { 0, 0, 1 }, true);

                    // Rotate points into the plane
                    foreach (BravodexPoint movement in path.m_PointsPause)
                    {
                        double[] ptPOP = QuaternionMath.RotateVector(movement.XYZ, projectionNormalPlane, false);

                        projectionAxes.Add(ptPOP);
                    }

                    if (returnAsNormalForm)
                    {
                        projectionAxes.Add(projectionNormalPlane);
                        projectionAxes.Add(normal);
                    }

                }
            }

            return projectionAxes;
        }

        /**
         * Helper function to do a "flat earth" (z=0) projection
         * of a best fit plane of all points
         * */
        internal static List<double[]> ProjectPoints(List<BravodexPoint> measurementPoints, bool returnAsNormalForm = false)
        {
            List<double[]> pointExtents = new List<double[]>();

            int numPoints = measurementPoints.Count;

            if (numPoints < 3)
            {
                // Need at least three tracked points to create a plane
                for (int i = 0; i < numPoints; i++)
                {
                    double[] ptXYZ = measurementPoints[i].XYZ;
                    pointExtents.Add(new double[] { ptXYZ[0], ptXYZ[1], 0 });
                }

                // The under-3 case appends only the 4-element placeholder and no normal; the
                // fitted case appends only the rotation.
                if (returnAsNormalForm)
                {
                    pointExtents.Add(new double[] { 1, 0, 0, 0 });
                } 
            }
            else
            {
                // Center the points
                List<BravodexPoint> tracedPointsCentered = Geometry.CenterPoints(measurementPoints).Item1;

                // Create an XYZ array of the centered points
                List<double[]> pointsXYZ = new List<double[]>();
                foreach (BravodexPoint tracePoint in tracedPointsCentered)
                {
                    pointsXYZ.Add(tracePoint.XYZ);
                }

                // Get best fit normal
                double[] normal = Geometry.FitPlaneNormal(pointsXYZ, -1);

                if (normal != null)
                {
                    // Rotation taking the plane normal to the vertical
                    double[] projectionNormalPlane = QuaternionMath.RotationBetween(normal, new double[] { 0, 0, 1 }, true);

                    // Rotate points into the plane
                    foreach (BravodexPoint movement in measurementPoints)
                    {
                        // Project onto a plane to display true traced path
                        double[] ptPOP = QuaternionMath.RotateVector(movement.XYZ, projectionNormalPlane, false);

                        pointExtents.Add(ptPOP);
                    }

                    if (returnAsNormalForm)
                    {
                        pointExtents.Add(projectionNormalPlane);
                    }

                }
            }

            return pointExtents;
        }

        /**
         * Helper function to do a "flat earth" (z=0) projection
         * of a best fit plane of all points
         * Returns projected points
         * */
        internal static List<BravodexPoint> CreateProjectedPoints(List<BravodexPoint> measurementPoints)
        {
            List<BravodexPoint> pointProjections = new List<BravodexPoint>();

            int numPoints = measurementPoints.Count;

            if (numPoints < 3)
            {
                // Need at least three tracked points to create a plane
                for (int i = 0; i < numPoints; i++)
                {
                    double[] ptXYZ = measurementPoints[i].XYZ;
                    // Under 3 points, a flattened copy keeps X and Y and zeroes Z, while carrying
                    // over the source point's other data.
                    BravodexPoint newPt = new BravodexPoint(new double[] { ptXYZ[0], ptXYZ[1], 0 }, measurementPoints[i]);
                    pointProjections.Add(newPt);
                }
            }
            else
            {
                // Center the points
                List<BravodexPoint> tracedPointsCentered = Geometry.CenterPoints(measurementPoints).Item1;

                // Create an XYZ array of the centered points
                List<double[]> pointsXYZ = new List<double[]>();
                foreach (BravodexPoint tracePoint in tracedPointsCentered)
                {
                    pointsXYZ.Add(tracePoint.XYZ);
                }

                // Get best fit normal
                double[] normal = Geometry.FitPlaneNormal(pointsXYZ, -1);

                // If no normal is fitted, the result is empty for 3 or more points.
                if (normal != null)
                {
                    // Rotation taking the plane normal to the vertical
                    double[] projectionNormalPlane = QuaternionMath.RotationBetween(normal, new double[] { 0, 0, 1 }, true);

                    // Rotate points into the plane
                    foreach (BravodexPoint movement in measurementPoints)
                    {
                        // Project onto a plane to display true traced path
                        double[] ptPOP = QuaternionMath.RotateVector(movement.XYZ, projectionNormalPlane, false);
                        BravodexPoint pt = new BravodexPoint(ptPOP, movement);
                        pointProjections.Add(pt);
                    }
                }
            }

            return pointProjections;
        }

        /**
         * Apply an orbital, e.g. 3D projection
         * */
        private void OrbitalProjection(List<BravodexPoint> pointsToProject = null, double? suggestedDrawingScale = null)
        {
            if (pointsToProject == null)
            {
                pointsToProject = Result.Points;
            }

            // Precalculate cosines and sines - we generate a lot of points
            double cosAlt = Math.Cos(m_View_Altitude + m_View_Altitude_Mod);
            double sinAlt = Math.Sin(m_View_Altitude + m_View_Altitude_Mod);
            double cosAz = Math.Cos(m_View_Azimuth + m_View_Azimuth_Mod);
            double sinAz = Math.Sin(m_View_Azimuth + m_View_Azimuth_Mod);

            // Allocate reusable memory to prevent constant GC allocs
            double[] tempDeltaVec = new double[3];
            double[] tempXYAlt = new double[3];
            double[] tempXYZEarthOrient = new double[3];

            // A suggested drawing scale forces orthographic output so that every view drawn at
            // that scale shares one linear mapping; otherwise the result's UseOrtho3DProjection
            // flag decides.
            bool perspectiveProjection = !suggestedDrawingScale.HasValue ? !Result.UseOrtho3DProjection : false;

            // Project points
            foreach (BravodexPoint point in pointsToProject)
            {
                OrientPointToView(point.ProjXYZ, point.XYZ, m_BoundingBox.Centroid, Zoom, cosAz, sinAz,
                    cosAlt, sinAlt, tempDeltaVec, tempXYAlt, tempXYZEarthOrient, perspectiveProjection);

                OrientPointToView(point.ProjGroundXYZ, point.GroundXYZ, m_BoundingBox.Centroid, Zoom, cosAz, sinAz,
                    cosAlt, sinAlt, tempDeltaVec, tempXYAlt, tempXYZEarthOrient, perspectiveProjection);
            }

            // Apply scaling
            NormalizeDisplay(pointsToProject, suggestedDrawingScale);
        }

        /**
         * Core function for orbital (3D orientation) simulation and projection. 
         * Uses caller-supplied buffers to prevent constant GC.
        */
        static private void OrientPointToView(double[] projXYZ, double[] ptXYZ, double[] centrePt, double fov, double cosAz,
           double sinAz, double cosAlt, double sinAlt, double[] DeltaVec, double[] XYAlt, double[] XYZ_EarthOrient, bool perspectiveProjection = true)
        {
            // The points are taken relative to the bounding-box centroid, so the orbit pivots
            // about the centre of the data rather than the origin.
            double[] ptAOV = centrePt;

            for (int i = 0; i < 3; i++)
            {
                DeltaVec[i] = ptXYZ[i] - ptAOV[i];
            }

            // First rotation is about the vertical axis by the azimuth. Example: azimuth 90
            // degrees maps a delta of (1,0,z) to (0,1,z).
            XYAlt[0] = DeltaVec[0] * cosAz - DeltaVec[1] * sinAz;
            XYAlt[1] = DeltaVec[0] * sinAz + DeltaVec[1] * cosAz;
            XYAlt[2] = DeltaVec[2];

            // Second rotation tilts about the Y axis by the altitude. At altitude 0 the rotated
            // vector equals the azimuth-rotated one.
            XYZ_EarthOrient[0] = XYAlt[0] * cosAlt + XYAlt[2] * sinAlt;
            XYZ_EarthOrient[1] = XYAlt[1];
            XYZ_EarthOrient[2] = -XYAlt[0] * sinAlt + XYAlt[2] * cosAlt;

            if (perspectiveProjection)
            {
                // Perspective divide: the view axis is X after rotation, and Zoom (set from the
                // extents) acts as the eye distance along it. A point with rotated X equal to Zoom
                // divides by zero, and points beyond it flip sign. Depth is kept in Z for
                // ordering.
                projXYZ[0] = (XYZ_EarthOrient[1] / (fov - XYZ_EarthOrient[0]));
                projXYZ[1] = (XYZ_EarthOrient[2] / (fov - XYZ_EarthOrient[0]));
                projXYZ[2] = XYZ_EarthOrient[0];
            }
            else
            {
                // Orthographic case: the same axes as the perspective branch with no divide, so
                // sizes stay linear in distance.
                projXYZ[0] = XYZ_EarthOrient[1] / 1;
                projXYZ[1] = XYZ_EarthOrient[2] / 1;
                projXYZ[2] = XYZ_EarthOrient[0];
            }
        }
    }
}
