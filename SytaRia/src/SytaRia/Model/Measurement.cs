/*
 * Holds layers of wall edges and turns each public request into a job placed on a work queue; the
 * request methods return without waiting. Results come back through the internal Raise methods,
 * which fire the public events. The public constructor builds one layer per input layer by linking
 * consecutive points into wall edges. SetUpForFloorPlan attaches shared tools to the layers, and
 * GetWallpathTools gathers them back without duplicates. A pending floor plan job receives the
 * edges of a finished calculation, so the order in which jobs are queued matters.
 */
using System.Numerics;
using SytaRia.Logging;
using SytaRia.Model.Core;
using SytaRia.Model.EventArgs;
using SytaRia.Model.Inputs;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Nodes;
using SytaRia.Model.Tools;

namespace SytaRia.Model;

public class Measurement
{
    /// <summary>
    /// Request methods only enqueue jobs here, so a returned true means a job was queued, not that
    /// it succeeded.
    /// </summary>
    internal WorkQueue Commands;

    internal Dictionary<int, Edge> EdgesById { get; set; } = new Dictionary<int, Edge>();
    internal OptionalVectorHolder ToolSet { get; set; } = new OptionalVectorHolder();
    internal ProjectionModeEnum ProjectionMode;

    /// <summary>
    /// Produces a measurement with no layers. Both constructors set the same four members, so a
    /// change to one must be mirrored in the other.
    /// </summary>
    internal Measurement()
    {
        BoundingBox = new BoundingBox();
        Commands = new WorkQueue();
        Layers = [];
        UtcTime = DateTime.UtcNow;
    }

    public int NumberOfLayers => Layers.Count;

    public List<MeasurementLayer> Layers { get; internal set; }
    public BoundingBox BoundingBox { get; internal set; }
    public DateTime UtcTime { get; internal set; }

    public bool AddNewLayer(bool isMeasuring = true, bool useComplete = true)
    {
        // isMeasuring is stored as IsEnabled and useComplete as IsHidden.
        var job = new AddLayer { Measurement = this, IsEnabled = isMeasuring, IsHidden = useComplete };
        Commands.Enqueue(job);
        return true;
    }

    public bool ChangeProjection(ProjectionModeEnum projectionMode)
    {
        var job = new ProjectionModeChange { Measurement = this, ProjectionMode = projectionMode };
        Commands.Enqueue(job);
        return true;
    }

    public bool Calculate()
    {
        var job = new CalculateAction(this);
        Commands.Enqueue(job);
        return true;
    }

    /// <summary>
    /// The calculation is queued before the floor plan job, so the floor plan job is still pending
    /// when RaiseCalculationReady looks for it to hand over the edges.
    /// </summary>
    public bool CreateFloorPlan()
    {
        var job = new CalculateAction(this);
        Commands.Enqueue(job);

        var floorPlanJob = new FloorPlanAction(this);
        Commands.Enqueue(floorPlanJob);

        return true;
    }

    public void SplitEdgeSegmentAfter(Edge edge)
    {
        var job = new DetachEdge(this, edge);
        Commands.Enqueue(job);
    }

    public void CreateEdgeSegment(Edge first, Edge last, Edge.EdgeType? edgeType)
    {
        var job = new MergeEdges(this, first, last, edgeType);

        Commands.Enqueue(job);
    }

    // Called when graph calculation has completed
    public event EventHandler<CalculationEventArgs>? CalculationReady;

    internal void RaiseCalculationReady(List<Edge> edges)
    {
        // If a floor plan job is still queued, the first one gets the edges before subscribers are
        // notified. With none pending, only the event fires.
        if (Commands.pending.Any(job => job is FloorPlanAction))
            ((FloorPlanAction)Commands.pending.First(job => job is FloorPlanAction)).SetEdges(edges);

        CalculationReady?.Invoke(this, new CalculationEventArgs(this, edges, true));
    }

    internal void RaiseCalculationFailed()
    {
        // Failure is reported through the same event with null edges and a false flag, so handlers
        // must check the flag before using the edges.
        CalculationReady?.Invoke(this, new CalculationEventArgs(this, null, false));
    }

    // Called when floor plan generation has completed
    public event EventHandler<FloorPlanEventArgs>? FloorPlanReady;

    internal void RaiseFloorPlanReady(FloorPlan floorPlan)
    {
        FloorPlanReady?.Invoke(this, new FloorPlanEventArgs(this, floorPlan, true, null, null));
    }

    // Called when floor plan generation has failed
    public void SendFloorPlanFailed(FloorPlanFailureReason failureReason, string failureDetails = null!)
    {
        // Failure also goes through FloorPlanReady with a null plan, which the null-forgiving
        // operator hides, so handlers must test the success flag first.
        FloorPlanReady?.Invoke(this, new FloorPlanEventArgs(this, null!, false, failureReason, failureDetails));
    }

    // Called for diagnostics, when diagnostics are available
    public event EventHandler<DiagnosticEventArgs>? DiagnosticsAvailable;

