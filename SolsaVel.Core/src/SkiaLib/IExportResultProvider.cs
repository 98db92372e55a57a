namespace SolsaVel.Core.SkiaLib;

/// <summary>
/// Exports the measurementResult as text when applied to the renderer
/// </summary>
public interface IExportResultProvider
{
    /// <summary>
    /// Synchronous, so the result text must be available without awaiting.
    /// </summary>
    public string GetResultText();
}
