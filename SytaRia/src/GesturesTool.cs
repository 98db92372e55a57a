using System.Numerics;
using SytaRia.Logging;
using SytaRia.Model;
using SytaRia.Model.Enums;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SytaRia.Model.Tools;
using SytaRia.Model.Tools.Gestures.Actions;
using SytaRia.Settings;

/// <summary>
/// An experimental tool to detect gestures
/// </summary>
internal class GesturesTool : ITool
{
    public string Name => "Gestures";

    public int Priority => 1600;

    /// <summary>
    /// Runs three passes in order: classify each edge, map each classification to an action, then
    /// apply the actions. The ignore list is returned unchanged.
    /// </summary>
    public (List<Edge>, List<Edge>) Apply(List<Edge> edges, List<Edge> ignoreEdges, MeasurementLayer? layer = null)
    {
        const string taskName = nameof(GesturesTool);
        Diagnostics.LogStarted(taskName);

        // Neighbours wrap around only when the edges form a closed loop
        var isClosedLoop = SegmentSorter.IsClosedLoop(edges);
        var refinedEdges = FindGestures(edges, ignoreEdges, isClosedLoop);

        // Each gesture has a corresponding _output_ action which,
        // when run on an edge, will create a new, synthetic edge to form the intended output.
        var gestureActions = MapGesturesToActions(refinedEdges);

        // Gather the new output edges
        edges = ExecuteActions(gestureActions);

        Diagnostics.LogCompleted(taskName);

        return (edges, ignoreEdges);
    }

    /// <summary>
    /// Iterate over all edges and determine what type of gesture each one represents.
    /// </summary>
    /// <param name="edges">The full set of edges</param>
    /// <param name="ignoreEdges">The full set of edges we should ignore during output</param>
    /// <param name="isClosedLoop">Do the edges form a closed loop, so that the first and last edges are neighbours?</param>
    public Dictionary<Edge, GestureSample> FindGestures(List<Edge> edges, List<Edge> ignoreEdges, bool isClosedLoop)
    {
        // Every input edge gets exactly one entry, so later passes can look up any edge by key.
        // Duplicate edge keys would collapse into one entry.
        var gestures = new Dictionary<Edge, GestureSample>();
        for (var index = 0; index < edges.Count; index++)
        {
            var edge = edges[index];
            var adjacentIsValid = false;
            var surroundingEdges = new List<Edge>();

            // On an open chain the first edge has no predecessor and the last has no successor, so
            // those edges get fewer than two neighbours.
            if (isClosedLoop || index != 0)
            {
                var before = edges.PreviousItem(index);
                surroundingEdges.Add(before);
            }

            if (isClosedLoop || index != edges.Count - 1)
            {
                var after = edges.NextItem(index);
                surroundingEdges.Add(after);
            }

            // Inferred edges become openings. A door anywhere among the edge and its neighbours
            // wins over a window, and a window wins over stairs.
            if (edge.IsInferred)
            {
                var isNearIgnoredPoints = ignoreEdges
                    .Where(e => e.SourcePoints != null)
                    .SelectMany(it => it.SourcePoints!)
                    .ToList()
                    .IsAnyPointNearEdge(edge, FloorPlanSettings.GestureIgnorePointThreshold);
                // Only neighbours shorter than the opening threshold count as wall returns. If
                // none qualify, the offset is zero.
                var wallThicknessOffset = AverageWallThicknessFromGesture(surroundingEdges);

                // Determine the gesture type from the data gathered above.
                var edgesPlusEdge = surroundingEdges.Append(edge).ToList();
                GestureType gestureType;
                if (edgesPlusEdge.Any(it => it.WallFeature is FeatureType.Door or FeatureType.Window or FeatureType.Stairs))
                {
                    if (edgesPlusEdge.Any(it => it.WallFeature is FeatureType.Door))
                        gestureType = GestureType.Door;
                    else if (edgesPlusEdge.Any(it => it.WallFeature is FeatureType.Window))
                        gestureType = GestureType.Window;
                    else
                        gestureType = GestureType.Stairs;
                }
                else
                {
                    // An inferred edge with ignored measurement points near it is treated as a
                    // missing wall. Otherwise it is treated as invisible.
                    gestureType = isNearIgnoredPoints
                        ? GestureType.Missing
                        : GestureType.Invisible;
                }

                var gesture = new GestureSample(gestureType, wallThicknessOffset);
                gestures[edge] = gesture;
                adjacentIsValid = true;
            }
            else if (surroundingEdges.Count == 2 &&
                     IsValidProtrusion(surroundingEdges, FloorPlanSettings.MaximumIntrusionThreshold))
            {
                var plane = EdgeConverter.GetMeasurementDirection(edges);

                var shape = ShapeClassifier.SurfaceShape(surroundingEdges[0], edge, surroundingEdges[1], plane);
                // Convex shapes give a positive offset (intrusion) and concave shapes a negative
                // one (extrusion). Any other shape falls through to None.
                if (shape == FeatureShape.Convex)
                {
                    var wallThicknessOffset = SharedWallThickness(surroundingEdges);
                    var gesture = new GestureSample(GestureType.Intrusion, wallThicknessOffset);
                    gestures[edge] = gesture;
                    adjacentIsValid = true;
                }
                else if (shape == FeatureShape.Concave)
                {
                    var wallThicknessOffset = -SharedWallThickness(surroundingEdges);
                    var gesture = new GestureSample(GestureType.Extrusion, wallThicknessOffset);
                    gestures[edge] = gesture;
                    adjacentIsValid = true;
                }
            }

            // SKIP: No special gesture found, so we will just pass the same edge straight through.
            if (!adjacentIsValid)
            {
                const GestureType defaultState = GestureType.None;
                var gesture = new GestureSample(defaultState, null);
                gestures[edge] = gesture;
            }
        }

        return gestures;
    }

