/*
 * Bundles a list of plan nodes with the plan edges built on them. It is made either as one new
 * edge between two new nodes on a room section, or from lists the caller supplies. FeatureResolver
 * creates one per resolved pair, then merges the groups' edges and points into its result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using SytaRia.Model.Outputs.Walls;

class FeatureGroup
{
    private readonly System.Collections.Generic.List<ISegmentGroup> _points;
    
    private readonly System.Collections.Generic.List<PlanEdge> _features;

    public List<ISegmentGroup> Points
    {
        get => _points;
        private init => _points = value;
    }

    public List<PlanEdge> Features
    {
        get => _features;
        private init => _features = value;
    }
    
    /// <summary>
    /// True when no edge has a type other than Contradiction, which includes an empty Features
    /// list, since Any over nothing is false.
    /// </summary>
    public bool IsContradictionOnly => !Features.Any(e => e.FeatureType != FeatureType.Contradiction);

    public FeatureGroup(FloorSection room, Vector2 edge1, Vector2 edge2, FeatureType type)
    {
        // The nodes are created fresh from the given positions, so they are never the same objects
        // as the nodes of existing edges.
        ISegmentGroup node1 = new PlanNode(edge1, room);
        ISegmentGroup node2 = new PlanNode(edge2, room);
        Points = new List<ISegmentGroup>(2) { node1, node2 };
        var compEdge = new PlanEdge(
            room,
            node1,
            node2,
            type,
            new Dictionary<RoomData, float>());
        Features = new List<PlanEdge>(1) { compEdge };
    }

    /// <summary>
    /// Keeps the caller's list references rather than copying them, so later changes to those lists
    /// show up here.
    /// </summary>
    public FeatureGroup(System.Collections.Generic.List<ISegmentGroup> nodes, System.Collections.Generic.List<PlanEdge> edges)
    {
        Points = nodes;
        Features = edges;
    }

    public override string? ToString()
    {
        return string.Join(", ", Features.Select(e => e.FeatureType));
    }
}
