/// <summary>
/// An indexed group of floor sections placed at a 2D position.
/// </summary>
internal interface ISegmentGroup
{
    int Index { get; }

    System.Numerics.Vector2 Position { get; }

    List<FloorSection> Segments { get; }
}
