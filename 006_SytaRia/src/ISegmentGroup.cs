/// <summary>
/// A numbered group of floor sections.
/// </summary>
internal interface ISegmentGroup
{
    int Index { get; }

    List<FloorSection> Segments { get; }
}
