/*
 * Holds one edge between two node groups, with the floor section it starts from, its feature type,
 * per-room weights and a sort index. The sort index stays -1 until SetSortIndex is called.
 * PlanGraph creates and numbers these edges.
 */
using System.Collections.Generic;
using SytaRia.Model.Outputs.Walls;

internal class PlanEdge
{
    public int SortIndex { get; private set; }
    public FloorSection StartNode { get; private init; }
    public List<ISegmentGroup> Nodes { get; private init; }
    public FeatureType FeatureType { get; private init; }
    public Dictionary<RoomData, float> Weights { get; private init; }


    public PlanEdge(FloorSection startNode, ISegmentGroup node1, ISegmentGroup node2, FeatureType featureType, Dictionary<RoomData, float> weights)
    {
        this.SortIndex = -1;
        this.StartNode = startNode;
        // Nodes always holds exactly the two groups given, in that order, because PlanGraph reads
        // Nodes[0] and Nodes[1] directly.
        this.Nodes = new List<ISegmentGroup>()
        {
            node1, node2
        };
        this.FeatureType = featureType;
        this.Weights = weights;
    }
    public void SetSortIndex(int sortIndex)
    {
        this.SortIndex = sortIndex;
    }
    public override string ToString()
    {
        return $"({this.SortIndex}) {this.FeatureType}";
    }
}
