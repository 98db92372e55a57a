/*
 * Converts node groups and plan edges into public output nodes and edges. Nodes must be built
 * first, because each edge looks up its end nodes among them by index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SytaRia.Model.Outputs.Nodes
{
    public class OutputNodeMap
    {
        public List<OutputNode> Nodes { get; private init; }
        public List<OutputNodeEdge> Edges { get; private init; }

        internal OutputNodeMap(List<ISegmentGroup> nodes, List<PlanEdge> edges)
        {
            Nodes = new List<OutputNode>();
            foreach (ISegmentGroup item in nodes)
            {
                var outputNode = new OutputNode(item);
                Nodes.Add(outputNode);
            }

            Edges = new List<OutputNodeEdge>();
            foreach (PlanEdge item in edges)
            {
                var outputEdge = new OutputNodeEdge(item.Nodes.Select(FindNodeById).ToList(), item.FeatureType);
                Edges.Add(outputEdge);
            }
        }
        /// <summary>
        /// Single throws when no output node or more than one has this index, so every node needs a
        /// distinct Index before conversion; two nodes still at -1 would fail.
        /// </summary>
        private OutputNode FindNodeById(ISegmentGroup node) => Nodes.Single(outputNode => outputNode.Id == node.Index);
    }
}
