/*
 * A public edge that joins output nodes and stores the feature type as WallType, which defaults to
 * FeatureType.None when none is given.
 */
using System.Collections.Generic;
using SytaRia.Model.Outputs.Walls;

namespace SytaRia.Model.Outputs.Nodes
{
    public class OutputNodeEdge
    {
        public OutputNodeEdge(List<OutputNode> nodes, FeatureType featureType = FeatureType.None)
        {
            Nodes = nodes;
            WallType = featureType;
        }
        public List<OutputNode> Nodes { get; private init; }
        public FeatureType WallType { get; private init; }
    }
}