    public float AverageWallThicknessFromGesture(List<Edge> surroundingEdges)
    {
        var shortLengths = surroundingEdges
            .Select(it => it.Length2D())
            .Where(it => it < FloorPlanSettings.MaximumOpeningThreshold);
        // For example, neighbours of 0.2 and 3.0 with a threshold of 1.0 give 0.2.
        return shortLengths.Any() ? shortLengths.Average() : 0f;
    }

    public float SharedWallThickness(List<Edge> surroundingEdges)
    {
        if (surroundingEdges.Count != 2)
        {
            throw new InvalidOperationException(
                "Intrusions and extrusions must have exactly two neighbours");
        }

        var average = 0f;
        foreach (var edge in surroundingEdges)
        {
            var length = edge.Length2D();
            average += length;
        }

        // This is the mean of the two neighbour lengths; for example, 0.2 and 0.4 give 0.3.
        return average / 2f;
    }

    /// <summary>
    /// Determine if the set of surrounding edges result in a gesture that is the
    /// continuation of a wall, such as an intrusion or extrusion.
    /// </summary>
    /// <param name="surroundingEdges">Surrounding edges</param>
    /// <param name="threshold">MaximumIntrusionThreshold</param>
    public bool IsValidProtrusion(List<Edge> surroundingEdges, float threshold)
    {
        // Fewer than two neighbours is not an error, just not a protrusion.
        if (surroundingEdges.Count == 0 || surroundingEdges.Count == 1)
            return false;
        if (surroundingEdges.Count > 2)
            throw new InvalidOperationException("An edge cannot have three neighbours in this context");

        // A neighbour exactly at the threshold still counts as short.
        var isValid = true;
        foreach (var length in surroundingEdges.Select(it => it.Length2D()))
        {
            if (length > threshold)
                isValid = false;
        }

        return isValid;
    }

