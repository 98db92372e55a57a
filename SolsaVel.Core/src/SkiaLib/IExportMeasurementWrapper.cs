namespace SolsaVel.Core.SkiaLib;

/// <summary>
/// Exports the <see cref="DrawableGroups.MeasurementGroup"/> if the measurement renderers
/// are wrapped in a <see cref="DrawableGroups.BackgroundGroup"/>.
/// </summary>
public interface IExportMeasurementWrapper
{
    /// <summary>
    /// Get-only, exposing the inner measurement renderer for export.
    /// </summary>
    public ISkiaRenderer MeasurementRenderer { get; }
}
