/*
 * Makes a public read-only copy of a node group, taking its index as Id and its position. The
 * node's kind is chosen from its runtime type.
 */
using System.Numerics;

namespace SytaRia.Model.Outputs.Nodes
{
    public class OutputNode
    {
        public int Id { get; private init; }
        public Vector2 Position { get; private init; }
        public OutputNodeType Type { get; private init; }

        internal OutputNode(ISegmentGroup node)
        {
            Id = node.Index;
            Position = node.Position;
            // Joint becomes SimpleIntersect and Endpoint becomes Terminus; any other ISegmentGroup
            // implementation falls through to Divider.
            switch (node)
            {
                case Joint joint:
                    Type = OutputNodeType.SimpleIntersect;
                    break;
                case Endpoint endpoint:
                    Type = OutputNodeType.Terminus;
                    break;
                default:
                    Type = OutputNodeType.Divider;
                    break;
            }
        }
    }
}
