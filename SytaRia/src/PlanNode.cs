/*
 * A node group at one position that starts with a single floor section. Its Index is -1 until
 * SetId runs, and both graph sorting and output ids read that index.
 */
using System.Collections.Generic;
using System.Numerics;

internal class PlanNode : ISegmentGroup
{
    public int Index { get; private set; }
    public Vector2 Position { get; private init; }
    public List<FloorSection> Segments { get; private init; }


    public PlanNode(Vector2 position, FloorSection segment)
    {
        this.Index = -1;
        this.Position = position;
        Segments = new List<FloorSection>()
        {
            segment
        };
    }
    public void SetId(int index)
    {
        this.Index = index;
    }
}
