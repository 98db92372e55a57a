namespace SytaRia.Model.Tools;

/// <summary>
/// Base of the tools that move a whole layer into place.
/// </summary>
public abstract class ToolBase
{
}
