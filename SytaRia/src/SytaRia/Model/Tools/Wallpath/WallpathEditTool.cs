namespace SytaRia.Model.Tools.Wallpath;

/// <summary>
/// Base of the tools that edit the walked wall path itself.
/// </summary>
public abstract class WallpathEditTool
{
}
