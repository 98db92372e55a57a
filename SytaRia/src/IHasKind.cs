/// <summary>
/// Exposes through Kind whether an item is a line or an arc.
/// </summary>
internal interface IHasKind
{
    FunctionKind Kind { get; }
}
