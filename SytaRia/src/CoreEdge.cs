/*
 * Represents one edge in a doubly linked chain of edges between CorePoint ends. Each edge has an
 * edge kind, a segment number, intermediate points and an optional requested wall feature. An edge
 * built from a previous edge links to it in both directions and reuses that edge's EndPoint object
 * as its own StartPoint. It also inherits that edge's kind and segment, so a chain is built by
 * creating edges in order.
 */
using System.Collections.Generic;
using SytaRia.Model.Core;

internal class CoreEdge
{
    /// <summary>
    /// Gives the edge a fresh id and a new CorePoint as its end; StartPoint, Previous and Next stay
    /// null, and EdgeKind keeps the enum's default value.
    /// </summary>
    internal CoreEdge()
    {
        Id = EdgeConverter.NextEdgeId();
        EndPoint = new CorePoint();
    }

    public CoreEdge
    (
        CorePoint startPoint,
        CorePoint endPoint,
        SytaRia.Model.Outputs.Edge.EdgeType? edgeType
    )
    {
        Id = EdgeConverter.NextEdgeId();
        if (!edgeType.HasValue)
        {
            EdgeKind = SytaRia.Model.Outputs.Edge.EdgeType.StraightLine;
        } else if (edgeType.HasValue)
        {
            EdgeKind = edgeType.Value;
        }
        EndPoint = startPoint;
        Previous = null;

        if (endPoint != null)
        {
            StartPoint = endPoint;
        }
    }

    public CoreEdge
    (
        CorePoint startPoint,
        SytaRia.Model.Outputs.Edge.EdgeType? edgeType,
        CoreEdge prevEdge
    )
    {
        Id = EdgeConverter.NextEdgeId();
        // Kind is chosen in this order: an explicit edgeType wins, then the previous edge's kind,
        // then StraightLine; for example, a null edgeType with a previous edge of kind K gives K.
        if (!edgeType.HasValue && prevEdge == null)
        {
            EdgeKind = SytaRia.Model.Outputs.Edge.EdgeType.StraightLine;
        } else if (edgeType.HasValue)
        {
            EdgeKind = edgeType.Value;
        } else if (prevEdge != null)
        {
            EdgeKind = prevEdge.EdgeKind;
        }
        if (prevEdge != null)
        {
            // Links in both directions, so prevEdge.Next is overwritten by the newest edge built
            // from it; the shared StartPoint object means moving it moves the joint of both edges.
            Previous = prevEdge;
            prevEdge.Next = this;
            StartPoint = prevEdge.EndPoint;
            Segment = prevEdge.Segment;
        }
        EndPoint = startPoint;
    }
    /// <summary>
    /// Shared by all CoreEdge instances and exposed through NextId; the constructors here take
    /// their ids from EdgeConverter.NextEdgeId instead.
    /// </summary>
    private static int _globalCoreEdgeIdCounter = 0;
    private int _coreEdgeId;
    private SytaRia.Model.Outputs.Edge.EdgeType _edgeType;
    private CoreEdge _previous;
    private CoreEdge _next;
    private ulong _segmentId;
    private SytaRia.Model.Core.CorePoint _startPoint;
    private SytaRia.Model.Core.CorePoint _endPoint;
    private List<SytaRia.Model.Core.CorePoint> _sPoints = new();
    private SytaRia.Model.Outputs.Walls.FeatureType? _requestedWallType;

    public static int NextId
    {
        get => _globalCoreEdgeIdCounter;
        set => _globalCoreEdgeIdCounter = value;
    }

    public int Id
    {
        get => _coreEdgeId;
        set => _coreEdgeId = value;
    }

    public SytaRia.Model.Outputs.Edge.EdgeType EdgeKind
    {
        get => _edgeType;
        set => _edgeType = value;
    }

    public CoreEdge Previous
    {
        get => _previous;
        set => _previous = value;
    }

    public CoreEdge Next
    {
        get => _next;
        set => _next = value;
    }

    public ulong Segment
    {
        get => _segmentId;
        set => _segmentId = value;
    }

    public List<SytaRia.Model.Core.CorePoint> IntermediatePoints
    {
        get => _sPoints;
        set => _sPoints = value;
    }

    public SytaRia.Model.Core.CorePoint StartPoint
    {
        get => _startPoint;
        set => _startPoint = value;
    }

    public SytaRia.Model.Core.CorePoint EndPoint
    {
        get => _endPoint;
        set => _endPoint = value;
    }

    public SytaRia.Model.Outputs.Walls.FeatureType? WallFeature
    {
        get => _requestedWallType;
        set => _requestedWallType = value;
    }

    public override string ToString()
    {
        // NumPoints counts the intermediate points plus the two ends; a missing StartPoint prints
        // as -1, but EndPoint is read without a check and must be set.
        return
            $"CoreEdge ({Id}) ({EdgeKind}) SP:({(StartPoint != null ? StartPoint.Id : -1)}) EP:({EndPoint.Id}) NumPoints:{IntermediatePoints.Count + 2} Segment:{Segment}";
    }
}
