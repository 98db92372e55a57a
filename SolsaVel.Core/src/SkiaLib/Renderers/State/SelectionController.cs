/*
 * Tracks which point, edge or path is chosen in a layered Skia measurement view, steps that choice
 * forwards or backwards, and turns it into localized text lines. HandleTap clears the selection
 * and then hit-tests the tap against projected points, edges and paths in that order, stopping at
 * the first hit. Path hits reuse the edge hit-test and keep only the path. The Selected* indices
 * are the shared state, with -1 meaning nothing is chosen. Layers, theme, layer-enabled flags and
 * edit mode are read through delegates on every call, so the controller always sees current data,
 * and GetSelectedData reports whichever of point, edge or path is set first.
 */
using SkiaSharp;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using BravaFen;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Converters;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.ViewModels.Measurement;
using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Renderers.State
{
    /// <summary>
    /// A prepared edge caption with its 3D endpoints and owning layer; GetSelectedEdgeData finds
    /// the label for the selected edge by matching StartID and EndID against the ID of the edge's
    /// start and end points.
    /// </summary>
    public struct SkiaEdgeLabel
    {
        public string Text { get; init; }
        public Vector3 Start { get; init; }
        public Vector3 End { get; init; }
        public int LayerIndex { get; init; }
        public int StartID { get; init; }
        public int EndID { get; init; }
    }

    /// <summary>
    /// Every delegate is called with ?.Invoke, so a null delegate means no data: a null getLayers
    /// or getSkiaTheme makes the hit-tests return early, a null isLayerEnabled counts every layer
    /// as enabled, and a null editMode never matches the wall modes.
    /// </summary>
    public class SelectionController(
        IProjectionController projectionController,
        IEdgeLabelController edgeLabelProvider,
        Func<SkiaTheme> getSkiaTheme,
        Func<List<SkiaLayerData>> getLayers,
        Func<int, bool> isLayerEnabled,
        Func<EditMode> editMode) : ISelectionController, IDisposable
    {
        private readonly BravodexPathTypeToTextConverter _pathTypeToTextConverter = new BravodexPathTypeToTextConverter();

        /// <summary>
        /// Tapping does nothing useful unless at least one of these modes is on;
        /// LayerSelectionEnabled alone does not count.
        /// </summary>
        public bool CanSelect => PointSelectionEnabled || EdgeSelectionEnabled || PathSelectionEnabled;

        /// <summary>
        /// -1 is the "nothing chosen" value for each index; SelectedLayer has no such value and is
        /// not part of this test.
        /// </summary>
        public bool HasSelection => SelectedPoint != -1 || SelectedEdge != -1 || SelectedPath != -1;

        public bool LayerSelectionEnabled { get; set; }
        public bool PointSelectionEnabled { get; set; }
        public bool EdgeSelectionEnabled { get; set; }
        public bool PathSelectionEnabled { get; set; }

        /// <summary>
        /// Kept across taps because HandleTap does not reset it; the point cycling in
        /// HandleTapForPointSelection relies on the previous layer still being here.
        /// </summary>
        public int SelectedLayer { get; set; }
        public int SelectedPath { get; set; }
        public int SelectedEdge { get; set; }
        public int SelectedPoint { get; set; }
        /// <summary>
        /// Start and end points plus owning path of the chosen edge; IncrementSelectedEdge moves
        /// this object and leaves SelectedEdge untouched.
        /// </summary>
        public BravodexEdge SelectedEdgeData { get; set; }
        /// <summary>
        /// Read by GetEditStartPoint and GetEditStartLayer; together with EditStartPoint it is the
        /// fixed end that GetSelectedCrossSectionData measures from.
        /// </summary>
        public int EditStartLayer { get; set; } // for crosssection
        public int EditStartPoint { get; set; }  // for crosssection

        /// <summary>
        /// Drops the reference to the selected edge, which holds a point pair and a path.
        /// </summary>
        public void Dispose()
        {
            SelectedEdgeData = null;
        }

        public void HandleTap(SKPoint canvasPoint, SkiaCamera camera)
        {
            // Saved before the reset below so point selection can move on to the next point under
            // the finger when the same spot is tapped again.
            int originalSelectedPoint = SelectedPoint;

            // Clearing first lets each handler report a hit just by setting its index, which the
            // checks below read.
            SelectedPoint = -1;
            SelectedEdge = -1;
            SelectedPath = -1;
            SelectedEdgeData = null;

            if (PointSelectionEnabled)
            {
                HandleTapForPointSelection(canvasPoint, camera, originalSelectedPoint);

                if (SelectedPoint != -1)
                {
                    return;
                }
            }

            // Skipped when path selection is on, because HandleTapForPathSelection runs the same
            // edge hit-test and then keeps only the path.
            if (EdgeSelectionEnabled && !PathSelectionEnabled)
            {
                HandleTapForEdgeSelection(canvasPoint, camera);

                if (SelectedEdge != -1)
                {
                    return;
                }
            }

            if (PathSelectionEnabled)
            {
                HandleTapForPathSelection(canvasPoint, camera);

                if (SelectedPath != -1)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Collects every eligible point within twice NodeSelectedRadius of the tap on the enabled
        /// layers, then picks the match after currentPoint so repeated taps cycle through points
        /// that overlap on screen.
        /// </summary>
        private void HandleTapForPointSelection(SKPoint canvasPoint, SkiaCamera camera, int currentPoint)
        {
            SkiaTheme theme = getSkiaTheme?.Invoke();

            if (theme is null)
            {
                return;
            }

            List<SkiaLayerData> allLayers = getLayers?.Invoke();

            if (allLayers is null)
            {
                return;
            }

            Vector2 canvasPoint1 = SkiaLibUtils.ToVector2(canvasPoint);

            // The tap and the projections are compared in canvas units, so the hit area stays the
            // same size on screen whatever the camera zoom.
            double radius = theme.NodeSelectedRadius * 2f;
            List<(int, int)> matchingPoints = new List<(int, int)>();

            for (int l = 0; l < allLayers.Count; l++)
            {
                // Only an explicit false skips the layer; a null delegate lets it through.
                if (isLayerEnabled?.Invoke(l) == false)
                {
                    continue;
                }

                // With layer selection off, only layers still in progress can be hit. A layer
                // index that GetLayer cannot resolve gives null, which is not equal to false, so
                // it is not skipped here.
                if (LayerSelectionEnabled is false && GetLayer(l)?.InProgress == false)
                {
                    continue;
                }

                SkiaLayerData layer = allLayers[l];

                for (int i = 0; i < layer.Points.Count; i++)
                {
                    // Wall points cannot be picked while editing in any of the three wall modes.
                    if (layer.Points[i].IsWallPoint() && editMode?.Invoke() is EditMode.Wall or EditMode.WallWorkingUp or EditMode.WallWorkingDown)
                    {
                        continue;
                    }

                    // Only points for which IsIgnoreOrDefaultOrWallPoint is true can be picked;
                    // every other kind is passed over.
                    if (layer.Points[i].IsIgnoreOrDefaultOrWallPoint() is false)
                    {
                        continue;
                    }

                    // Points are projected to 2D canvas space through the current camera before
                    // measuring the distance to the tap.
                    Vector2 projection = projectionController.GetProjection(layer.Points[i], camera, false);
                    float dist = SkiaLibUtils.Distance(canvasPoint1, projection);

                    if (dist < radius)
                    {
                        // Stored as (point index, layer index) in layer order and then point
                        // order; this order sets the cycling order below.
                        matchingPoints.Add((i, l));
                    }
                }
            }

            // No hit leaves SelectedPoint at -1, so HandleTap goes on to edge or path selection.
            if (matchingPoints.Count <= 0)
            {
                return;
            }

            // If another point is already selected and the currently selected point matches the canvPoint, select the other point instead.
            int nextPoint = matchingPoints.IndexOf((currentPoint, SelectedLayer)) + 1;
            // IndexOf gives -1 when the previous point is not among the matches, so selection
            // starts at the first match. Example with matches [(3,0),(7,0),(2,1)]: previous (7,0)
            // is at index 1, so (2,1) is chosen; previous (2,1) gives 3, which wraps to 0 and
            // picks (3,0).
            if (nextPoint >= matchingPoints.Count)
            {
                nextPoint = 0;
            }

            SelectedPoint = matchingPoints[nextPoint].Item1;
            SelectedLayer = matchingPoints[nextPoint].Item2;
        }

        // forPathSelection = true will return the end point of the Line if selected, this is needed for multiple edges which are part of the same line.
        private void HandleTapForEdgeSelection(SKPoint canvasPoint, SkiaCamera camera, bool forPathSelection = false)
        {
            SkiaTheme theme = getSkiaTheme?.Invoke();

            if (theme is null)
            {
                return;
            }

            List<SkiaLayerData> allLayers = getLayers?.Invoke();

            if (allLayers is null)
            {
                return;
            }

            // This limit shrinks to each hit's distance, so after scanning every enabled layer the
            // closest segment wins instead of the first one found.
            double radius = theme.NodeSelectedRadius * 2f;

            for (int l = 0; l < allLayers.Count; l++)
            {
                if (isLayerEnabled?.Invoke(l) == false)
                {
                    continue;
                }

                if (LayerSelectionEnabled is false && GetLayer(l)?.InProgress == false)
                {
                    continue;
                }

                SkiaLayerData layer = allLayers[l];

                // Numbers segments across all paths of one layer and restarts at 0 for each layer,
                // so SelectedEdge is a segment's position in its layer, not in its path.
                int counter = 0;
                foreach (BravodexPath line in layer.Paths)
                {
                    // Recomputed for each path but always the same value; the tap point as a
                    // Vector2 for DistanceToLine.
                    Vector2 canvasPoint1 = SkiaLibUtils.ToVector2(canvasPoint);
                    Vector2 lastPoint = Vector2.Zero;
                    int lastPointIndex = -1;
                    List<BravodexPoint> edgePoints = line.EdgePoints();

                    for (int i = 0; i < edgePoints.Count; i++)
                    {
                        BravodexPoint p = edgePoints[i];

                        // Points that fail IsEdgePoint are skipped completely and do not become
                        // the start of the next segment.
                        if (p.IsEdgePoint(line.PathType, forPathSelection) is false)
                        {
                            continue;
                        }

                        Vector2 curPoint = projectionController.GetProjection(p, camera, false);

                        // The first qualifying point of a path only seeds lastPoint; a segment is
                        // measured from the second qualifying point onward.
                        if (lastPointIndex != -1)
                        {
                            float dist = SkiaLibUtils.DistanceToLine(canvasPoint1, lastPoint, curPoint);

                            if (dist < radius)
                            {
                                radius = dist;
                                SelectedLayer = l;
                                SelectedEdge = counter;

                                // The edge's stored endpoints come from the EdgeStartPoint and
                                // EdgeEndPoint helpers on the point list, using the indices of the
                                // two projected points.
                                BravodexPoint start = edgePoints.EdgeStartPoint(lastPointIndex);
                                BravodexPoint end = edgePoints.EdgeEndPoint(i);

                                SelectedEdgeData = new BravodexEdge()
                                {
                                    Start = start,
                                    End = end,
                                    Path = line
                                };
                            }

                            // Counts every segment, hit or not, so the numbering stays stable
                            // whatever the tap position.
                            counter++;
                        }

                        lastPoint = curPoint;
                        lastPointIndex = i;
                    }
                }
            }
        }

        // Uses HandleTapForEdgeSelection, just returns the Line instead of the edge between two point
        private void HandleTapForPathSelection(SKPoint canvasPoint, SkiaCamera camera)
        {
            // The edge hit-test sets SelectedLayer and SelectedEdgeData for the nearest segment;
            // only its Path is kept, and the edge state is cleared so just SelectedPath stays set.
            HandleTapForEdgeSelection(canvasPoint, camera, true);

            BravodexPath path = SelectedEdgeData?.Path;

            SelectedEdge = -1;
            SelectedEdgeData = null;

            if (path is null)
            {
                return;
            }

            SkiaLayerData layer = GetSelectedLayer();

            // The path's position in the hit layer's Paths list; -1 if the layer or list cannot be
            // found or the path is not in it.
            SelectedPath = layer?.Paths?.IndexOf(path) ?? -1;
        }

        /// <summary>
        /// Moves to the eligible point with the nearest later timestamp (forward) or nearest
        /// earlier one in the same layer. Example: timestamps 1, 4 and 9 with 4 selected gives 9
        /// forward and 1 backward. With nothing further in that direction it goes to the next
        /// enabled layer.
        /// </summary>
        public void IncrementSelectedPoint(bool forward)
        {
            List<SkiaLayerData> allLayers = getLayers?.Invoke();
            if (allLayers is null)
            {
                return;
            }

            if (SelectedLayer < 0 || SelectedLayer >= allLayers.Count)
            {
                return;
            }

            BravodexPoint selectedPoint = GetSelectedPoint();

            if (selectedPoint is null)
            {
                return;
            }

            double start = selectedPoint.Timestamp;
            int result = -1;
            // Starts at the far extreme so the first eligible candidate on the correct side of
            // start always replaces it.
            double best = forward ? double.MaxValue : double.MinValue;
            SkiaLayerData layer = GetSelectedLayer();

            List<BravodexPoint> points = layer?.Points;

            if (points is null)
            {
                return;
            }

            for (int i = 0; i < points.Count; i++)
            {
                if (points[i].IsWallPoint() && editMode?.Invoke() is EditMode.Wall or EditMode.WallWorkingUp or EditMode.WallWorkingDown)
                {
                    continue;
                }

                if (points[i].IsIgnoreOrDefaultOrWallPoint() is false)
                {
                    continue;
                }

                if (forward && points[i].Timestamp < best && points[i].Timestamp > start)
                {
                    best = points[i].Timestamp;
                    result = i;
                }
                else if (!forward && points[i].Timestamp > best && points[i].Timestamp < start)
                {
                    best = points[i].Timestamp;
                    result = i;
                }
            }

            // No candidate in this layer: walk layers in the chosen direction, wrapping around,
            // until an enabled layer is found or the walk returns to the starting layer.
            if (result == -1)
            {
                int loopLayerIndex = SelectedLayer;
                int increment = forward ? 1 : -1;
                loopLayerIndex += increment;

                while (loopLayerIndex != SelectedLayer)
                {
                    // Double modulo keeps negative indices in range. Example with 3 layers
                    // stepping back from layer 0: -1 % 3 is -1, plus 3 is 2, % 3 is 2.
                    loopLayerIndex = ((loopLayerIndex % allLayers.Count) + allLayers.Count) % allLayers.Count;
                    layer = allLayers[loopLayerIndex];

                    if (loopLayerIndex == SelectedLayer) // We've looped all the way around to the start, stop there
                    {
                        break;
                    }

                    // A null delegate counts the layer as enabled, which ends the walk at once.
                    if (isLayerEnabled?.Invoke(loopLayerIndex) ?? true)
                    {
                        break;
                    }

                    loopLayerIndex += increment;
                }

                // When the walk comes back to the start, this is the starting layer again, so the
                // selection wraps to its earliest or latest point.
                layer = allLayers[loopLayerIndex];

                if (layer is not null)
                {
                    // Forward takes the earliest timestamp of the new layer and backward the
                    // latest, among points for which IsIgnoreOrDefaultPoint is true.
                    BravodexPoint point = forward
                        ? layer.Points.Where(x => x.IsIgnoreOrDefaultPoint()).MinBy(x => x.Timestamp)
                        : layer.Points.Where(x => x.IsIgnoreOrDefaultPoint()).MaxBy(x => x.Timestamp);

                    result = layer.Points.IndexOf(point);
                    SelectedLayer = loopLayerIndex;
                }
            }

            SelectedPoint = result;
        }

        /// <summary>
        /// Moves SelectedEdgeData to the neighbouring segment of the same path. From the last or
        /// first segment it goes on to the first or last segment of the next selectable path in the
        /// layer.
        /// </summary>
        public void IncrementSelectedEdge(bool forward)
        {
            if (SelectedEdgeData is null)
            {
                return;
            }

            SkiaLayerData layer = GetSelectedLayer();

            if (layer is null)
            {
                return;
            }

            BravodexPath path = SelectedEdgeData.Path;
            // Forward continues from the edge's End, backward from its Start; that point becomes
            // the shared endpoint of the new edge.
            BravodexPoint end = forward ? SelectedEdgeData.End : SelectedEdgeData.Start;
            List<BravodexPoint> edgePoints = path.EdgePoints();
            int endIndex = edgePoints.IndexOf(end);

            if (endIndex == -1)
            {
                return;
            }

            int increment = forward ? 1 : -1;

            // Search for the next edge point on this path only
            for (int i = endIndex + increment; forward ? i < edgePoints.Count : i >= 0; i += increment)
            {
                BravodexPoint point = edgePoints[i];

                if (point.IsEdgeEndPoint(path.PathType) is false)
                {
                    continue;
                }

                // Start and End are swapped for backward moves so the edge still runs in path
                // order.
                SelectedEdgeData = new BravodexEdge()
                {
                    Start = forward ? end : point,
                    End = forward ? point : end,
                    Path = path
                };

                return;
            }

            // If we've travelled all the way to the end or start, get the next path and select the first or last point of it
            BravodexPath nextPath = GetNextPath(layer, path, forward);
            List<BravodexPoint> nextPathPoints = nextPath.EdgePoints();

            // Forward takes the segment between points 0 and 1; backward takes the last two
            // points, Count-2 and Count-1.
            BravodexPoint start = nextPathPoints.EdgeStartPoint(forward ? 0 : nextPathPoints.Count - 2);
            BravodexPoint newEnd = nextPathPoints.EdgeEndPoint(forward ? 1 : nextPathPoints.Count - 1);

            SelectedEdgeData = new BravodexEdge()
            {
                Start = start,
                End = newEnd,
                Path = nextPath
            };
        }

        /// <summary>
        /// Steps SelectedPath through the selected layer's paths with wrap-around, skipping
        /// Null-type paths that have at most one point; it stops on the original index if a full
        /// loop finds nothing else.
        /// </summary>
        public void IncrementSelectedPath(bool forward)
        {
            SkiaLayerData layer = GetSelectedLayer();

            if (layer?.Paths is null)
            {
                return;
            }

            if (SelectedPath < 0 || SelectedPath >= layer.Paths.Count)
            {
                return;
            }

            int originalPath = SelectedPath;

            while (true)
            {
                // Example with 4 paths: index 3 forward becomes 4 and wraps to 0; index 0 backward
                // becomes -1 and wraps to 3.
                SelectedPath += forward ? 1 : -1;

                if (SelectedPath < 0)
                {
                    SelectedPath = layer.Paths.Count - 1;
                }

                if (SelectedPath >= layer.Paths.Count)
                {
                    SelectedPath = 0;
                }

                BravodexPath path = layer.Paths[SelectedPath];

                if (path.PathType == BravodexPath.BravodexPathType.Null && path.m_Points.Count <= 1)
                {
                    if (SelectedPath == originalPath) // Looped all the way around to the original path, stop looking
                    {
                        return;
                    }

                    continue;
                }

                return;
            }
        }

        /// <summary>
        /// Gives the next selectable path after path in the given direction. At the last selectable
        /// path it wraps to the first, and the first wraps to the last backward. A path not in the
        /// list, or one with nothing selectable past it, is returned unchanged.
        /// </summary>
        private BravodexPath GetNextPath(SkiaLayerData layer, BravodexPath path, bool forward)
        {
            BravodexPath startPath = layer.Paths.FirstOrDefault(canSelectPath);
            BravodexPath endPath = layer.Paths.LastOrDefault(canSelectPath);

            if (forward && path == endPath)
            {
                return startPath;
            }
            else if (!forward && path == startPath)
            {
                return endPath;
            }

            int pathIndex = layer.Paths.IndexOf(path);

            if (pathIndex == -1)
            {
                return path;
            }

            int increment = forward ? 1 : -1;

            for (int i = pathIndex + increment; forward ? i < layer.Paths.Count : i >= 0; i += increment)
            {
                if (canSelectPath(layer.Paths[i]) is false)
                {
                    continue;
                }

                return layer.Paths[i];
            }

            return path;
        }

        /// <summary>
        /// Null and LastLeg paths are left out of edge stepping between paths.
        /// </summary>
        internal static bool canSelectPath(BravodexPath x)
        {
            return x.PathType != BravodexPath.BravodexPathType.Null && x.PathType != BravodexPath.BravodexPathType.LastLeg;
        }

        /// <summary>
        /// Priority is point, then edge, then path. Each result is a small array of display lines;
        /// the point array has a fourth angle line that is null when the point has no angle.
        /// </summary>
        public string[] GetSelectedData()
        {
            if (SelectedPoint >= 0)
            {
                // Cross-section distances take the place of coordinates only in CrossSection mode
                // with a valid edit start point; otherwise the point's X, Y and Z are shown.
                return GetSelectedCrossSectionData() ?? GetSelectedPointData();
            }
            else if (SelectedEdge >= 0)
            {
                return GetSelectedEdgeData();
            }
            else if (SelectedPath >= 0)
            {
                return GetSelectedPathData();
            }

            return null;
        }

        private string[] GetSelectedPointData()
        {
            BravodexPoint selectedPoint = GetSelectedPoint();

            if (selectedPoint is null)
            {
                return null;
            }

            return new string[]
            {
                string.Format(Localisation.Measurement_Selected_Point_X_Format, SkiaLibUtils.GetLengthText(selectedPoint.XYZ[0])),
                string.Format(Localisation.Measurement_Selected_Point_Y_Format, SkiaLibUtils.GetLengthText(selectedPoint.XYZ[1])),
                string.Format(Localisation.Measurement_Selected_Point_Z_Format, SkiaLibUtils.GetLengthText(selectedPoint.XYZ[2])),
                selectedPoint.Angle.HasValue ? string.Format(Localisation.Measurement_Selected_Point_Angle_Format, SkiaLibUtils.GetAngleText(selectedPoint.Angle.Value)) : null
            };
        }

        /// <summary>
        /// Measures from the edit start point to the selected point as a straight 3D length, a
        /// vertical difference and a horizontal length. Example: start (0,0,0) and selected
        /// (3,4,12) give horizontal 5, vertical 12, length 13.
        /// </summary>
        private string[] GetSelectedCrossSectionData()
        {
            if (editMode?.Invoke() != EditMode.CrossSection)
            {
                return null;
            }

            BravodexPoint selectedPoint = GetSelectedPoint();

            if (selectedPoint is null)
            {
                return null;
            }

            BravodexPoint startPoint = GetEditStartPoint();

            if (startPoint is null)
            {
                return null;
            }

            double vert = (selectedPoint.XYZ[2] - startPoint.XYZ[2]);
            double x = (selectedPoint.XYZ[0] - startPoint.XYZ[0]);
            double y = (selectedPoint.XYZ[1] - startPoint.XYZ[1]);
            double hori = Math.Sqrt((x * x) + (y * y));
            float dist = SkiaLibUtils.Distance(SkiaLibUtils.ToVector3(startPoint), SkiaLibUtils.ToVector3(selectedPoint));

            string len = string.Format(Localisation.Measurement_Selected_Edge_Length_Format, SkiaLibUtils.GetLengthText(dist));
            string vertText = string.Format(Localisation.Measurement_Selected_Edge_Vert_Format, SkiaLibUtils.GetLengthText(vert));
            string horiText = string.Format(Localisation.Measurement_Selected_Edge_Hori_Format, SkiaLibUtils.GetLengthText(hori));


            // If either end is extrapolated the vertical figure is dropped, and an empty string
            // keeps the array at three entries.
            if (startPoint.IsExtrapolatedPoint() || selectedPoint.IsExtrapolatedPoint())
            {
                return new string[] { len, horiText, string.Empty };
            }
            else
            {
                return new string[] { len, vertText, horiText };
            }
        }

        private string[] GetSelectedEdgeData()
        {
            if (SelectedEdgeData is null)
            {
                return null;
            }

            // The length text is taken ready-made from the edge label provider, not computed here.
            ReadOnlyCollection<SkiaEdgeLabel> skiaEdgeLabels = edgeLabelProvider?.ReadOnlyEdgeLabels;

            if (skiaEdgeLabels?.Any() is not true)
            {
                return null;
            }

            // With no matching label, FirstOrDefault returns a default struct whose Text is null,
            // which string.Format renders as empty.
            SkiaEdgeLabel label = skiaEdgeLabels.FirstOrDefault(x => x.StartID == SelectedEdgeData.Start.ID && x.EndID == SelectedEdgeData.End.ID);
            string len = string.Format(Localisation.Measurement_Selected_Edge_Length_Format, label.Text);

            // Arc-fitted paths show radius and arc angle in place of vertical and horizontal
            // figures.
            if (SelectedEdgeData.Path.ArcResult is not null)
            {
                double radius = SelectedEdgeData.Path.ArcResult.Radius;
                double arcAngle = SelectedEdgeData.Path.ArcResult.ArcAngle;
                double circumference = SelectedEdgeData.Path.ArcResult.Circumference;

                string radText = string.Format(Localisation.Measurement_Selected_Edge_Arc_Radius_Format, SkiaLibUtils.GetLengthText(radius));
                string arcText = string.Format(Localisation.Measurement_Selected_Edge_Arc_Angle_Format, SkiaLibUtils.GetAngleText(arcAngle));

                // A full circle shows its circumference as the length and a single space in place
                // of the arc angle, which has no use for a closed circle.
                if (SelectedEdgeData.Path.PathType == BravodexPath.BravodexPathType.Circle)
                {
                    len = string.Format(Localisation.Measurement_Selected_Edge_Circumference_Format, SkiaLibUtils.GetLengthText(circumference));

                    return new string[] { len, radText, " " };
                }

                return new string[] { len, radText, arcText };
            }
            else
            {
                double vert = (SelectedEdgeData.End.XYZ[2] - SelectedEdgeData.Start.XYZ[2]);
                double x = (SelectedEdgeData.End.XYZ[0] - SelectedEdgeData.Start.XYZ[0]);
                double y = (SelectedEdgeData.End.XYZ[1] - SelectedEdgeData.Start.XYZ[1]);
                double hori = Math.Sqrt((x * x) + (y * y));

                string vertText = string.Format(Localisation.Measurement_Selected_Edge_Vert_Format, SkiaLibUtils.GetLengthText(vert));
                string horiText = string.Format(Localisation.Measurement_Selected_Edge_Hori_Format, SkiaLibUtils.GetLengthText(hori));

                // Extrapolated ends drop the vertical figure, except on Wall paths, which always
                // show it.
                if (SelectedEdgeData.Path.PathType != BravodexPath.BravodexPathType.Wall && (SelectedEdgeData.Start.IsExtrapolatedPoint() || SelectedEdgeData.End.IsExtrapolatedPoint()))
                {
                    return new string[] { len, horiText, string.Empty };
                }
                else
                {
                    return new string[] { len, vertText, horiText };
                }
                
            }
        }

        private string[] GetSelectedPathData()
        {
            BravodexPath selectedPath = GetSelectedPath();

            if (selectedPath is null)
            {
                return null;
            }

            // Lines are type, 3D path length, and radius when the path has an arc fit; otherwise a
            // single space fills the radius line.
            string type = _pathTypeToTextConverter.Convert(selectedPath.PathType);
            string typeText = string.Format(Localisation.Measurement_Selected_Path_Type_Format, type);
            string radText = " ";
            string lenText = string.Format(Localisation.Measurement_Selected_Path_Length_Format, SkiaLibUtils.GetLengthText(selectedPath.GetPathLength(use3DLengths: true)));

            if (selectedPath.ArcResult is not null)
            {
                radText = string.Format(Localisation.Measurement_Selected_Path_Radius_Format, SkiaLibUtils.GetLengthText(selectedPath.ArcResult.Radius));
            }

            return new string[] { typeText, lenText, radText };
        }

        public BravodexPoint GetSelectedPoint()
        {
            List<SkiaLayerData> allLayers = getLayers?.Invoke();

            if (allLayers is null)
            {
                return null;
            }

            if (SelectedLayer < 0 || SelectedLayer >= allLayers.Count)
            {
                return null;
            }

            // If the layer or its Points list is null the nullable comparison is false, so the
            // result is null and not an exception.
            return SelectedPoint >= 0 && SelectedPoint < allLayers[SelectedLayer]?.Points?.Count ? allLayers[SelectedLayer].Points[SelectedPoint] : null;
        }

        public BravodexPoint GetEditStartPoint()
        {
            List<SkiaLayerData> allLayers = getLayers?.Invoke();

            if (allLayers is null)
            {
                return null;
            }

            if (EditStartLayer < 0 || EditStartLayer >= allLayers.Count)
            {
                return null;
            }

            return EditStartPoint >= 0 && EditStartPoint < allLayers[EditStartLayer]?.Points?.Count ? allLayers[EditStartLayer].Points[EditStartPoint] : null;
        }

        /// <summary>
        /// Uses SelectedPath when it is a valid index; otherwise falls back to the first path in
        /// the selected layer that contains the selected point, so a selected point also yields its
        /// path.
        /// </summary>
        public BravodexPath GetSelectedPath()
        {
            List<SkiaLayerData> allLayers = getLayers?.Invoke();

            if (allLayers is null)
            {
                return null;
            }

            if (SelectedLayer < 0 || SelectedLayer >= allLayers.Count)
            {
                return null;
            }

            if (SelectedPath >= 0 && SelectedPath < allLayers[SelectedLayer]?.Paths?.Count)
            {
                return allLayers[SelectedLayer].Paths[SelectedPath];
            }

            BravodexPoint selectedPoint = GetSelectedPoint();

            if (selectedPoint is null)
            {
                return null;
            }

            foreach (BravodexPath path in allLayers[SelectedLayer].Paths ?? new List<BravodexPath>())
            {
                if (path.ContainsPoint(selectedPoint))
                {
                    return path;
                }
            }

            return null;
        }

        public SkiaLayerData GetSelectedLayer()
        {
            return GetLayer(SelectedLayer);
        }

        public SkiaLayerData GetEditStartLayer()
        {
            return GetLayer(EditStartLayer);
        }

        /// <summary>
        /// Returns null for a missing layer list or any index outside it, including -1.
        /// </summary>
        private SkiaLayerData GetLayer(int layer)
        {
            List<SkiaLayerData> allLayers = getLayers?.Invoke();

            if (allLayers is null)
            {
                return null;
            }

            return layer >= 0 && layer < allLayers.Count ? allLayers[layer] : null;
        }
    }
}
