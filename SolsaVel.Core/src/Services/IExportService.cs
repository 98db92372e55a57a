/*
 * Export formats form a bit-flag enum, so one value can hold several formats. The service contract
 * exports all results, runs exports from a list of ExportParameters, checks export subscription
 * state and resets its directory.
 */
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Services.Models.FileService;

namespace SolsaVel.Core.Services;

/// <summary>
/// Each format owns one bit starting at 1 &lt;&lt; 1, so no member has value 1. For example, PNG |
/// PDF is 16 + 32 = 48, and HasFlag(ExportFormat.PNG) on that value is true.
/// </summary>
[Flags]
public enum ExportFormat
{
    None = 0,
    DXF_OLD = 1 << 1, // 2
    DXF_NEW = 1 << 2, // 4
    CSV = 1 << 3, // 8
    PNG = 1 << 4, // 16
    PDF = 1 << 5, // 32
    MFile = 1 << 6, // 64
    MZIP = 1 << 7, // 128
    SVG = 1 << 8, // 256
    JPG = 1 << 9, // 512
    DWG = 1 << 10, // 1024
    Thumbnail = 1 << 11, // 2048
    Contour = 1 << 12, // 4096
    Surface = 1 << 13, // 8192
    P2P = 1 << 14, // 16384
    Arc = 1 << 15, // 32768
    Floorplan = 1 << 16, // 65536
    _2D = 1 << 17, // 131072
    _3D = 1 << 18, // 262144
}
public interface IExportService
{
    string ModuleExportFeature { get; }

    void ResetDirectory();
    Task ExportAllMeasurements(List<LoadResult> resultsToExport);
    Task StartExportProcess(List<ExportParameters> parameters);
    Task<ExportSubscriptionState> CanExport(CancellationToken token);
}
