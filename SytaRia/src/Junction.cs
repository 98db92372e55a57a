/// <summary>
/// A node where a section's walls end or meet, as opposed to a node placed along a wall.
/// </summary>
internal interface Junction : ISegmentGroup
{
}