    internal void RaiseDiagnostics(List<Vector2> points, List<Edge> edges, List<Edge> normals, List<Edge> directions)
    {
        // The log line reads Count on all four lists, so none of them may be null, even when
        // nobody subscribes.
        Diagnostics.LogDetailed($"Sending diagnostics: Points({points.Count}) Edges({edges.Count}) Normals({normals.Count}) Directions({directions.Count})");
        DiagnosticsAvailable?.Invoke(this, new DiagnosticEventArgs(points, edges, normals, directions));
    }

    internal void RaiseDiagnosticsFromTuple((List<Vector2>, List<Edge>, List<Edge>, List<Edge>) data)
    {
        // Tuple items map in order to points, edges, normals and directions.
        RaiseDiagnostics(data.Item1, data.Item2, data.Item3, data.Item4);
    }

    // Called when structural node map output is available
    public event EventHandler<NodeMapEventArgs>? StructuralNodeMapAvailable;

    internal void RaiseStructuralNodeMap(PlanMap visibilityFunctionResults)
    {
        // Only the Nodes and Edges of the plan map are passed on. The feature map below uses the
        // same conversion.
        var nodeMap = new OutputNodeMap(visibilityFunctionResults.Nodes, visibilityFunctionResults.Edges);
        StructuralNodeMapAvailable?.Invoke(this, new NodeMapEventArgs(nodeMap));
    }

    // Called when feature node map output of feature measurements are available
    public event EventHandler<NodeMapEventArgs>? FeatureNodeMapAvailable;

    internal void RaiseFeatureNodeMap(PlanMap visibilityFunctionResults)
    {
        var nodeMap = new OutputNodeMap(visibilityFunctionResults.Nodes, visibilityFunctionResults.Edges);
        FeatureNodeMapAvailable?.Invoke(this, new NodeMapEventArgs(nodeMap));
    }

    public Measurement(List<InputLayer> inputLayers)
    {
        BoundingBox = new BoundingBox();
        Commands = new WorkQueue();
        Layers = [];
        UtcTime = DateTime.UtcNow;

        foreach (var inputLayer in inputLayers)
        {
            // The Select keeps the same length and order, so the loop bound taken from
            // inputLayer.Points also fits this list.
            var points = inputLayer.Points.Select(p => p.ToCorePoint()).ToList();

            var edges = new List<CoreEdge>();

            // Spawn all the edges
            for (var i = 1; i < inputLayer.Points.Count; ++i)
            {
                // Index i runs from 1 to Count-1, so Count-1 wall edges are made, each from the
                // item the helper gives as preceding i to the item at i. A layer with fewer than
                // two points gets no edges.
                var preMPoint = CircularListExtensions.PreviousItem(points, i);
                var cur_MPoint = CircularListExtensions.WrapItem(points, i);

                var edge = new CoreEdge
                {
                    StartPoint = preMPoint,
                    EndPoint = cur_MPoint,
                    EdgeKind = Edge.EdgeType.Wall
                };

                edges.Add(edge);
            }


            // The edges are assigned through the initializer after the layer is constructed with
            // the input layer's progress flag and anchor.
            var measurementLayer = new MeasurementLayer(this, inputLayer.InProgress, true, inputLayer.Anchor)
            {
                LayerEntries = edges
            };

            Layers.Add(measurementLayer);
        }
    }

    public void SetUpForFloorPlan()
    {
        // Each tool is created once, and the same instance is added to several layers.
        // GetWallpathTools relies on this when it removes duplicates.
        var snapXY = Tools.Tools.GetSnapXY();
        var wallpathAlign = Tools.Tools.GetRoomAlignment();
        var squareUp = Tools.Tools.GetSquareUp(5.0f, SnapWindowConfiguration.FortyFiveDegrees);
        var gesturesTool = Tools.Tools.GetGesturesTool();
        var wallpathIntersects = Tools.Tools.GetWallpathIntersectsTool();
        var wallpathComplete = Tools.Tools.GetWallpathCompleteTool();

        // With no layers, nothing is attached, although the tools above are still created.
        var firstLayer = Layers.FirstOrDefault();
        if (firstLayer == null) return;

        // The first layer gets every tool except room alignment. Each later layer also gets room
        // alignment.
        firstLayer.AddTool(snapXY);
        firstLayer.AddTool(squareUp);
        firstLayer.AddTool(gesturesTool);
        firstLayer.AddTool(wallpathIntersects);
        firstLayer.AddTool(wallpathComplete);

        foreach (var layer in Layers.Skip(1))
        {
            layer.AddTool(wallpathIntersects);
            layer.AddTool(wallpathComplete);
            layer.AddTool(wallpathAlign);
            layer.AddTool(squareUp);
            layer.AddTool(gesturesTool);
        }
    }

    internal List<IMeasurementTool> GetWallpathTools()
    {
        // Distinct uses default equality, so a tool instance shared by several layers appears
        // once. Tools that do not implement IMeasurementTool are dropped.
        return Layers
            .SelectMany(l => l.Tools)
            .Distinct()
            .Where(t => t is IMeasurementTool)
            .Cast<IMeasurementTool>()
            .ToList();
    }

    public enum ProjectionModeEnum
    {
        Free3D,
        PlanView,
        BestFit
    }
}
