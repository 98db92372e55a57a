/*
 * Disposable contract that exports asynchronously from ExportSettings to an ExportResult.
 */
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;

namespace SolsaVel.Core.Exporters;

public interface IExporter : IDisposable
{
    Task<ExportResult> ExportAsync(ExportSettings settings);
}