    /// <summary>
    /// Takes the gestures found by <see cref="FindGestures"/> and maps each
    /// one to an action, to be executed later by <see cref="ExecuteActions"/>.
    /// </summary>
    /// <param name="edges">The gesture found for each edge</param>
    /// <exception cref="InvalidOperationException"></exception>
    public Dictionary<Edge, IGestureAction?> MapGesturesToActions(IDictionary<Edge, GestureSample> edges)
    {
        var gestures = new Dictionary<Edge, IGestureAction?>();
        // Items are fetched by position with wraparound, so the first and last entries are only
        // treated as neighbours when the edges form a closed loop.
        var isClosedLoop = SegmentSorter.IsClosedLoop(edges.Keys.ToList());
        for (var index = 0; index < edges.Count; index++)
        {
            var (key, gesture) = edges.WrapItem(index);

            // Keep an action a neighbour has already assigned; only fill in a pass-through when
            // nothing is there yet.
            if (gesture.Gesture == GestureType.None)
            {
                if (!gestures.ContainsKey(key))
                    gestures[key] = null;

                continue;
            }

            var hasPrevious = isClosedLoop || index != 0;
            var hasNext = isClosedLoop || index != edges.Count - 1;
            var (key1, gesture1) = edges.PreviousItem(index);
            var (key2, gesture2) = edges.NextItem(index);

            // Two adjacent gestures would both try to rewrite the shared neighbour edge, so that
            // case is rejected.
            if ((hasPrevious && gesture1.Gesture != GestureType.None) || (hasNext && gesture2.Gesture != GestureType.None))
                throw new InvalidOperationException($"Could not process gesture ({gesture.Gesture}) at index {index}: neighbouring gesture contradicts this one.");

            switch (gesture.Gesture)
            {
                case GestureType.Intrusion:
                case GestureType.Extrusion:
                {
                    // We always ignore the bounding edges, since we will 'jump'
                    // out of or into the main edge set.
                    gestures[key1] = new RemoveEdgeAction();
                    gestures[key2] = new RemoveEdgeAction();

                    var start = key1.StartXy ??
                                throw new InvalidOperationException(
                                    "Cannot interpret gesture if preceding StartPoint is null");
                    var end = key2.EndXy;
                    var wallThicknessOffset = gesture.Distance.GetValueOrDefault();
                    gestures[key] = new ThickWallAction(start, end, wallThicknessOffset);

                    continue;
                }
                default:
                {
                    Vector2 start;
                    // A short neighbour is treated as a wall return and absorbed into the opening.
                    // A long neighbour is trimmed back by the offset instead.
                    if (!hasPrevious)
                    {
                        start = key.StartXy ??
                                throw new InvalidOperationException(
                                    "Cannot interpret gesture if StartPoint is null");
                    }
                    else if (key1.Length2D() < FloorPlanSettings.MaximumOpeningThreshold)
                    {
                        // We want to extend the originating wall
                        start = key1.StartXy ??
                                throw new InvalidOperationException(
                                    "Cannot interpret gesture if preceding StartPoint is null");
                        gestures[key1] = new RemoveEdgeAction();
                    }
                    else
                    {
                        start = EdgeConverter.PointAtOffsetFromEnd(key1, gesture.Distance.GetValueOrDefault());
                        gestures[key1] = new SetEndPointAction(start);
                    }

                    Vector2 end;

                    if (!hasNext)
                    {
                        end = key.EndXy;
                    }
                    else if (key2.Length2D() < FloorPlanSettings.MaximumOpeningThreshold)
                    {
                        end = key2.EndXy;
                        gestures[key2] = new RemoveEdgeAction();
                    }
                    else
                    {
                        end = EdgeConverter.PointAtOffsetFromStart(key2, gesture.Distance.GetValueOrDefault());
                        gestures[key2] = new SetStartPointAction(end);
                    }

                    var featureType = WallUtilities.GestureToWallFeatureType(gesture.Gesture);
                    gestures[key] = new FeatureOpeningAction(start, end, featureType);

                    break;
                }
            }
        }

        // Rebuilds the result in the input order, since the working dictionary may have been
        // filled out of order.
        var output = new Dictionary<Edge, IGestureAction?>();
        foreach (var key in edges.Select(it => it.Key))
            output[key] = gestures[key];

        return output;
    }

    // Executes the actions found in `MapGesturesToActions` to produce the final output.
    public List<Edge> ExecuteActions(Dictionary<Edge, IGestureAction?> edges)
    {
        // Output follows dictionary enumeration order. Null actions pass the edge through
        // unchanged, and actions that return null drop it.
        var output = new List<Edge>();
        foreach (var (edge, action) in edges)
        {
            if (action != null)
            {
                var processed = action.Apply(edge);
                if (processed != null)
                    output.Add(processed);
            }
            else output.Add(edge);
        }

        return output;
    }
}
