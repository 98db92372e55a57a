/// <summary>
/// Internal enumerations for axis quadrants, snap modes, pairwise relations, the line-or-arc kind
/// read through IHasKind, and anchor types.
/// </summary>
internal enum Quadrant
{
    None,
    PositiveX,
    NegativeX,
    PositiveY,
    NegativeY
}

internal enum SnapMode
{
    None,
    Right,
    Diagonal
}

internal enum PairRelation
{
    None,
    Agreement,
    Mismatch,
    Contradiction,
    Unrelated
}

internal enum FunctionKind
{
    Line,
    Arc
}

internal enum AnchorType
{
    None2,
    DoorCorner,
    WallCorner,
    Continuation
}
