/*
 * Collects edges between node groups, numbers them by their node indices and turns them into a
 * PlanMap that lists each node once. AddUnique refuses a second edge for a pair that is already
 * linked, while AddEdge always appends. BuildMap passes the same Edges list object to the map, so
 * edges added afterwards also show up in that map.
 */
using System.Collections.Generic;
using System.Linq;

internal class PlanGraph
{
    public List<PlanEdge> Edges
    {
        get;
        private set;
    }

    public PlanEdge FindEdge(ISegmentGroup node1, ISegmentGroup node2)
    {
        foreach (PlanEdge edge in Edges)
        {
            // The match ignores order, so an edge stored as (a,b) is also found for (b,a); the
            // first match wins.
            if (edge.Nodes.Contains(node1) && edge.Nodes.Contains(node2))
            {
                return edge;
            }
        }
        return null;
    }
    public void AddUnique(PlanEdge edge)
    {
        // Uniqueness is judged by the node pair only, so a second edge with other weights or
        // another feature type is dropped.
        if (FindEdge(edge.Nodes[0], edge.Nodes[1]) == null)
        {
            Edges.Add(edge);
        }
    }
    public void AddEdge(ISegmentGroup node1, ISegmentGroup node2)
    {
        // Unlike AddUnique, this skips the duplicate check and always creates a plain Wall edge
        // with empty weights.
        PlanEdge edge = new PlanEdge(EdgeFactory.MakeFromNodes(node1, node2), node1, node2, SytaRia.Model.Outputs.Walls.FeatureType.Wall, new Dictionary<RoomData, float>());
        Edges.Add(edge);
    }

    public void AssignSortIndices()
    {
        int lastEdgeId = -1;

        // For example, edges (2,5), (1,7) and (1,3) get 0 for (1,3), 1 for (1,7) and 2 for (2,5);
        // nodes still at index -1 sort first.
        foreach (PlanEdge item in this.Edges.OrderBy(x => x.Nodes[0].Index).ThenBy(x => x.Nodes[1].Index))
        {
            lastEdgeId++;
            item.SetSortIndex(lastEdgeId);
        }
    }
    public PlanMap BuildMap()
    {
        List<ISegmentGroup> finalNodes = new List<ISegmentGroup>();
        foreach (PlanEdge item in this.Edges)
        {
            foreach (ISegmentGroup node in item.Nodes)
            {
                // Nodes keep the order in which they first appear among the edges.
                if (!finalNodes.Contains(node))
                {
                    finalNodes.Add(node);
                }
            }
        }
        return new PlanMap(finalNodes, Edges);
    }

    public PlanGraph()
    {
        this.Edges = new List<PlanEdge>();
    }
}

internal class PlanMap
{
    public List<ISegmentGroup> Nodes { get; private init; }
    public List<PlanEdge> Edges { get; private init; }

    public PlanMap(List<ISegmentGroup> nodes, List<PlanEdge> edges)
    {
        this.Nodes = nodes;
        this.Edges = edges;
    }
}
