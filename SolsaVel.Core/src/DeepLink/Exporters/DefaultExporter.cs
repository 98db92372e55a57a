/*
 * Exports an ordinary measurement as the base status object plus its points, pause-point indexes,
 * projection, distance, optional area and optional error percentage. Points come from the main
 * result and then from each visible layer, flattened into one list. Each layer's pause indexes are
 * shifted so they index into that combined list. Both lists are stored as JSON strings, not as
 * nested arrays.
 */
using SolsaVel.Core.Converters;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Settings;
using BravaFen;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolsaVel.Core.DeepLink.Exporters
{
    public class DefaultExporter : DeepLinkExporter
    {
        #region Public -
        #region Functions -
        /// <summary>
        /// AddRegularResult reads measurement.Result directly, so this path expects a measurement
        /// that has a Result.
        /// </summary>
        public override Task<JObject> Export(MeasurementResult measurement)
        {
            JObject result = GenerateBaseObject(measurement);

            AddRegularResult(result, measurement);

            return Task.FromResult(result);
        }

        /// <summary>
        /// This exporter has no floor-plan form; the base routing only calls this overload when
        /// IsFloorplanExporter is true, and that stays false here.
        /// </summary>
        public override Task<JObject> Export(MeasurementResult measurement, SytaRia.Model.Outputs.FloorPlan floorPlan) => throw new NotSupportedException();
        #endregion
        #endregion

        #region Private -
        #region Functions -
        private void AddRegularResult(JObject result, MeasurementResult measurement)
        {
            var points = GeneratePointsToJson(measurement);
            result.Add("Points", points.pointIds);
            result.Add("PausePointIndexes", points.pausePointIndexes);
            result.Add("Projection", EncodeProjectionMode(measurement.Result.ProjectionMode));
            // Distance is rounded to 4 decimals and Area to 7.
            result.Add("Distance", Math.Round(measurement.Result.DistanceToDate, 4));

            // Area is added only when the result says it should be shown and the specific result
            // is a polygon area result.
            if (measurement.Result.DisplayArea() && measurement.SpecificResult is BravodexPolygonAreaResult areaResult)
            {
                result.Add("Area", Math.Round(areaResult.Area, 7));
            }

            var legacyConverter = new BravodexResultToErrorPercentageTextConverter();
            // The error percentage is added only when the converter returns a non-empty string.
            var errorPercentage = legacyConverter.ConvertValueOnly(measurement);
            if (!string.IsNullOrEmpty(errorPercentage))
            {
                result.Add("ErrorPercentage", errorPercentage);
            }
        }

        /// <summary>
        /// Returns two JSON strings. Both are empty strings, not "[]", when there is no Result.
        /// </summary>
        private (string pointIds, string pausePointIndexes) GeneratePointsToJson(MeasurementResult result)
        {
            if (result?.Result == null)
            {
                return (string.Empty, string.Empty);
            }

            var points = new List<double[]>();
            var pausePointIndexes = new List<int>();
            var pointsCounted = 0;

            // The main result contributes points only when the measurement itself is visible. If
            // it is hidden, pointsCounted stays 0 and the first layer's indexes are not shifted.
            if (result.Visible)
            {
                var resultPoints = GeneratePointsFromLayer(result.Result);
                if (resultPoints != null)
                {
                    points.AddRange(resultPoints.Value.points);
                    pausePointIndexes.AddRange(resultPoints.Value.pausePointIndexes);
                    pointsCounted = points.Count;
                }
            }

            // Only visible layers with a result are read, and a missing Layers collection counts
            // as empty.
            foreach (var layer in result.Layers?.Where(x => x.Visible && x.Result != null) ?? Array.Empty<MeasurementResultLayer>())
            {
                var pointSet = GeneratePointsFromLayer(layer.Result);
                if (pointSet == null) continue;

                points.AddRange(pointSet.Value.points);

                // update the offset of the pause point indis to paths from results in the back
                for (var i = 0; i < pointSet.Value.pausePointIndexes.Count; i++)
                {
                    // Example: the main result gives 5 points and a layer reports pause indexes
                    // [0,2]. They become [5,7], which are that layer's first and third points in
                    // the combined list.
                    pointSet.Value.pausePointIndexes[i] += pointsCounted;
                }

                pausePointIndexes.AddRange(pointSet.Value.pausePointIndexes);
                pointsCounted = points.Count;
            }

            // The points pass through the Round(4) extension before serialization; the indexes are
            // written as they are.
            return (JsonConvert.SerializeObject(points.Round(4)), JsonConvert.SerializeObject(pausePointIndexes));
        }


        /// <summary>
        /// Flattens one result's paths into coordinate arrays and records, by position in that
        /// list, which points are pauses. The indexes are local to this result, and the caller
        /// offsets them.
        /// </summary>
        private (List<double[]> points, List<int> pausePointIndexes)? GeneratePointsFromLayer(BravodexResult result)
        {
            // A result with fewer than two points yields null, and the caller then skips it
            // entirely.
            if (result?.Points == null || result.Points.Count < 2)
            {
                return null;
            }

            // Free3D results keep full XYZ coordinates; every other projection uses the projected
            // ProjXYZ.
            var useFullXYZ = result.ProjectionMode == ProjectionModeEnum.Free3D;
            var points = new List<double[]>();
            var pausePointIndexes = new List<int>();
            var pointCounter = 0;

            foreach (var path in result.Paths)
            {
                switch (path.PathType)
                {
                    case BravodexPath.BravodexPathType.PointsPath:
                    case BravodexPath.BravodexPathType.Dot2Dot:
                    case BravodexPath.BravodexPathType.Trace:
                    case BravodexPath.BravodexPathType.SmoothTrace:
                        foreach (var point in path.m_Points)
                        {
                            // Default points are always kept, while flight points are kept only in
                            // Trace and SmoothTrace paths. Points that are skipped do not advance
                            // pointCounter, so the indexes stay aligned with the output list.
                            var pointIsRealGPSPoint = point.IsDefaultPoint() ||
                                point.IsFlightPoint() && path.PathType is BravodexPath.BravodexPathType.Trace or BravodexPath.BravodexPathType.SmoothTrace;

                            if (pointIsRealGPSPoint)
                            {
                                points.Add(useFullXYZ ? point.XYZ : point.ProjXYZ);

                                // Among the kept points, only those whose type is Default are
                                // recorded as pauses; kept flight points are not.
                                if (point.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default)
                                {
                                    pausePointIndexes.Add(pointCounter);
                                }

                                pointCounter++;
                            }
                        }
                        break;

                    // Wall, arc and circle points add coordinates but never pause indexes.
                    case BravodexPath.BravodexPathType.Wall:

                        foreach (var point in path.WallPoints)
                        {
                            points.Add(useFullXYZ ? point.XYZ : point.ProjXYZ);
                            pointCounter++;
                        }
                        break;

                    case BravodexPath.BravodexPathType.StraightLine:
                    case BravodexPath.BravodexPathType.LastLeg:
                        points.Add(useFullXYZ ? path.FirstPoint.XYZ : path.FirstPoint.ProjXYZ);
                        // Every line or last leg adds two points, both marked as pauses. Example: two
                        // lines give points 0 to 3 with pause indexes [0,1,2,3].
                        pausePointIndexes.Add(pointCounter);
                        pointCounter++;
                        points.Add(useFullXYZ ? path.LastPoint.XYZ : path.LastPoint.ProjXYZ);
                        pausePointIndexes.Add(pointCounter);
                        pointCounter++;
                        break;

                    case BravodexPath.BravodexPathType.Arc:
                    case BravodexPath.BravodexPathType.Circle:
                        foreach (var point in path.ArcResult.ArcPoints)
                        {
                            points.Add(useFullXYZ ? point.XYZ : point.ProjXYZ);
                            pointCounter++;
                        }
                        break;

                    // Null paths, and any path type not listed above, add nothing.
                    case BravodexPath.BravodexPathType.Null:
                        break;
                }
            }
            return (points, pausePointIndexes);
        }
        #endregion
        #endregion
    }
}
